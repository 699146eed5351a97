using System.Globalization;
using System.Collections.Generic;
using System;

namespace Brimeto.Rw.JalneLin.Common
{
    /// <summary>
    /// Handling of different formattings of floating point numbers.
    /// </summary>
    class Format
    {
        /// <summary>
        /// Actual decimal separator.
        /// </summary>
        public static string DECIMAL_SEPARATOR = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

        /// <summary>
        /// Return double value as string with defined decimal places and default
        /// number format.
        /// </summary>
        /// <param name="val">Double value to be converted.</param>
        /// <param name="pm">Count of decimal places.</param>
        /// <returns>String with fixed count of decimal places.</returns>
        private static string decPlaces(double val, int pm)
        {
            // Uses the current culture, so lockRight output can contain a comma as decimal
            // separator on some systems.
            return decPlaces(val, pm, CultureInfo.CurrentCulture.NumberFormat);
        }

        /// <summary>
        /// Return double value as string with defined decimal places and given format.
        /// </summary>
        /// <param name="val">Double value to be converted.</param>
        /// <param name="pm">Count of decimal places.</param>
        /// <param name="nfi">Format to be used.</param>
        /// <returns>String with fixed count of decimal places.</returns>
        private static string decPlaces(double val, int pm, NumberFormatInfo nfi)
        {
            if (double.IsNegativeInfinity(val))
            {
                return "-Infinity";
            }
            if (double.IsPositiveInfinity(val))
            {
                return "+Infinity";
            }
            if (double.IsNaN(val))
            {
                return "NaN";
            }
            // pm 3 builds F3, so 2.5 becomes 2.500, or 2,500 where the separator is a comma.
            string strVal = "F" + pm;
            return val.ToString(strVal, nfi);
        }

        /// <summary>
        /// Return double value as string (right aligned) with defined length and count of decimal places.
        /// </summary>
        /// <param name="val">Double value to be converted.</param>
        /// <param name="decPl">Count of decimal places.</param>
        /// <param name="width">Length of the string.</param>
        /// <returns>String with fixed count of decimal places and defined length.</returns>
        public static string lockRight(double val, int decPl, int width)
        {
            string sval = decPlaces(val, decPl);
            // Values that are too long are cut from the right instead of widening the field:
            // 12345.678 with 2 decimals at width 6 gives 12345. while 3.14159 at width 8 gives
            // four spaces then 3.14.
            if (sval.Length > width)
                return sval.Substring(0, width);
            else
                return sval.PadLeft(width);
        }

        /// <summary>
        /// Return int value as string (right aligned) with defined length.
        /// </summary>
        /// <param name="val">Integer value to be converted.</param>
        /// <param name="width">Length of the string.</param>
        /// <returns>String with defined length.</returns>
        public static string lockRight(int val, int width)
        {
            // The int is widened to double and formatted without decimals, so it follows the same
            // truncation: 123456 at width 4 gives 1234.
            string sval = decPlaces(val, 0);
            if (sval.Length > width)
                return sval.Substring(0, width);
            else
                return sval.PadLeft(width);
        }

        /// <summary>
        /// Converts a string into a double.
        /// Tries to convert symbolic values too.
        /// </summary>
        /// <param name="s">String representation of a double value.</param>
        /// <returns>Double value of the string.</returns>
        public static double ToDouble(string s)
        {
            // Only these exact, case-sensitive words are read symbolically, and a null s throws.
            if (s.Equals("NaN") || s.Equals(""))
            {
                return double.NaN;
            }
            if (s.Equals("+Infinity"))
            {
                return double.PositiveInfinity;
            }
            if (s.Equals("-Infinity"))
            {
                return double.NegativeInfinity;
            }
            else
            {
                // Commas first become points, then every point becomes the current separator, so
                // 1,5 and 1.5 both read as one and a half; a grouped value such as 1,234.5 becomes
                // 1.234.5 and fails to parse.
                return Convert.ToDouble(s.Replace(",", ".").Replace(".", DECIMAL_SEPARATOR));
            }
        }

        /// <summary>
        /// Return the tokenized string list of one line representing the given string.
        /// </summary>
        /// <param name="line">Text to be tokenized.</param>
        /// <param name="delim">Delimiter to split the string.</param>
        /// <returns>Array of tokens separated by the given delimiter.</returns>
        public static string[] tokenize(string line, string delim)
        {
            // Every character of delim is a separate split point, so a delim of ;, splits on
            // either character.
            string[] tokenized = line.Split(delim.ToCharArray());
            // Only an exact single-space delimiter removes empty tokens, so runs of spaces
            // collapse; any other delimiter keeps them, and a;;b split on ; gives a, an empty
            // token, then b.
            if (delim == " ")
            {
                List<string> list = new List<string>();
                for (int i=0; i < tokenized.Length; i++)
                {
                    if (!tokenized[i].Equals(""))
                    {
                        list.Add(tokenized[i]);
                    }
                }
                tokenized = list.ToArray();
            }
            return tokenized;
        }
    }
}
