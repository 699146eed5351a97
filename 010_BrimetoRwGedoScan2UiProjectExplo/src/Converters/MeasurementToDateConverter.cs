/*
 * Extracts the timestamp from a measurement header whose last 14 characters are a yyyyMMddHHmmss
 * stamp, using the parsing in MeasurementToNameConverter and discarding the name part.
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
    [ValueConversion(typeof(string), typeof(DateTime))]
    public sealed class MeasurementToDateConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a string, or that lacks a parsable trailing stamp, yields null
            // rather than a default DateTime.
            if (value is string sValue
                && MeasurementToNameConverter.TrySeparateDateTime(sValue, out var _, out var timeStamp))
            {
                return timeStamp;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
