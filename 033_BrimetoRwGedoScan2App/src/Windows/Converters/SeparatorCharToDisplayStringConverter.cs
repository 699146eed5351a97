/*
 * Turns a separator string into display text: a tab becomes TAB, any other string passes through
 * unchanged, and a value that isn't a string yields null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Brimeto.Rw.GedoScan2.App.Windows.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    public sealed class SeparatorCharToDisplayStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string s))
            {
                return null;
            }

            return Conversions.TryGetValue(s, out var result) ? result : s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Works one way only; binding a value back to the source throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Keys are the raw separator strings; add an entry here to give another invisible
        /// character a readable label.
        /// </summary>
        private static readonly Dictionary<string, string> Conversions = new()
        {
	        { "\t", "TAB" }
        };
    }
}
