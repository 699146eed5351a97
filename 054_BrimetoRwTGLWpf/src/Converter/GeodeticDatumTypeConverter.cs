/*
 * Turns a geodetic datum type into a short display label for one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CoordinateSystems = Brimeto.Rw.TGL.CoordinateSystems;

namespace Brimeto.Rw.TGL.Wpf.Converter;

[ValueConversion(typeof(CoordinateSystems.GeodeticDatumType), typeof(string))]
public sealed class GeodeticDatumTypeConverter : IValueConverter
{
    /// <inheritdoc />
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is CoordinateSystems.GeodeticDatumType datumType)
        {
            // Most types get a fixed label such as "7P" or "grid datum"; ThreeP and any type not
            // listed show their enum name, and values of other types yield null.
            switch (datumType)
            {
                case CoordinateSystems.GeodeticDatumType.WGS84:
                    return "WGS1984";
                case CoordinateSystems.GeodeticDatumType.ThreeP:
                    return datumType.ToString();
                case CoordinateSystems.GeodeticDatumType.MultiRegression:
                    return "multi regression";
                case CoordinateSystems.GeodeticDatumType.SevenP:
                    return "7P";
                case CoordinateSystems.GeodeticDatumType.GridDatum:
                    return "grid datum";
                case CoordinateSystems.GeodeticDatumType.RTCMDatum:
                    return "RTCM datum";
                default:
                    return datumType.ToString();
            }
        }     

        return null;
    }

    /// <inheritdoc />
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Any write back from the view throws, so bindings that use this converter must be
        // one-way.
        throw new NotSupportedException();
    }
}
