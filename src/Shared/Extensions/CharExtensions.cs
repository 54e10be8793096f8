/*
 * Character tests that each turn one char into a bool, combining the framework's Char.IsWhiteSpace
 * and Char.IsPunctuation with small fixed sets of extra code points.
 */
using System;
using System.Text.RegularExpressions;

namespace Paprika.Shared.Extensions
{
    public static class CharExtensions
    {
        public static bool IsFraction (this char c)
        {
            // The char becomes a one-character string, so the match succeeds exactly when it is
            // one of the code points in the character class.
            return Regex.IsMatch (c.ToString (), "[\u00bc\u00bd\u00be\u215a\u215c\u2153\u2154\u2159\u2155\u215d\u2156\u2158\u215b\u215e\u2157]");
        }
        
        public static bool IsNewline (this char c)
        {
            return c == '\n' || c == '\r' || c == '\u2028' || c == 0x000B;
        }

        public static bool IsSpace (this char c)
        {
            return Char.IsWhiteSpace (c);
        }
        
        public static bool IsPunct (this char c)
        {
            return Char.IsPunctuation (c) || c == 0xba || c == 0xb0;
        }
    }
}
