/*
 * Maps a calibration test status to one of four images assigned through its properties. A
 * non-status value or an unlisted enum member yields null. ConvertBack always throws
 * NotSupportedException, so only one-way bindings can use it.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.ScannerCalibration;

[ValueConversion(typeof(ScanCalibrationTestStatus), typeof(ImageSource))]
class ScanCalibrationTestStatusToIconConverter : IValueConverter
{
    /// <summary>
    /// An image left unset makes its status convert to null.
    /// </summary>
    public ImageSource OkImage { get; set; }
    public ImageSource IncompleteImage { get; set; }
    public ImageSource WarningImage { get; set; }
    public ImageSource ErrorImage { get; set; }
    
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is ScanCalibrationTestStatus done)
        {
            return done switch
            {
                ScanCalibrationTestStatus.Ok => OkImage,
                ScanCalibrationTestStatus.Incomplete => IncompleteImage,
                ScanCalibrationTestStatus.Warning => WarningImage,
                ScanCalibrationTestStatus.Error => ErrorImage,
                _ => default(ImageSource)
            };
        }

        return default(ImageSource);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
