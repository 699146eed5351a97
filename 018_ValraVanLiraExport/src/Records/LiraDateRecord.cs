/*
 * Writes a DateTime as ddMMyyyy into a date column, for example 7 March 2021 as "07032021". The
 * column range must be exactly as wide as the format, and the constructor enforces this.
 */
using System;

namespace ValraVan.LiraExport.Records
{
    public class LiraDateRecord : LiraRecord<DateTime>
    {
        private const string Format = "ddMMyyyy";

        public LiraDateRecord(string name, int from, int to) : this(name, from, to, false)
        {
        }

        public LiraDateRecord(string name, int from, int to, bool allowEmpty) : this(name, from, to, allowEmpty, true, ' ')
        {
        }

        public LiraDateRecord(string name, int from, int to, bool allowEmpty, bool padLeft, char paddingChar)
            : base(name, from, to, allowEmpty, padLeft, paddingChar)
        {
            int formatLength = Format.Length;
            // from and to are inclusive, so 22 to 29 gives 29 - 22 + 1 = 8 and passes. Any other
            // width throws at construction, before any value is set.
            if (to - from + 1 != formatLength)
                throw new ArgumentException(String.Format("{0}: Date format {1} has a fixed length of {2}", name, Format, formatLength));
        }

        protected override string ConvertValueToString(DateTime rawValue)
        {
            return rawValue.ToString(Format, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
