/*
 * A double field rendered as the value times the unit's conversion factor, in fixed-point form
 * with a set number of decimals and '.' as the separator.
 */
using System.Globalization;
using Brimeto.Rw.Core.Units;

namespace ValraVan.PriviRio.Records
{
	public class ElronorFloatRecord : ElronorRecord<double>
	{
		private readonly NumberFormatInfo _format;

		public ElronorFloatRecord(string name, int from, int to, int numberDecimalDigits, Unit unit)
			: this(name, from, to, numberDecimalDigits, unit, false)
		{
		}

		public ElronorFloatRecord(string name, int from, int to, int numberDecimalDigits, Unit unit, bool allowEmpty)
			: base(name, from, to, allowEmpty, true)
		{
			Unit = unit;
			_format = new NumberFormatInfo
			{
				NumberDecimalDigits = numberDecimalDigits,
				NumberDecimalSeparator = "."
			};
		}

		public Unit Unit { get; private set; }

		protected override string ConvertValueToString(double rawValue)
		{
			// "F" without a precision takes NumberDecimalDigits from _format, so 3 decimals turn
			// 12.3456 into 12.346 and 0 decimals turn 42.6 into 43.
			return (rawValue * Unit.ConversionFactor()).ToString("F", _format);
		}
	}
}
