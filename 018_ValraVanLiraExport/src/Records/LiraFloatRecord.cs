/*
 * Writes a double with a fixed number of decimals and always uses "." as the separator, whatever
 * the current culture is.
 */
using System.Globalization;

namespace ValraVan.LiraExport.Records
{
    public class LiraFloatRecord : LiraRecord<double>
    {
        private readonly NumberFormatInfo _format;

        public LiraFloatRecord(string name, int from, int to, int numberDecimalDigits)
            : this(name, from, to, numberDecimalDigits, false)
        {
        }

        public LiraFloatRecord(string name, int from, int to, int numberDecimalDigits, bool allowEmpty)
            : base(name, from, to, allowEmpty, true, ' ')
        {
            _format = new NumberFormatInfo
            {
                NumberDecimalDigits = numberDecimalDigits,
                NumberDecimalSeparator = "."
            };
        }

        protected override string ConvertValueToString(double rawValue)
        {
            // "F" takes its decimal count from _format.NumberDecimalDigits, so with 3 digits
            // 12.3456 becomes "12.346".
            return rawValue.ToString("F", _format);
        }
    }
}
