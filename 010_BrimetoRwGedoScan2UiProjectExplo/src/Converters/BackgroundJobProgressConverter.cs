/*
 * Turns an integer progress value into a label such as "(42%)" for values of zero or above, and
 * returns the settable PendingValue for negative ones; conversion is one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Converters
{
    [ValueConversion(typeof(int), typeof(object))]
    public class BackgroundJobProgressConverter : IValueConverter
    {
        public object PendingValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // A non-null value that is not a boxed int throws here. -1 yields PendingValue and 0
            // yields "(0%)".
            int progress = (int)value;
            if (progress >= 0)
            {
                return @"(" + progress + @"%)";
            }

            return PendingValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // can't support back conversion
            throw new NotSupportedException();
        }
    }
}
