/*
 * Converts hex color strings to colors and compares them, accepting values with or without a
 * leading "#".
 */
using Android.Graphics;

namespace Paprika.Android.Utils
{
    class Colors
    {
        public static Color Parse(string hex)
        {
            // Null, empty or unparsable input all give black rather than throwing.
            if (string.IsNullOrEmpty(hex)) { return Color.Black; }
            if (!hex.StartsWith("#")) { hex = "#" + hex; }

            try
            {
                return Color.ParseColor(hex);
            }
            catch
            {
                return Color.Black;
            }
        }

        /// <summary>
        /// Compares ignoring case and a missing "#", so "ff0000" equals "#FF0000"; a null on either
        /// side is never equal.
        /// </summary>
        public static bool Compare(string left, string right)
        {
            if (left == null || right == null) { return false; }
            if (!left.StartsWith("#")) { left = "#" + left; }
            if (!right.StartsWith("#")) { right = "#" + right; }
            left = left.ToLower();
            right = right.ToLower();
            return left == right;
        }
    }
}
