/*
 * ToBytes copies a stream from its current position to the end. Decompress un-gzips the input and
 * decodes it as UTF-8, reversing StringExtensions.Compress, and it closes the input when the
 * GZipStream is disposed. ReadLines lazily yields lines, as UTF-8 unless another encoding is
 * given, and disposes the reader and stream when enumeration ends.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Paprika.Shared.Extensions
{
    public static class StreamExtensions
    {
        public static byte[] ToBytes(this Stream stream)
        {
            using var memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            return memoryStream.ToArray();
        }

        public static string Decompress(this Stream input)
        {
            using var output = new MemoryStream();
            using (var dstream = new System.IO.Compression.GZipStream(input, System.IO.Compression.CompressionMode.Decompress))
            {
                dstream.CopyTo(output);
            }
            return System.Text.Encoding.UTF8.GetString(output.ToArray());
        }

        public static IEnumerable<string> ReadLines(this Stream stream, Encoding encoding = null)
        {
            using var reader = new StreamReader(stream, encoding ?? Encoding.UTF8);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                yield return line;
            }
        }
    }
}
