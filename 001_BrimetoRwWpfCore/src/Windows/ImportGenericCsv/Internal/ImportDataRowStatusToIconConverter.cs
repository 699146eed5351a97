/*
 * Chooses a row status icon from a nullable validity. Null shows no icon, true shows
 * ValidImageSource and false shows InvalidImageSource. It converts one way only.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

// ReSharper disable once CheckNamespace
namespace Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Internal
{
    [ValueConversion(typeof(bool?), typeof(ImageSource))]
    internal class ImportDataRowStatusToIconConverter : IValueConverter
    {
        public ImageSource InvalidImageSource { get; set; }

        public ImageSource ValidImageSource { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            return ((bool?)value).Value
                ? ValidImageSource
                : InvalidImageSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
