/*
 * Orders strings in natural order. It cuts both strings into runs of digits or non-digits and
 * compares them run against run. Digit runs compare by numeric value when both parse as long, and
 * all other runs use culture-sensitive comparison. The first run that differs decides the result;
 * otherwise the difference in total length does.
 */
using System;
using System.Collections.Generic;

namespace Brimeto.Rw.Core.Sorting
{
    /// <summary>
    /// Implements a string comparer with following logic: the comparison should be performed normally ("normal lexicographic ordering"), 
    /// except that when a sequence of consecutive digits is encountered, the entire digit string is taken as a whole for the comparison 
    /// instead of just the first digit, and is compared as a number. So "z11" comes after "z7", just as "z7" comes after "z3", and "y99" 
    /// comes after "y9" which comes after "y11". If you want to think of it this way, a string is matched against another by segments, 
    /// where each segment consists either of a maximal length digit string or a single non-digit character. This should be the 
    /// `correct’ ordering that English speakers expect.
    /// </summary>
    /// <seealso cref="System.Collections.Generic.IComparer{System.String}" />
    public class AlphanumericStringComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return CompareStrings(x, y);
        }

        /// <summary>
        /// Compares the strings with <see cref="StringComparison.CurrentCulture"/>.
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        public static int CompareStrings(string first, string second)
        {
            // A null argument sorts before every string, and two nulls compare equal.
            if (first == null || second == null) {
                return first == null ? (second == null ? 0 : -1) : 1;
            }

            int lenFirst = first.Length;
            int lenSecond = second.Length;
            int index1 = 0, index2 = 0;

            while (index1 < lenFirst && index2 < lenSecond) {
                char ch1 = first[index1];
                char ch2 = second[index2];

                char[] space1 = new char[lenFirst];
                int loc1 = 0;
                char[] space2 = new char[lenSecond];
                int loc2 = 0;
                // Each loop takes a maximal run of characters that share the digit-ness of the
                // run's first character, so "ab12" splits into a non-digit run and a digit run.
                do {
                    space1[loc1++] = ch1;
                    index1++;
                    if (index1 >= lenFirst) {
                        break;
                    }

                    ch1 = first[index1];
                } while (char.IsDigit(ch1) == char.IsDigit(space1[0]));

                do {
                    space2[loc2++] = ch2;
                    index2++;
                    if (index2 >= lenSecond) {
                        break;
                    }

                    ch2 = second[index2];
                } while (char.IsDigit(ch2) == char.IsDigit(space2[0]));

                string str1 = new string(space1);
                string str2 = new string(space2);
                int result;
                // When both runs are digits, "11" and "7" compare as the numbers 11 and 7, so 11
                // sorts after 7, whereas text order would put "11" first.
                if (char.IsDigit(space1[0]) && char.IsDigit(space2[0])) {
                    if (long.TryParse(str1, out long thisNumericChunk) &&
                        long.TryParse(str2, out long thatNumericChunk)) {
                        result = thisNumericChunk.CompareTo(thatNumericChunk);
                    }
                    else {
                        // A digit run that does not parse as a long, for example one too long for
                        // its range, falls back to text comparison.
                        result = string.Compare(str1, str2, StringComparison.CurrentCulture);
                    }
                }
                else {
                    result = string.Compare(str1, str2, StringComparison.CurrentCulture);
                }

                if (result != 0) {
                    return result;
                }
            }

            // This line is reached only when every compared run was equal; the length difference
            // then puts the shorter string first.
            return lenFirst - lenSecond;
        }
    }
}
