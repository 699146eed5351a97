/*
 * A date field written as day, month and four-digit year separated by '/'.
 */
using System;

namespace ValraVan.PriviRio.Records
{
	public class ElronorDateRecord : ElronorRecord<DateTime>
	{
		/// <summary>
		/// The slashes are quoted so they stay '/' whatever the current culture's date separator
		/// is.
		/// </summary>
		private const string Format = "dd'/'MM'/'yyyy";

		public ElronorDateRecord(string name, int from, int to)
			: this(name, from, to, false)
		{
		}

		public ElronorDateRecord(string name, int from, int to, bool allowEmpty)
			: base(name, from, to, allowEmpty, true)
		{
			// Fields narrower than 10 columns are refused at construction.
			if (Width < 10) throw new ArgumentException(string.Format("date length is 10 exactly, but from {0} to {1} is n={2}", from, to, Width));
		}
		protected override string ConvertValueToString(DateTime rawValue)
		{
			return rawValue.ToString(Format, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
