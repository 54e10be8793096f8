/*
 * Wraps the bytes in a MemoryStream, returns what that stream's Decompress extension yields, then
 * disposes the stream.
 */
using System.IO;
using System.IO.Compression;

namespace Paprika.Shared.Extensions
{
    public static class ByteExtensions
    {
        public static string Decompress (this byte[] bytes)
        {
            using (var stream = new MemoryStream (bytes))
                return stream.Decompress ();
        }
    }
}
