/*
 * Extension helpers for strings: fixed-width padding and truncation, comparison-aware containment,
 * replacement of the last occurrence, splitting without empty tokens, and incrementing a number at
 * the end or start of a string. LeftAlign, RightAlign and CenterAlign all delegate to Align, and
 * the one-argument Increment delegates to the two-argument one. Null inputs mostly give defined
 * results rather than exceptions; SplitAndSkipEmpty is the exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Brimeto.Rw.Core.Utils
{
    /// <summary>
    /// class with extension methods for string type
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Alignment of string.
        /// </summary>
        public enum Alignment
        {
            /// <summary>
            /// Unknown
            /// </summary>
            Unknown = 0,

            /// <summary>
            /// Left alignment.
            /// </summary>
            Left,

            /// <summary>
            /// Right alignment.
            /// </summary>
            Right,

            /// <summary>
            /// Centered alignment.
            /// </summary>
            Center,
        }

        /// <summary>
        /// Extends the current string to given size with left alignment.
        /// </summary>
        /// <param name="str">The String to be extended.</param>
        /// <param name="size">The size of the left aligned string.</param>
        /// <returns>A new string which is left aligned with specified size.</returns>
        public static string LeftAlign(this String str, int size)
        {
            return Align(str, size, Alignment.Left);
        }

        /// <summary>
        /// Extends the current string to given size with right alignment.
        /// </summary>
        /// <param name="str">The String to be extended.</param>
        /// <param name="size">The size of the right aligned string.</param>
        /// <returns>A new string which is right aligned with specified size.</returns>
        public static string RightAlign(this String str, int size)
        {
            return Align(str, size, Alignment.Right);
        }

        /// <summary>
        /// Extends the current string to given size with center alignment.
        /// </summary>
        /// <param name="str">The String to be extended.</param>
        /// <param name="size">The size of the center aligned string.</param>
        /// <returns>A new string which is center aligned with specified size.</returns>
        public static string CenterAlign(this String str, int size)
        {
            return Align(str, size, Alignment.Center);
        }

        /// <summary>
        /// Extends the current string to given size with provided alignment.
        /// </summary>
        /// <param name="str">The String to be extended.</param>
        /// <param name="size">The size of the aligned string.</param>
        /// <param name="align">Alignment type (<seealso cref="Alignment"/> enum)</param>
        /// <returns>A new string with the spesified alignment and size.</returns>
        public static string Align(this String str, int size, Alignment align)
        {
            // Sizes below zero or above 10000 are rejected before any string is built.
            const int maxSize = 10000;
            if (size < 0 || size > maxSize)
            { throw new ArgumentOutOfRangeException(nameof(size), "given string size is invalid: " + size); }
            // Null is padded to size spaces, like an empty string.
            if (str == null) { return new String(' ', size); }
            var sLen = str.Length;
            // Longer input is cut from the right to exactly size characters, whatever the
            // alignment.
            if (sLen > size) { return str.Substring(0, size); }
            switch (align)
            {
            case Alignment.Left:
                return str.PadRight(size);
            case Alignment.Right:
                return str.PadLeft(size);
            case Alignment.Center:
                // The left side gets the smaller half of the padding; "ab" in 7 columns gets 2
                // spaces before and 3 after, giving "  ab   ".
                int len = (size - sLen) / 2;
                return (str.PadLeft(len + sLen)).PadRight(size);
            default:
                // Alignment.Unknown also lands here.
                throw new NotSupportedException("unknown alignment: " + align);
            }
        }

        /// <summary>
        /// Indicates whether the current string contains given value.
        /// </summary>
        /// <param name="source">The String to be examined.</param>
        /// <param name="value">The value to be looked for.</param>
        /// <param name="comparisonType">Type of the comparison (value of the <seealso cref="StringComparison"/> enum)</param>
        /// <returns><value>true</value> if the string contains value; otherwise <value>false</value></returns>
        public static bool Contains(this String source, String value, StringComparison comparisonType)
        {
            // Null on either side returns false instead of throwing; an empty value returns true,
            // because IndexOf finds it at 0.
            if (source == null || value == null) { return false; }
            return source.IndexOf(value, comparisonType) >= 0;
        }

        /// <summary>
        /// Replaces the last occurrence of a specified <see cref="string"/> with another specified <see cref="string"/>.
        /// </summary>
        /// <param name="str">The string to be examined.</param>
        /// <param name="oldValue">A <see cref="string"/> to be replaced.</param>
        /// <param name="newValue">A <see cref="string"/> replacing <paramref name="oldValue"/>.</param>
        /// <param name="comparisonType">One of the enumeration values that specifies how the comparison should be done.</param>
        /// <returns>A <see cref="string"/> whose last instance of <paramref name="oldValue"/> is replaced by <paramref name="newValue"/>.</returns>
        public static string ReplaceLastOccurrence(this string str, string oldValue, string newValue, StringComparison comparisonType = StringComparison.Ordinal)
        {
            if (str == null) { return null; }
            if (oldValue == null) { return str; }
            int oldValueStartIndex = str.LastIndexOf(oldValue, comparisonType);
            if (oldValueStartIndex == -1) { return str; }
            // A null replacement simply removes the last match; replacing "-" with "+" in "a-b-c"
            // gives "a-b+c".
            string newValueToUse = newValue ?? string.Empty;
            return str.Remove(oldValueStartIndex, oldValue.Length).Insert(oldValueStartIndex, newValueToUse);
        }

        /// <summary>
        /// Splits a string into substrings that are based the given separator and all the split tokens are length > 0 (no empty tokens!)
        /// </summary>
        /// <param name="str">The string to be split.</param>
        /// <param name="separator">The character separator to use to split the string.</param>
        /// <returns>The list of strings split using the specified delimiter, skipping empty tokens.</returns>
        public static List<String> SplitAndSkipEmpty(this String str, char separator)
        {
            var list = new List<string>(4);
            // A null string throws, unlike the other helpers here.
            if (str == null) { throw new ArgumentNullException(); }
            int fStart = 0;
            var length = str.Length;
            for (var i = 0; i < length; i++)
            {
                var c = str[i];
                if (c != separator)
                {
                    continue;
                }

                // Consecutive or trailing separators give zero-length tokens, which are skipped;
                // "a,,b," split on ',' yields "a" and "b", and an empty string yields an empty
                // list.
                var len = i - fStart;
                if (len > 0)
                {
                    list.Add(str.Substring(fStart, len));
                }
                fStart = i + 1;
            }
            // Adds the text after the last separator, if any remains.
            if (fStart != length) { list.Add(str.Substring(fStart, length - fStart)); }
            return list;
        }

        /// <summary>
        /// Increments the number part of a given string. Numeric part is always placed at the end of the string.
        /// </summary>
        /// <param name="str">The string of which the number part would be incremented.</param>
        /// <returns>The Incremented version of the given string</returns>
        public static string Increment(this string str)
        {
            return Increment(str, 1);
        }

        /// <summary>
        /// Increments the number part of a given string by provided value. Numeric part is always placed at the end of the string.
        /// </summary>
        /// <param name="str">The string of which the number part would be incremented.</param>
        /// <param name="increment">The value for incrementation.</param>
        /// <returns>The Incremented version of the given string</returns>
        public static string Increment(this String str, Int32 increment)
        {
            // Zero returns the input unchanged, even when it is null.
            if (increment == 0) return str;
            try
            {
                const RegexOptions Options = RegexOptions.ExplicitCapture;
                // The lazy prefix and greedy digit group take the whole trailing run of digits, so
                // "file009" splits into "file" and "009"; a string made only of digits matches
                // with an empty prefix.
                var m = Regex.Match(str, @"^(?<prefix>.*?)(?<suffix>[0-9]+)$", Options);
                if (m.Success)
                {
                    var prefix = m.Groups["prefix"].Value;
                    var suffix = m.Groups["suffix"].Value;
                    var newNum = Int64.Parse(suffix) + increment;

                    if (newNum < 0 && increment < 0)
                    {
                        // A negative result wraps upward by 10 to the power of the increment's
                        // digit count plus 2: "file002" minus 5 gives −3 + 1000 = 997, so the
                        // result is "file997".
                        newNum = newNum + (Int64)Math.Pow(10, Math.Floor(Math.Log10(-increment)) + 3);
                    }
                    // The D width keeps the original digit count as a minimum, so leading zeros
                    // survive ("file009" plus 1 is "file010") and a carry widens the number
                    // ("file999" plus 1 is "file1000").
                    return String.Format(CultureInfo.InvariantCulture, "{0}{1:D" + suffix.Length + "}", prefix, newNum);
                }
                else
                {
                    // Only strings that do not end in a digit reach this point; leading digits are
                    // incremented instead, so "007x" plus 1 is "008x".
                    var m2 = Regex.Match(str, @"^(?<prefix>[0-9]+)(?<suffix>.*?)$", Options);
                    if (m2.Success)
                    {
                        var prefix = m2.Groups["prefix"].Value;
                        var suffix = m2.Groups["suffix"].Value;
                        var newNum = Int64.Parse(prefix) + increment;

                        if (newNum < 0 && increment < 0)
                        {
                            newNum = newNum + (Int64)Math.Pow(10, Math.Floor(Math.Log10(-increment)) + 3);
                        }
                        return String.Format(CultureInfo.InvariantCulture, "{0:D" + prefix.Length + "}{1}", newNum, suffix);
                    }
                    else
                    {
                        // With no digits at either end, the increment is appended; a negative
                        // increment is first raised by the same power of ten, so "abc" minus 1
                        // becomes "abc999".
                        if (increment < 0)
                        {
                            return String.Format(CultureInfo.InvariantCulture, "{0}{1}", str,
                                (Int64)(Math.Pow(10, Math.Floor(Math.Log10(-increment)) + 3)) + increment);
                        }
                        else
                        {
                            return String.Format(CultureInfo.InvariantCulture, "{0}{1}", str, increment);
                        }
                    }
                }
            }
            catch
            {
                // Any failure, such as a digit run too long for Int64 or a null string, appends
                // the increment; null with increment 1 yields "1".
                return String.Format(CultureInfo.InvariantCulture, "{0}{1}", str, increment);
            }
        }
    }
}
