/*
 * Text of TextBoxWithUnit and TextBlockWithUnit: the display value with its decimal places
 * (all digits when negative) and the display unit's symbol. Back from text, a trailing unit symbol
 * is dropped and the number is read in the binding's culture; unreadable text changes nothing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Brimeto.Rw.Core.Units;

namespace Brimeto.Rw.Wpf.Core.Controls
{
    public sealed class ValueWithUnitConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 3 || values[0] is not double value || values[1] is not int decimals || values[2] is not Unit unit)
                return string.Empty;

            var text = decimals >= 0 ? value.ToString("F" + decimals, culture) : value.ToString(culture);
            return text + " " + unit.Symbol();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            var text = ((value as string) ?? string.Empty).Trim();
            // A trailing unit symbol is cut off, e.g. "12.5 mm" gives "12.5".
            var end = text.Length;
            while (end > 0 && (char.IsLetter(text[end - 1]) || char.IsWhiteSpace(text[end - 1])))
                end--;
            var result = new object[targetTypes.Length];
            for (var i = 0; i < result.Length; i++)
                result[i] = Binding.DoNothing;
            if (double.TryParse(text.Substring(0, end).Trim(), NumberStyles.Float, culture, out var number))
                result[0] = number;
            return result;
        }
    }
}
