/*
 * Lazily yields the text of each regex match in the input, in order; an input with no match yields
 * an empty sequence.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Paprika.Shared.Extensions
{
    public static class RegexExtensions
    {
        public static IEnumerable<string> FindAll(this Regex regex, string input)
        {
            var matches = regex.Matches(input);
            foreach (Match match in matches)
            {
                yield return match.Value;
            }
        }
    }
}
