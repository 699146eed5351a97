/*
 * Chooses a WPF DataTemplate for a measurement mode so a view can show a drawing that matches the
 * mode for one side. The side is passed as the converter parameter "Left" or "Right". The ten
 * template properties are set from XAML, one per side and mode, and Convert returns whichever
 * template the pair selects.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Brimeto.Rw.GedoScan2.Core;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Converters
{
    [ValueConversion(typeof(MeasurementMode), typeof(DataTemplate))]
    public class MeasurementModeToImageConverter : IValueConverter
    {
        public DataTemplate LeftCenterLineTemplate { get; set; }

        public DataTemplate RightCenterLineTemplate { get; set; }

        public DataTemplate LeftCantedCenterLineTemplate { get; set; }

        public DataTemplate RightCantedCenterLineTemplate { get; set; }

        public DataTemplate LeftRailTemplate { get; set; }

        public DataTemplate RightRailTemplate { get; set; }

        public DataTemplate RightCantedRailTemplate { get; set; }

        public DataTemplate LeftCantedRailTemplate { get; set; }

        public DataTemplate LeftTrackTemplate { get; set; }
        
        public DataTemplate RightTrackTemplate { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            MeasurementMode mode;
            if (value is MeasurementMode)
            {
                mode = (MeasurementMode)value;
            }
            else
            {
                return DependencyProperty.UnsetValue;
            }

            DataTemplate template;
            // The parameter is read with as string, so a missing or non-string parameter reaches
            // the default branch and throws. So does any string other than the two exact,
            // case-sensitive names.
            switch (parameter as string)
            {
                case "Left": // for LineSpecification
                    switch (mode)
                    {
                        // Each listed mode has one template per side, and any other
                        // MeasurementMode value throws instead of returning nothing.
                        case MeasurementMode.SingleCenterLine: template = LeftCenterLineTemplate; break;
                        case MeasurementMode.CantedCenterLine: template = LeftCantedCenterLineTemplate; break;
                        case MeasurementMode.SingleRail: template = LeftRailTemplate; break;
                        case MeasurementMode.CantedRail: template = LeftCantedRailTemplate; break;
                        case MeasurementMode.Track: template = LeftTrackTemplate; break;
                        default: throw CreateBadParameterException(parameter, mode);
                    }
                    break;

                case "Right": // for LineSpecification
                    switch (mode)
                    {
                        case MeasurementMode.SingleCenterLine: template = RightCenterLineTemplate; break;
                        case MeasurementMode.CantedCenterLine: template = RightCantedCenterLineTemplate; break;
                        case MeasurementMode.SingleRail: template = RightRailTemplate; break;
                        case MeasurementMode.CantedRail: template = RightCantedRailTemplate; break;
                        case MeasurementMode.Track: template = RightTrackTemplate; break;
                        default: throw CreateBadParameterException(parameter, mode);
                    }
                    break;

                default:
                    throw CreateBadParameterException(parameter, mode);
            }

            // A template property that was never set in XAML is still null here and is returned as
            // null.
            return template;
        }

        /// <summary>
        /// The message carries both the parameter and the mode, so a failing binding can be traced
        /// to its XAML.
        /// </summary>
        private static ArgumentException CreateBadParameterException(object parameter, MeasurementMode mode)
            => new ArgumentException($"bad parameter/mode: '{parameter}' / '{mode}'");

        /// <summary>
        /// Converting back is not supported, so bindings using this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
