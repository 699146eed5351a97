/*
 * Turns a MeasurementContentStatus flag value into display text for bindings. Empty gets its own
 * localized word. Otherwise each flag present among raw, preprocessed and synchronized data adds
 * one localized text, and the texts are joined with commas. Conversion is one-way only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Converters
{
    [ValueConversion(typeof(MeasurementContentStatus), typeof(string))]
    public class MeasurementStatusTranslator : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null passes through as null, so the unboxing cast below is never reached with it.
            if (value == null)
            {
                return null;
            }

            var status = (MeasurementContentStatus)value;
            if (status == MeasurementContentStatus.Empty)
            {
                return Localizer.Get("MeasurementContentStatus/Empty");
            }

            var states = new List<string>();
            if (status.HasFlag(MeasurementContentStatus.RawData))
            {
                states.Add(Localizer.Get("MeasurementContentStatus/RawData"));
            }

            if (status.HasFlag(MeasurementContentStatus.PreprocessedData))
            {
                states.Add(Localizer.Get("MeasurementContentStatus/PreprocessedData"));
            }

            if (status.HasFlag(MeasurementContentStatus.SynchronizedScans))
            {
                states.Add(Localizer.Get("MeasurementContentStatus/SynchronizedScans"));
            }

            // The texts keep the fixed order raw, preprocessed, synchronized. For example, RawData
            // plus SynchronizedScans gives the raw-data text, a comma and space, then the
            // synchronized-scans text.
            return string.Join(", ", states);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
