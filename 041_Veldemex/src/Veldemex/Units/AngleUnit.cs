/*
 * Converts angles between a stored value in gons and display units, formats them as text, and
 * saves or restores unit settings as a config string. AngleUnit holds the shared state: extension
 * text, a factor from gons to the unit, a count of decimals to drop and a decimal separator.
 * GonUnit and DegUnit scale linearly by the factor. DmsUnit packs degrees, minutes and seconds
 * into one number or a symbol-separated string. Every gon value is reduced by % 400, which keeps
 * the sign, so 450 becomes 50 and -50 stays -50.
 */
using Veldemex.Units.Interfaces;
using System;
using System.Globalization;

namespace Veldemex.Units
{
	[Serializable] 
	public abstract class AngleUnit : IUnitConverter
	{
		protected string extension = "gon";
		protected double conversionFactor = 1.0;
		/// <summary>
		/// Subtracted from the requested decimal count when formatting; the result is clamped at
		/// zero.
		/// </summary>
		protected int decRedCount = 0;
		private string decSeparator = ".";

		protected AngleUnit()
		{
        }		
		public abstract double GetValue(double angleInGons);
		public abstract AngleEnum AngleUnitEnum { get;}

		public abstract double GetAngleInGons(double value);
		public abstract double GetAngleInGons(string value);
		public abstract string GetValueAsString(double angleInGons, int gonicDecimals, bool addExtension);
		public string GetValueAsString(double angleInGons, int gonicDecimals)
		{
			return this.GetValueAsString(angleInGons, gonicDecimals, false);
		}
		public abstract AngleUnit Clone();

		public string Extension
		{
			set{extension = value;}
			get{return extension;}
		}
		public string DecimalSeparator
		{
			set{decSeparator = value;}
			get{return decSeparator;}
		}
		public double ConversionFactor
		{
			get{return conversionFactor;}
		}

		/// <summary>
		/// Uses a fresh NumberFormatInfo with only the separator changed, so the output ignores the
		/// current culture: 12.5 with 2 decimals and a comma separator gives 12,50.
		/// </summary>
		protected string decPlaces(double val, int decPl)
		{
			NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = decSeparator;
			string format = "F" + decPl.ToString();
			return val.ToString(format, nfi);
		}

		/// <summary>
		/// Fields are joined with '=', e.g. full type name=°=0.9=0=. for a DegUnit; the factor
		/// always uses a point, whatever decSeparator is.
		/// </summary>
		public string ToConfigString()
		{
			var nfi = new NumberFormatInfo { NumberDecimalSeparator = "." };

            string name = "";
            name = this.GetType().FullName;

			return String.Format("{0}={1}={2}={3}={4}", name, extension, conversionFactor.ToString(nfi), decRedCount, decSeparator);
		}

		/// <summary>
		/// Needs exactly five '='-separated fields, so an extension or separator containing '='
		/// cannot round-trip, and the type name in the first field is not checked. Returns true
		/// whenever the field count matches, even if a number fails to parse; the old value is then
		/// kept.
		/// </summary>
		public bool FromConfigString(string value)
		{
			bool result = false;

			string[] vals = value.Split('=');

			if(vals.Length == 5)
			{
				var nfi = new NumberFormatInfo { NumberDecimalSeparator = "." };
				var ns = NumberStyles.Number;

				result = true;

				extension = vals[1];
				// result is true here, so the factor is replaced only when parsing succeeds.
				if(result == double.TryParse(vals[2], ns, nfi, out double d))
				{
					conversionFactor = d;
				}
				if(int.TryParse(vals[3], out int i))
				{
					decRedCount = i;
				}
				decSeparator = vals[4];
			}

			return result;
		}

		public double GetBaseValue(string value)
		{
			return GetAngleInGons(value);
		}
	}

	[Serializable] 
	public class GonUnit : AngleUnit
	{
		public GonUnit()
		{
			extension = "gon";
			conversionFactor = 1.0;
			decRedCount = 0;
		}
		public override AngleEnum AngleUnitEnum
		{
			get{return AngleEnum.GON;}
		}
		public override double GetValue(double angleInGons)
		{
			return (angleInGons % 400)*conversionFactor;
		}
		public override double GetAngleInGons(double value)
		{
			return (value / conversionFactor % 400);
		}
		public override double GetAngleInGons(string value)
		{
			return Format.ToDouble(value.Replace(extension, "")) / conversionFactor % 400;
		}
		public override string GetValueAsString(double angleInGons, int gonicDecimals, bool addExtension)
		{
			angleInGons = angleInGons % 400;
			// With decRedCount 0 the requested decimals are used as given: 123.45678 gon at 4
			// decimals with the extension gives 123.4568gon.
			int p = gonicDecimals - decRedCount;
			if(p < 0) p = 0;
			if(addExtension)
			{
				return decPlaces(angleInGons * conversionFactor, p) + extension;
			}
			else
			{
                 return decPlaces(angleInGons * conversionFactor, p);
			}
		}
		public override AngleUnit Clone()
		{
			return new GonUnit{extension=this.extension, conversionFactor=this.conversionFactor, decRedCount=this.decRedCount, DecimalSeparator=this.DecimalSeparator};
		}
	}

	[Serializable] 
	public class DegUnit : AngleUnit
	{
		public DegUnit()
		{
			extension = "°";
			conversionFactor = 0.9;
			decRedCount = 0;
		}
		public override AngleEnum AngleUnitEnum
		{
			get{return AngleEnum.DEG;}
		}
		public override double GetValue(double angleInGons)
		{
			return (angleInGons % 400)*conversionFactor;
		}
		public override double GetAngleInGons(double value)
		{
			return (value / conversionFactor % 400);
		}
		public override double GetAngleInGons(string value)
		{
			return Format.ToDouble(value.Replace(extension, "")) / conversionFactor % 400;
		}
		public override string GetValueAsString(double angleInGons, int gonicDecimals, bool addExtension)
		{
			angleInGons = angleInGons % 400;
			int p = gonicDecimals - decRedCount;
			if(p < 0) p = 0;
			if(addExtension)
			{
				return decPlaces(angleInGons * conversionFactor, p) + extension;
			}
			else
			{
                 return decPlaces(angleInGons * conversionFactor, p);
			}
		}
		public override AngleUnit Clone()
		{
			return new DegUnit{extension=this.extension, conversionFactor=this.conversionFactor, decRedCount=this.decRedCount, DecimalSeparator=this.DecimalSeparator};
		}
	}

	[Serializable] 
	public class DmsUnit : AngleUnit
	{
		public DmsUnit()
		{
			extension = "DMS";
			conversionFactor = 0.9;
			decRedCount = 0;
		}
		public override AngleEnum AngleUnitEnum
		{
			get{return AngleEnum.DMS;}
		}
		/// <summary>
		/// Returns packed degrees D.MMSS with seconds rounded to whole numbers. For example, 10.1
		/// gon is 9.09 degrees, 0.09 degree is 5.4 minutes and 0.4 minute is 24 seconds, giving
		/// 9.0524.
		/// </summary>
		public override double GetValue(double angleInGons)
		{
			double gra = (angleInGons % 400)*conversionFactor;
			double vz = 1;
			if(gra < 0) 
			{
				vz = -1;
				gra = -gra;
			}
			double d = (gra - (int)gra) * 60;
			double m = Math.Round((d - (int)d) * 60, 0);

			return vz * ((int)gra + (int)d / 100.0 + (int)m / 10000.0);
		}
		/// <summary>
		/// Inverse of GetValue: 9.0524 splits into 9 degrees, 5 minutes and 24 seconds, which is
		/// 9.09 degrees and, divided by 0.9, 10.1 gon.
		/// </summary>
		public override double GetAngleInGons(double value)
		{
			double d = (int)value;
			double rd = (value - (int)value) * 100;
			double m = (rd - (int)rd) * 100;

			return ((d + (int)rd / 60.0 + m / 3600.0) / conversionFactor) % 400;
		}
		public override double GetAngleInGons(string value)
		{
            // Text containing the degree, minute and second symbols in that order is read as three
            // numbers, so 9°5'24" gives 10.1 gon. Any other text is parsed as a packed D.MMSS
            // number.
            if(value.IndexOf('°') >= 0 && value.IndexOf('\'') >= 0 && value.IndexOf('\"') >= 0)
            {
                int d = Convert.ToInt32(value.Substring(0, value.IndexOf('°')));
                int m = Convert.ToInt32(value.Substring(value.IndexOf('°')+1, value.IndexOf('\'') - value.IndexOf('°') - 1));
                double s = Convert.ToDouble(value.Substring(value.IndexOf('\'')+1, value.IndexOf('\"') - value.IndexOf('\'') - 1));
                double vz = value.TrimStart().StartsWith("-") ? -1 : 1;
                return ((vz * (Math.Abs(d) + m / 60.0 + s / 3600.0)) / conversionFactor) % 400;
            }
            return GetAngleInGons(Format.ToDouble(value));
        }
		public override string GetValueAsString(double angleInGons, int gonicDecimals, bool addExtension)
		{
			angleInGons = angleInGons % 400;
			// With the extension, 10.1 gon reads 9° 05' 24"; without it, minutes and seconds
			// follow the separator as digits, 9.0524, matching the packed form from GetValue.
			if(addExtension)
			{
				// Checked first because casting NaN to int gives no usable digits.
				if(double.IsNaN(angleInGons)) return "NaN";
				double y = angleInGons * conversionFactor;
				string v = "";
				if(y < 0) {v = "-"; y = -y;}
				double m = (y - (int)y) * 60;
				double s = (m - (int)m) * 60;
				if(s >= 59.5) { s = 0; m = (int)m + 1; if(m >= 60) { m = 0; y = (int)y + 1; } }
				return v + (int) y + "° " + ((int)m).ToString().PadLeft(2, '0') + "' " + Format.decPlaces(s, 0).PadLeft(2, '0') + "\"";
			}
			else
			{
				if(double.IsNaN(angleInGons)) return "NaN";
				double y = angleInGons * conversionFactor;
				string v = "";
				if(y < 0) {v = "-"; y = -y;}
				double m = (y - (int)y) * 60;
				double s = (m - (int)m) * 60;
				if(s >= 59.5) { s = 0; m = (int)m + 1; if(m >= 60) { m = 0; y = (int)y + 1; } }
				return v + (int) y + DecimalSeparator + ((int)m).ToString().PadLeft(2, '0') + Format.decPlaces(s, 0).PadLeft(2, '0');
			}
		}
        public override AngleUnit Clone()
        {
            return new DmsUnit{extension=this.extension, conversionFactor=this.conversionFactor, decRedCount=this.decRedCount, DecimalSeparator=this.DecimalSeparator};
        }
	}
}
