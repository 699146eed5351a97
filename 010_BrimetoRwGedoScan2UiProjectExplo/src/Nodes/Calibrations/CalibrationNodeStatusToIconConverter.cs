/*
 * Turns a calibration node status into one of four icons for one-way binding. A null value gives
 * null, each known status returns the matching icon property, and any other value throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Calibrations
{
    [ValueConversion(typeof(CalibrationNodeStatus), typeof(ImageSource))]
    public class CalibrationNodeStatusToIconConverter : IValueConverter
    {
        /// <summary>
        /// The icons are plain settable properties assigned by whoever creates the converter. An
        /// icon left unset makes its status show no image.
        /// </summary>
        public ImageSource EmptyIcon { get; set; }

        public ImageSource HasSynchronizedScansIcon { get; set; }

        public ImageSource HasWarningsIcon { get; set; }

        public ImageSource HasCalibrationResultIcon { get; set; }

        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // The cast unboxes the bound value. A number outside the four statuses falls through
            // to the default branch and throws.
            var status = (CalibrationNodeStatus)value;
            switch (status)
            {
                case CalibrationNodeStatus.Empty:
                    return EmptyIcon;

                case CalibrationNodeStatus.HasSynchronizedScans:
                    return HasSynchronizedScansIcon;

                case CalibrationNodeStatus.HasWarnings:
                    return HasWarningsIcon;

                case CalibrationNodeStatus.HasCalibrationResult:
                    return HasCalibrationResultIcon;

                default:
                    throw new ArgumentOutOfRangeException(nameof(value), status.ToString());
            }
        }

        /// <summary>
        /// Converting back always throws, so bindings that use this converter must stay one-way.
        /// </summary>
        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
