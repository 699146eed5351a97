/*
 * Shows a 0-to-1 fraction as a whole percent and turns a percent back into a float fraction.
 * Unsupported input types give null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brimeto.Rw.Wpf.Core.Windows.ColorPicker;

[ValueConversion(typeof(float), typeof(int))]
internal class ValueToPercentConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        switch (value)
        {
            case int i:
                // An int is treated as a fraction already, so 1 becomes 100.
                return i * 100;
            case float f:
                // For example, 0.456 gives 45.6, which rounds to 46, and ConvertBack turns 46 into
                // 0.46.
                return (int)Math.Round((double)(f * 100));
            case double d:
                return (int)Math.Round(d * 100);
            default:
                return null;
        }
    }

    public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        switch (value)
        {
            case int i:
                return i / 100f;
            case float f:
                return f / 100;
            case double d:
                return (float)(d / 100);
            default:
                return null;
        }
    }
}
