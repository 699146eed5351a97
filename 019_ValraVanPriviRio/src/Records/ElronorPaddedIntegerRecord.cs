/*
 * An integer field written with leading zeros to the field's width.
 */
using System.Globalization;

namespace ValraVan.PriviRio.Records
{
	public class ElronorPaddedIntegerRecord : ElronorRecord<int>
	{
		private const bool AllowEmpty = false;

		private const char PaddingChar = ' ';

		private readonly string _formatPositive;
		private readonly string _formatNegative;

		public ElronorPaddedIntegerRecord(string name, int from, int to)
			: base(name, from, to, false, false)
		{
			_formatPositive = string.Format("D{0}", Width);
			// A negative value gets one digit less so the minus sign fits: width 3 gives 7 as 007
			// and -7 as -07.
			_formatNegative = string.Format("D{0}", Width - 1);
		}

		protected override string ConvertValueToString(int rawValue)
		{
			if (rawValue < 0)
				return rawValue.ToString(_formatNegative, NumberFormatInfo.InvariantInfo);
			return rawValue.ToString(_formatPositive, NumberFormatInfo.InvariantInfo);
		}
	}
}
