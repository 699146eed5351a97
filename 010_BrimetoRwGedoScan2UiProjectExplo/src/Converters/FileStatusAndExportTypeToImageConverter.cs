/*
 * Picks one of three settable images from a multi-binding by file content status. Unknown shows
 * LoadingImage, Regular shows RegularImage and Failed shows FailedImage; conversion back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Converters
{
    public class FileStatusAndExportTypeToImageConverter : IMultiValueConverter
    {
        public Image LoadingImage { get; set; }
        public Image RegularImage { get; set; }
        public Image FailedImage { get; set; }

        /// <summary>
        /// status is at 0
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Only values[0] is read, and it must be a FileContentStatus. Any other status value
            // throws NotSupportedException, and a null or empty values array fails before the
            // switch.
            switch ((FileContentStatus)values[0])
            {
                case FileContentStatus.Unknown:
                    return LoadingImage;
                case FileContentStatus.Regular:
                    return RegularImage;
                case FileContentStatus.Failed:
                    return FailedImage;
                default:
                    throw new NotSupportedException();
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
