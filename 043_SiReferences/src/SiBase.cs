/*
 * Supplies the numeric helpers that the other classes share: comparisons within a tolerance, and
 * conversion between double and text that does not depend on culture. StringToDouble accepts
 * either a comma or a point as decimal mark by mapping both onto the current culture's separator,
 * and DoubleToString writes a point, so a value written by one reads back through the other. NaN
 * and the two infinities travel as fixed words.
 */
using System;
using System.Globalization;

namespace SiReferences
{
	/// <summary>
	/// Summary description for SiBase.
	/// </summary>
	public class SiBase
	{
		/// <summary>
		/// Read once, when the class is first used; a later change of the thread culture is not
		/// picked up.
		/// </summary>
		public static string DecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
		public static double MPrec = 0.00000001;	// margin of precision to compare 2 double values
		public static double FPrec = 0.0001;	// margin of precision to compare 2 float values
		public SiBase()
		{		
		}
		/// <summary>
		/// The tolerance is inclusive: a difference exactly equal to diff counts as equal.
		/// </summary>
		public static bool IsEqual(double d1,double d2,double diff) {
			if(Math.Abs(d1-d2) <= diff)
				return true;
			return false;	
		}
		// true when val is between d1 and d2, or exact on d1 or d2
		public static bool Between(double d1,double val,double d2,double tol) {
			// The swap makes the order of the bounds irrelevant, and each bound is then widened by
			// tol; for example Between(5, 0.95, 1, 0.1) swaps to 1..5 and accepts 0.95.
			if(d1 > d2) {
				double temp = d1;
				d1 = d2;
				d2 = temp;
			}
			if(val >= (d1-tol) && val <= (d2+tol))
				return true;
			return false;
		}
		public static Int32 StringToInt(String str) {
			return Convert.ToInt32(str);
		}
		public static double StringToDouble(String s) {
			// Empty text reads as NaN rather than throwing; a null argument throws on the Equals
			// call.
			if(s.Equals("NaN") || s.Equals(""))
				return double.NaN;
			if(s.Equals("+Infinity"))
				return double.PositiveInfinity;
			if(s.Equals("-Infinity"))
				return double.NegativeInfinity;
			return (Convert.ToDouble(s.Replace(",",".").Replace(".",SiBase.DecimalSeparator)));
		}
		public static string DoubleToString(double val,int decPlaces) {
			if(Double.IsNegativeInfinity(val))
				return "-Infinity";
			if(Double.IsPositiveInfinity(val))
				return "+Infinity";
			if(Double.IsNaN(val))
				return "NaN";
			// decPlaces builds the specifier, so 2 gives F2 and 3.14159 becomes 3.14.
			string fs = "F" + decPlaces.ToString();
			return val.ToString(fs,System.Globalization.NumberFormatInfo.InvariantInfo );   // Dezimal . wird immer verwendet
		}			
	}
}
