/*
 * Splits a measurement header made of a name followed by a 14-character yyyyMMddHHmmss stamp.
 * TrySeparateDateTime does the work and is shared with MeasurementToDateConverter, while Convert
 * shows only the name part.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Converters
{
    /// <summary>
    /// Converter to separate a timestamp and a name previously
    /// wrapped into one single string.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public sealed class MeasurementToNameConverter : IValueConverter
    {

        private const string Format = "yyyyMMddHHmmss";
        private const int FormatLen = 14;

        internal static bool TrySeparateDateTime(string header, out string measurementName, out DateTime timeStamp)
        {
            measurementName = header;
            timeStamp = default;

            // At least 15 characters are needed so that the name keeps one character or more. For
            // example, a 20-character header splits into a 6-character name and the 14-character
            // stamp.
            if (string.IsNullOrEmpty(header) || header.Length < Format.Length + 1)
            {
                return false;
            }

            var ic = CultureInfo.InvariantCulture;
            var pos = header.Length - FormatLen;
            // Parsing uses the invariant culture with AssumeLocal, so the result is a local-kind
            // time. On failure the out values stay as the whole header and a default DateTime.
            if (DateTime.TryParseExact(header.Substring(pos, header.Length - pos), Format, ic, DateTimeStyles.AssumeLocal, out timeStamp))
            {
                measurementName = header.Substring(0, header.Length - FormatLen);
                return true;
            }

            return false;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string sValue
                && TrySeparateDateTime(sValue, out string name, out DateTime _))
            {
                return name;
            }
            // Headers without a valid stamp are shown unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
