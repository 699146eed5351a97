/*
 * A typed field on top of the fixed-length Record. The typed value is kept, and every assignment
 * renders it to text and hands that text to the base Record.
 */
using ValraVan.Core.FixedLengthRecords;

namespace ValraVan.PriviRio.Records
{
	public class ElronorRecord<TValue> : Record
	{
		/// <summary>
		/// This is just for storage
		/// </summary>
		private TValue _value;

		/// <summary>
		/// This shortest form pads on the left, while the four-argument form does not; both pad
		/// with spaces.
		/// </summary>
		public ElronorRecord(string name, int from, int to)
			: this(name, from, to, false, true, ' ')
		{ }

		public ElronorRecord(string name, int from, int to, bool allowEmpty)
			: this(name, from, to, allowEmpty, false, ' ')
		{ }

		public ElronorRecord(string name, int from, int to, bool allowEmpty, bool padLeft)
			: this(name, from, to, allowEmpty, padLeft, ' ')
		{ }

		public ElronorRecord(string name, int from, int to, bool allowEmpty, bool padLeft, char paddingChar)
			: base(name, from, to, allowEmpty, padLeft, paddingChar)
		{ }

		public TValue Value
		{
			get { return _value; }
			set
			{
				_value = value;
				var stringValue = ConvertValueToString(value);
				SetValue(stringValue);
			}
		}

		protected virtual string ConvertValueToString(TValue rawValue)
		{
			// Null gives null text; any other value uses its own ToString.
			return rawValue == null ? null : rawValue.ToString();
		}
	}
}
