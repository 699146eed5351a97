/*
 * Formats an EPSG value as display text; conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CoordinateSystems=Brimeto.Rw.TGL.CoordinateSystems;

namespace Brimeto.Rw.TGL.Wpf.Converter;

[ValueConversion(typeof(CoordinateSystems.EPSG), typeof(string))]
public sealed class CoordinateSystemEpsgCodeConverter : IValueConverter
{
    /// <inheritdoc />
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is CoordinateSystems.EPSG epsg)
        {
            // A valid code such as 25832 shows as "(EPSG:25832)", an invalid one shows nothing,
            // and a non-EPSG value yields null.
            if (!epsg.IsValid)
                return string.Empty;

            return $"(EPSG:{epsg.Code})";
        }

        return null;
    }

    /// <inheritdoc />
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
