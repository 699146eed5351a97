/*
 * Lets a binding show a nullable double as a plain double and write it back. Null becomes 0 on
 * display, and on the way back anything that is not a double is stored as null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Converters;

/// <summary>
/// Converter between a nullable double and a double.
/// </summary>
[ValueConversion(typeof(double?), typeof(double))]
public class NullableToDoubleConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value as double? ?? 0;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var nullableDouble = value as double?;

        if (!nullableDouble.HasValue)
            return null;

        var valueCase = nullableDouble.Value;

        // NaN and infinities are stored as null too, so only finite values reach the source.
        if (double.IsNaN(valueCase) || double.IsInfinity(valueCase))
            return null;

        return valueCase;
    }
}
