/*
 * Value converter that shows an element only when the bound LineExportMode equals TrueMode and
 * collapses it for any other mode, for null and for any other value type. It converts one way
 * only: ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool.LineExportDialog
{
    public class ExportModeToVisibilityConverter : IValueConverter
    {
        public LineExportMode TrueMode { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is LineExportMode actualValue)
            {
                return actualValue == this.TrueMode ? Visibility.Visible : Visibility.Collapsed;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
