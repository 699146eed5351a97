/*
 * One offset line: lateral in columns 1–6 and vertical in 8–13. Each value is given in metres
 * and written in whole millimetres (2.5 m as 2500).
 */
using System.Collections.Generic;
using System.Globalization;
using ValraVan.PriviRio.Records;
using ValraVan.Core.FixedLengthRecords;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;

namespace ValraVan.PriviRio.RecordTypes
{
	public class ElronorOffsetEntry : ElronorRecordType
	{
		private readonly ElronorFloatRecord _lateral = new ElronorFloatRecord("lateral", 1, 6, 0, Unit.Millimeter);
		private readonly ElronorFloatRecord _vertical = new ElronorFloatRecord("vertical", 8, 13, 0, Unit.Millimeter);

		public ElronorOffsetEntry(double lateral, double vertical)
		{
			_lateral.Value = lateral; 
			_vertical.Value = vertical;
		}

		/// <summary>
		/// Lateral and Vertical return the values as passed in, before conversion and rounding.
		/// </summary>
		public double Lateral { get { return _lateral.Value; } }

		public double Vertical { get { return _vertical.Value; } }

		protected override IEnumerable<Record> EnumerateRecords()
		{
			yield return _lateral;
			yield return _vertical;
		}

		/// <summary>
		/// Shows the unconverted values with 3 decimals in six-wide columns, e.g. "dq  1.250 dh
		/// 0.400".
		/// </summary>
		public override string ToString()
		{
			return string.Format(NumberFormatInfo.InvariantInfo, "dq {0,6:F3} dh {1,6:F3}", Lateral, Vertical);
		}
	}
}
