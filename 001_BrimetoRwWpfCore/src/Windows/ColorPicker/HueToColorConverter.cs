/*
 * Binds a hue in degrees to its pure colour at full saturation and value, and turns a colour back
 * into its hue. Unsupported input types give null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Brimeto.Rw.Wpf.Core.Windows.ColorPicker;

[ValueConversion(typeof(float), typeof(Color))]
internal class HueToColorConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        switch (value)
        {
            case float f:
                return HsvColorHelper.FromHsv(f, 1, 1);
            case double d:
                return HsvColorHelper.FromHsv((float)d, 1, 1);
            default:
                return null;
        }
    }

    public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is Color c)
        {
            // Saturation and value are discarded, and a grey colour yields hue 0.
            HsvColorHelper.ToHsv(c, out var h, out _, out _);

            return h;
        }

        return null;
    }
}
