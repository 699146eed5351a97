/*
 * Maps a bool to 1.0 when true and 0.3 when false. Converting back treats only exactly 1.0 as
 * true, so 0.3 or any other double becomes false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Converters
{
    [ValueConversion(typeof(bool), typeof(double))]
    public class NodeActivatedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var activated = (bool)value;
            return activated ? 1.0 : 0.3;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((double)value) == 1.0;
        }
    }
}
