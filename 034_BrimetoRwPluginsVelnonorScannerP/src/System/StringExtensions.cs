/*
 * Two checks on path text, one that reports whether a string holds forbidden characters and one
 * that removes them. Both forbid the same set: invalid path characters, semicolons and control
 * characters with codes 0 through 30. Sanitize additionally drops every non-ASCII character.
 */
using System.IO;
using System.Linq;
using System.Text;

namespace System
{
    public static class StringExtensions
    {
        /// <summary>
        /// True only when none of the forbidden characters occurs. An empty string passes.
        /// </summary>
        public static bool IsSane(this string text)
        {
            return !text.Contains(Path.GetInvalidPathChars())
                    && !text.Contains(';')
                    && !text.Contains(Enumerable.Range(0, 31).Select(c => (char)c).ToArray());
        }

        public static string Sanitize(this string text)
        {
            // Forbidden characters are replaced with the empty string, which deletes them.
            text = text
                    .Replace(Path.GetInvalidPathChars(), "")
                    .Replace(';', "")
                    .Replace(Enumerable.Range(0, 31).Select(c => (char)c).ToArray(), "");

            // The text is encoded as UTF-8 and converted to ASCII with an empty replacement
            // fallback, so characters outside ASCII vanish instead of becoming '?'. For example,
            // "café" becomes "caf".
            return Encoding.ASCII.GetString(
                Encoding.Convert(
                    Encoding.UTF8,
                    Encoding.GetEncoding(
                        Encoding.ASCII.EncodingName,
                        new EncoderReplacementFallback(string.Empty),
                        new DecoderExceptionFallback()
                    ),
                    Encoding.UTF8.GetBytes(text)
                )
            );
        }

        public static string Replace(this string text, char oldChar, string newChar)
        {
            return Replace(text, new char[] { oldChar }, newChar);
        }

        /// <summary>
        /// Builds a new string character by character, substituting newChar for every character
        /// found in oldChars. An empty newChar deletes those characters.
        /// </summary>
        public static string Replace(this string text, char[] oldChars, string newChar)
        {
            var sb = new StringBuilder();
            foreach (var c in text)
            {
                if (oldChars.Contains(c))
                {
                    sb.Append(newChar);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// True as soon as any needle occurs. An empty needles array gives false.
        /// </summary>
        public static bool Contains(this string text, char[] needles)
        {
            foreach (var needle in needles)
            {
                if (text.Contains(needle))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
