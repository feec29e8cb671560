/*
 * Small text helpers: joining trimmed, non-empty parts with a separator (for addresses), and
 * turning any mix of line breaks into Windows "\r\n" ones.
 */
using System.Collections.Generic;

namespace GenLib.Utils
{
    public static class TextHelper
    {
        /// <summary>
        /// Trims each part, leaves out the null or empty ones and joins the rest with separator.
        /// For example (", ", " 1 Main St ", "", null, "Perth") gives "1 Main St, Perth".
        /// </summary>
        public static string TrimAndJoin(string separator, params string[] parts)
        {
            if (parts == null) return string.Empty;
            var kept = new List<string>(parts.Length);
            foreach (string part in parts)
            {
                if (part == null) continue;
                string trimmed = part.Trim();
                if (trimmed.Length > 0) kept.Add(trimmed);
            }
            return string.Join(separator ?? string.Empty, kept);
        }

        /// <summary>
        /// Every "\r\n", lone "\n" and lone "\r" becomes "\r\n". Null gives null.
        /// </summary>
        public static string ConvertLineBreaksToWindows(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\r\n");
        }
    }
}
