/*
 * Chooses a measurement node's icon from a three-value multi-binding, of which only the first, the
 * MeasurementNodeViewModel, is read. Background job messages take priority over content status:
 * any messages give WarningImage, or ErrorImage when at least one is a BackgroundJobException.
 * Without messages, the most processed content flag that is set decides, from Synchronized down to
 * RawData. A status of exactly Empty gives EmptyImage.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs.Messages;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Converters
{
    public class MeasurementIconConverter : IMultiValueConverter
    {
        public DrawingImage EmptyImage { get; set; }
        public DrawingImage RawDataImage { get; set; }
        public DrawingImage PreprocessedDataImage { get; set; }
        public DrawingImage SynchronizedDataImage { get; set; }
        public DrawingImage WarningImage { get; set; }
        public DrawingImage ErrorImage { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
            {
                return DependencyProperty.UnsetValue;
            }

            // Null values give UnsetValue, but any count other than three throws
            // ArgumentException.
            if (values.Length != 3)
            {
                throw new ArgumentException(
                    $@"{typeof(MeasurementIconConverter)} expected three bound values, but found {values.Length} bindings");
            }

            // A first value of another type throws InvalidCastException here, and a null one
            // throws on the next line.
            MeasurementNodeViewModel measurementNode = (MeasurementNodeViewModel)values[0];
            if (measurementNode.BackgroundJobMessages.Count > 0)
            {
                if (!measurementNode.BackgroundJobMessages.OfType<BackgroundJobException>().Any())
                {
                    return WarningImage;
                }

                return ErrorImage;
            }

            MeasurementContentStatus status = measurementNode.ContentStatus;
            // Flags are tested from most to least processed, so a status with both RawData and
            // Synchronized gets the synchronized icon.
            if (status.HasFlag(MeasurementContentStatus.Synchronized))
            {
                return SynchronizedDataImage;
            }

            if (status.HasFlag(MeasurementContentStatus.Preprocessed))
            {
                return PreprocessedDataImage;
            }

            if (status.HasFlag(MeasurementContentStatus.RawData))
            {
                return RawDataImage;
            }

            if (status == MeasurementContentStatus.Empty)
            {
                return EmptyImage;
            }

            // Reached by a status that is not Empty and has none of the three tested flags set.
            throw new ArgumentOutOfRangeException($"No icon defined for status '{status}'");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }


}
