/*
 * Provides string helpers: gzip compression; tests for blanks, numbers, fractions, punctuation and
 * case; display of a source's domain; line and whitespace splitting and collapsing; filename
 * character filtering; URL and HTML escaping; line-ending normalization; range replacement; and
 * time parsing through TimeExtractor. Range methods take an exclusive end index.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Paprika.Shared.Extensions
{
    public static class StringExtensions
    {
        #region Static Properties

        /// <summary>
        /// Matches whole-string digit fractions such as "3/4"; "1 3/4" does not match.
        /// </summary>
        static public Regex IsFractionRegex = new Regex(@"^\d+/\d+$");
        /// <summary>
        /// \r\n is tried first so a Windows line break becomes one \n, not two.
        /// </summary>
        static private Regex NormalizeLineEndingsRegex = new Regex(@"\r\n|\r|\n", RegexOptions.Compiled);

        #endregion

        #region Public Methods

        public static byte[] Compress(this string str)
        {
            using var source = new MemoryStream(Encoding.UTF8.GetBytes(str));
            using var destination = new MemoryStream();

            // The gzip stream is disposed before ToArray so its remaining data and footer reach
            // destination.
            using (var gzip = new System.IO.Compression.GZipStream(destination, System.IO.Compression.CompressionMode.Compress))
            {
                source.CopyTo(gzip);
            }

            return destination.ToArray();
        }

        public static bool IsBlank(this string str)
        {
            // Whitespace-only strings count as blank; null throws.
            return str.Trim().Length == 0;
        }

        public static string SubstringToIndex(this string str, int startIndex, int endIndex)
        {
            // End-exclusive: "recipe".SubstringToIndex(1, 3) gives "ec".
            return str.Substring(startIndex, endIndex - startIndex);
        }

        public static string Truncate(this string str, int maxLength = 235)
        {
            if (string.IsNullOrEmpty(str)) return str;
            return str.Length <= maxLength ? str : str.Substring(0, maxLength);
        }

        public static string SHA256(this string str)
        {
            using var sha256 = System.Security.Cryptography.SHA256.Create();
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            // Produces 64 uppercase hex characters with the dashes removed.
            return BitConverter.ToString(sha256.ComputeHash(bytes)).Replace("-", string.Empty);
        }

        public static bool IsFraction(this string str)
        {
            if (str.Length == 1 && str[0].IsFraction())
            {
                return true;
            }

            if (IsFractionRegex.IsMatch(str))
            {
                return true;
            }

            return false;
        }

        public static bool IsNumber(this string str)
        {
            // Parsed with the current culture, so whether "1,5" counts depends on that culture;
            // empty input returns false.
            return decimal.TryParse(str, out decimal _);
        }

        public static bool IsPunct(this string str)
        {
            // An empty string has no failing character and returns true.
            foreach (var ch in str)
            {
                if (!ch.IsPunct())
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsCapitalized(this string str)
        {
            // An empty string throws IndexOutOfRangeException.
            return char.IsUpper(str[0]);
        }

        public static bool IsAllCaps(this string str)
        {
            // Strings with no letters, such as "123", count as all caps.
            return str == str.ToUpper();
        }

        public static string Capitalize(this string input)
        {
            if (string.IsNullOrEmpty(input)) return input;
            var first = input.First();
            return first.ToString().ToUpper() + input.Substring(1);
        }

        public static bool HasContent(this string input)
        {
            return !string.IsNullOrWhiteSpace(input);
        }

        public static string Domain(this string str)
        {
            var domain = str;
            if (!str.StartsWith("http"))
            {
                str = "http://" + str;
            }

            try
            {
                domain = new Uri(str).Host;
            }
            catch (Exception _)
            {
            }

            return domain.Replace("www.", "").Capitalize();
        }

        public static string DisplaySource(this string str)
        {
            if (string.IsNullOrWhiteSpace(str)) return str;
            return str.Domain();
        }

        public static string[] Split(this string input, StringSeparator separator)
        {
            if (string.IsNullOrEmpty(input)) return new string[] { };

            if (separator == StringSeparator.Whitespace)
            {
                // Split() with no separators splits on each whitespace character, so consecutive
                // spaces leave empty entries.
                return input.Split();
            }

            // When separators overlap, Split uses the earliest one in the array, so "\r\n" counts
            // as one break; empty lines are kept.
            return input.Split(new[] { "\r\n", "\r", "\n", "\u2028", "\u000B" }, StringSplitOptions.None);
        }

        public static string[] Split(this string input, string separator)
        {
            return input.Split(new string[] { separator }, StringSplitOptions.None);
        }

        public static string Clean(this string input)
        {
            if (string.IsNullOrEmpty(input)) return input;
            return Regex.Replace(input, "", "");
        }

        public static string TrimAndCollapse(this string input)
        {
            if (string.IsNullOrEmpty(input)) return input;
            // Each whitespace run, newlines included, becomes one space, and then the ends are
            // trimmed.
            return Regex.Replace(input, @"\s+", " ").Trim();
        }

        public static string CleanAndCollapse(this string input)
        {
            if (input == null) return null;
            return input.Clean()?.TrimAndCollapse();
        }

        public static string Ascii(this string input)
        {
            StringBuilder sb = new StringBuilder();

            foreach (char c in input)
            {
                // Keeps printable ASCII (32 to 126) except filename-reserved characters, so "Crème
                // brûlée" becomes "Crme brle".
                if (c >= 32 && c < 127 && !"\"*/:<>?\\|".Contains(c))
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        public static string Sanitized(this string input)
        {
            var invalidRegStr = Regex.Escape("\"*/:<>?\\|");
            // Removes the same reserved characters as Ascii but keeps non-ASCII and control
            // characters.
            return Regex.Replace(input, @"[" + invalidRegStr + @"]+", "");
        }

        public static bool IsValidFilename(this string input)
        {
            // Uses the current platform's invalid filename characters; an empty string counts as
            // valid.
            var invalidCharsRegStr = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
            var invalidPathRegStr = @"[" + invalidCharsRegStr + @"]";

            var invalidPathRegex = new Regex(invalidPathRegStr);
            return !invalidPathRegex.IsMatch(input);
        }

        public static string UrlEscaped(this string input)
        {
            // Leaves reserved characters such as "/", "?" and "&" unescaped, which suits whole
            // URLs rather than single query values.
            return Uri.EscapeUriString(input);
        }

        public static string UrlUnescaped(this string input)
        {
            // Decodes %XX sequences; "+" stays a plus and does not become a space.
            return Uri.UnescapeDataString(input);
        }

        public static string EscapedHtml(this string input)
        {
            // Ampersand, Less Than, Greater Than, Double Quote, Single Quote
            var sb = new StringBuilder(input.Length);
            // Each character is handled once, so existing entities are escaped again: "&lt;"
            // becomes "&amp;lt;".
            foreach (var ch in input)
            {
                switch (ch)
                {
                    case '<':
                        sb.Append("&lt;");
                        break;
                    case '>':
                        sb.Append("&gt;");
                        break;
                    case '&':
                        sb.Append("&amp;");
                        break;
                    case '\'':
                        sb.Append("&apos;");
                        break;
                    case '"':
                        sb.Append("&quot;");
                        break;
                    default:
                        sb.Append(ch);
                        break;
                }
            }
            return sb.ToString();
        }

        public static string UnescapedHtml(this string input)
        {
            return WebUtility.HtmlDecode(input);
        }

        public static string NormalizeLineEndings(this string input)
        {
            return NormalizeLineEndingsRegex.Replace(input, "\n");
        }

        public static string Replace(this string input, int startIndex, int endIndex, string replacement)
        {
            // End-exclusive: "abcdef".Replace(1, 3, "X") gives "aXdef". When endIndex is not above
            // startIndex, nothing is removed and replacement is only inserted.
            var length = endIndex - startIndex;

            var builder = new StringBuilder(input);
            if (length > 0)
            {
                builder.Remove(startIndex, length);
            }
            builder.Insert(startIndex, replacement);

            return builder.ToString();
        }

        public static double ToSeconds(this string input)
        {
            // -1 means no time was found, including for blank input.
            var time = -1.0;

            if (input.HasContent())
            {
                // Only a double result is used; anything else keeps -1.
                if (Ingredients.TimeExtractor.Shared.ExtractTime(input) is double seconds)
                {
                    time = seconds;
                }
            }

            return time;
        }

        #endregion
    }
}
