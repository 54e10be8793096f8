/*
 * Makes file names unique within one export by counting titles case-insensitively. The first use
 * of a title keeps its name and later uses get the next count, so "Soup.html" followed by
 * "soup.html" gives "Soup.html" and "soup 2.html".
 */
using System.Collections.Generic;
using Paprika.Shared.Extensions;

namespace Paprika.Shared.Exporters
{
    class FilenameGenerator : object
    {
        Dictionary<string, int> filenames = new Dictionary<string, int>();

        public string Generate(string filename)
        {
            var title = System.IO.Path.GetFileNameWithoutExtension(filename);
            var key = title.ToLower();
            var ext = System.IO.Path.GetExtension(filename);

            var num = filenames.Get(key);
            if (num > 0)
            {
                filenames[key] = num + 1;
                return $"{title} {(num + 1)}{ext}";
            }
            filenames[key] = 1;
            return filename;
        }
    }
}
