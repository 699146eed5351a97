/*
 * Number formatting shared by the unit, alignment and evaluation code: fixed decimal places,
 * right-aligned fields and reading numbers written with a point or a comma. The symbolic values
 * NaN, +Infinity and -Infinity are written and read as such. decPlaces and ToDouble can also be
 * called as extension methods.
 */
using System.Globalization;

namespace System
{
	public static class Format
	{
		public static string DECIMAL_SEPARATOR = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

		public static string decPlaces(this double val, int decPl)
		{
			if (double.IsNegativeInfinity(val))
				return "-Infinity";
			if (double.IsPositiveInfinity(val))
				return "+Infinity";
			if (double.IsNaN(val))
				return "NaN";
			return val.ToString("F" + decPl, CultureInfo.CurrentCulture.NumberFormat);
		}

		public static string lockRight(double val, int decPl, int width)
		{
			string sval = decPlaces(val, decPl);
			if (sval.Length > width)
				return sval.Substring(0, width);
			return sval.PadLeft(width);
		}

		public static string lockRight(int val, int width)
		{
			return lockRight(val, 0, width);
		}

		public static double ToDouble(this string s)
		{
			if (s.Equals("NaN") || s.Equals(""))
				return double.NaN;
			if (s.Equals("+Infinity"))
				return double.PositiveInfinity;
			if (s.Equals("-Infinity"))
				return double.NegativeInfinity;
			return Convert.ToDouble(s.Replace(",", ".").Replace(".", DECIMAL_SEPARATOR));
		}
	}
}
