/*
 * Casts a bound value to the DirectionSign enum on the way to the view and back to an int when the
 * binding writes back. Both are plain unboxing casts, so a null value throws instead of
 * converting.
 */
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Enums;
using System;
using System.Windows.Data;
using System.Globalization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Converters
{
    [ValueConversion(typeof(int), typeof(DirectionSign))]
    public class DirectionSignToIntConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return (DirectionSign)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return (int)value;
        }
        #endregion
    }
}
