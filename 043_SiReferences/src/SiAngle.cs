/*
 * Holds one angle either as a number in radians, degrees or gon, or as a deg:min:sec text, and
 * converts it only when asked. Gon, Deg and Rad each branch on the stored unit; Gon and Rad send
 * the Dms case through Deg, which parses the colon-separated text with SiBase.StringToDouble.
 * Format picks one of those conversions and writes it with a point as decimal mark, building the
 * Dms form from the degree value. The static helpers convert bare numbers, and they wrap, compare
 * and test radian angles on the circle from 0 up to, but not including, 2π.
 */
using System;

namespace SiReferences
{
	/// <summary>
	/// Summary description for SiAngle.
	/// </summary>
	public class SiAngle
	{
		/// <summary>
		/// Selects the branch that Gon, Deg and Rad take; with Dms the angle comes from the text in
		/// valueStr and value_ is not read.
		/// </summary>
		public enum UnitType {
			Rad = 0,
			Deg = 1,
			Gon = 2,
			Dms = 3
		};
		/// <summary>
		/// Quarter, half, three-quarter and full turns in radians; Rad360 is the period that
		/// AddAngle wraps by, and RadFromGonTrans starts from Rad90.
		/// </summary>
		public static double Rad90  = Math.PI/2;
		public static double Rad180 = Math.PI;
		public static double Rad270 = Math.PI/2*3;
		public static double Rad360 = Math.PI*2;

		/// <summary>
		/// value_ serves the Rad, Deg and Gon units and valueStr serves Dms; the default
		/// constructor leaves unitType at Rad (0), so a fresh instance reads as 0 rad.
		/// </summary>
		private double value_ = 0;
		private string valueStr = string.Empty;
		private UnitType unitType;

		public SiAngle() {
		}
		public SiAngle(double val,UnitType unit) {
			value_ = val;
			valueStr = string.Empty;
			unitType = unit;
		}
		public SiAngle(string vals) {
			valueStr = vals;
			value_ = 0;
			unitType = UnitType.Dms;
		}
		/// <summary>
		/// Gon is degrees divided by 0.9, because 400 gon make a full turn against 360 degrees, so
		/// Rad and Dms go through Deg first; for example 90 degrees gives 100 gon.
		/// </summary>
		public double Gon() {
			if(unitType == UnitType.Rad)
				return Deg()/0.9;
			else if(unitType == UnitType.Deg)
				return value_/0.9;
			else if(unitType == UnitType.Gon)
				return value_;
			else if(unitType == UnitType.Dms)
				return Deg()/0.9;
			// Reached only for a unit value outside the four enum members.
			return 0;
		}
		public double Deg() {
			if(unitType == UnitType.Rad)
				return (value_/Math.PI * 180);
			else if(unitType == UnitType.Deg)
				return (value_);
			else if(unitType == UnitType.Gon)
				return (value_*0.9);
			if(unitType == UnitType.Dms) {
				//valueStr := deg:min:sec
				double wink = 0;
				// Split always yields at least one element, so an empty text reaches
				// StringToDouble("") and the angle becomes NaN; missing minute or second fields
				// count as zero, so "12:30:36" gives 12 + 0.5 + 0.01 = 12.51.
				string [] valStr = valueStr.Split(':');
				if(valStr.GetLength(0) > 0)
					wink = SiBase.StringToDouble(valStr[0]);
				if(valStr.GetLength(0) > 1)
					wink += SiBase.StringToDouble(valStr[1])/60;
				if(valStr.GetLength(0) > 2)
					wink += SiBase.StringToDouble(valStr[2])/3600;
				return wink;
			}
			return 0;
		}
		/// <summary>
		/// Gon goes through degrees (×0.9) and Dms through Deg, and both are then scaled by π/180.
		/// </summary>
		public double Rad() {
			if(unitType == UnitType.Rad)
				return (value_);
			else if(unitType == UnitType.Deg)
				return (value_/180*Math.PI);
			else if(unitType == UnitType.Gon)
				return (value_*0.9/180*Math.PI);
			if(unitType == UnitType.Dms)
				return (Deg()/180*Math.PI);
			return 0;
		}
		/// <summary>
		/// decprec goes straight into an F format specifier, and the comma replace turns a
		/// culture's decimal comma into a point, so the text does not depend on the current
		/// culture.
		/// </summary>
		public string Format(UnitType unit, int decprec, string unitstr) {
			if(unit == UnitType.Gon) {
				return string.Format("{0:F" + decprec + "}",Gon()).Replace(',','.') + unitstr;
			} else if(unit == UnitType.Deg) {
				return string.Format("{0:F" + decprec + "}",Deg()).Replace(',','.') + unitstr;
			} else if(unit == UnitType.Rad) {
				return string.Format("{0:F" + decprec + "}",Rad()).Replace(',','.') + unitstr;
			} else if(unit == UnitType.Dms) {
				// deg is the truncated whole part of the magnitude, with the sign written in front,
				// min holds the whole minutes and sec the rest in seconds.
				double dWinkel = Deg();
				string ssign = (dWinkel < 0) ? "-" : "";
				dWinkel = Math.Abs(dWinkel);
				int deg = (int)dWinkel;
				// MPrec is added before truncation so that a value meant to be a whole minute but
				// landing just below it, such as 29.9999999999, still counts as 30.
				int min = (int)((dWinkel - deg) * 60 + SiBase.MPrec);
				// Example: 12.51 gives deg 12, min 30 and sec 36, and with decprec 0 that prints
				// as 12°:30':36".
				double sec = (dWinkel - (deg + (double)min/60)) * 3600;
				string sdeg  = string.Format("{0}°:",deg);
					  string smin  = string.Format("{0}':",min);
				// "5':" has length 3, so minutes below 10 get a leading zero, giving 05':.
				if(smin.Length < 4)
					smin  = string.Concat("0",smin);
				string ssec  = SiBase.DoubleToString(sec,decprec);
				// Seconds below 10 are padded the same way; with decprec 1, a value of 5.2 becomes
				// 05.2.
				if(sec < 10)
					ssec  = string.Concat("0",ssec);
				ssec  = string.Concat(ssec,"\"");
				return ssign + sdeg + smin + ssec + unitstr;
			}
			return "";
		}
		/// <summary>
		/// Copies all three fields and returns this, so calls can be chained.
		/// </summary>
		public SiAngle CopyFrom(SiAngle ang) {
			value_ = ang.value_;
			valueStr = ang.valueStr;
			unitType = ang.unitType;
			return this;
		}
		/// <summary>
		/// Copying a default instance sets the value to 0, the text to empty and the unit to Rad.
		/// </summary>
		public SiAngle Reset() {
			SiAngle ang = new SiAngle();
			CopyFrom(ang);
			return this;
		}
		/// <summary>
		/// The static conversions rest on 180 degrees = 200 gon = π radians; for example
		/// RadFromGon(100) = π/2 and DegFromGon(100) = 90.
		/// </summary>
		public static double RadFromGon(double gon) {
			return (gon/200*Math.PI);
		}

		public static double RadFromDeg(double deg) {
			return (deg/180*Math.PI);
		}

		public static double DegFromRad(double rad) {
			return (rad/Math.PI*180);
		}

		public static double GonFromRad(double rad) {
			return (rad/Math.PI*200);
		}

		public static double DegFromGon(double gon) {
			return (gon*0.9);
		}

		public static double GonFromDeg(double deg) {
			return (deg/0.9);
		}

		/// <summary>
		/// Reverses the direction of a gon value and shifts its zero by a quarter turn, then wraps
		/// the result into 0..2π: 0 gon gives π/2, 100 gon gives 0 and 200 gon gives 3π/2.
		/// </summary>
		public static double RadFromGonTrans(double gon) {
			return AddAngle(Rad90-RadFromGon(gon),0);
		}

		// add win + delt. result ranged between 0 ... 2PI
		public static double AddAngle(double win,double delt = 0) {
			// The loops wrap by whole turns, so 7π/2 and −π/2 both end at 3π/2, and exactly 2π
			// becomes 0; a NaN sum fails both tests and comes back unchanged.
			win += delt;
			while(win >= Rad360)
				win -= Rad360;
			while(win < 0)
				win += Rad360;
			return win;
		}
		
		// if win1 == win2 within a range of diff return true, else false
		// win1,2 in rad
		public static bool AngleEqual(double win1, double win2,double diff) {
			// win1,win2 are added 2PI, to avoid negativ values
			win1 = AddAngle(win1,0);
			// After wrapping, two close angles can still sit on either side of the 0/2π seam, so
			// the later checks shift the difference by a full turn; 0.01 and 2π−0.01 then differ
			// by 0.02.
			win2 = AddAngle(win2,0);

			// compare angles within diff
			if(Math.Abs(win1-win2) <= diff)
				return true;
			// & with a turn around a circle
			if(Math.Abs(win1-win2+Rad360) <= diff)
				return true;
			if(Math.Abs(win1-win2-Rad360) <= diff)
				return true;
			return false;
		}
		
		// result = rounded angle between end and start angle, range 0..360
		// angle in rad
		public static double AngleDiff(double wanf,double wend) {
			// Gives the counter-clockwise sweep from wanf to wend in radians, within 0..2π: going
			// from 3π/2 to π/2 gives π, and equal angles give 0.
			return AddAngle(wend-wanf,0);
		}
		
		// return true when angle win is between wanf...wend else false
		public static bool AngleBetween(double wanf, double win,double wend, double tol) {
			// win lies on the arc when the sweep from wanf to win plus the sweep from win to wend
			// equals the sweep from wanf to wend, and outside it the two parts add up to a full
			// turn more. With wanf 0 and wend π/2, win π/4 gives π/4+π/4 = π/2, while win π gives
			// π+3π/2. When wanf equals wend the arc has zero length, and only that point itself
			// passes.
			double diff1 = AngleDiff(wanf,win);
			double diff2 = AngleDiff(win,wend);
			if(SiBase.IsEqual(diff1+diff2, AngleDiff(wanf,wend),tol))
				return true;

			return false;
		}
	}
}
