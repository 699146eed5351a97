/*
 * Provides the shared palette instances offered for selection, and a one-way WPF converter that
 * turns a palette into a frozen linear gradient brush, for example for a legend or picker.
 */
using System.Windows.Data;
using System.Windows.Media;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ColorPalettes
{
    public static class ColorPalettes
    {
        /// <summary>
        /// These are single shared instances, and AvailablePalettes holds the same references, so a
        /// selected item can be compared by identity with these fields.
        /// </summary>
        public static readonly IColorPalette HeatMap = new HeatMapPalette();
        public static readonly IColorPalette TwoColorGradient = new TwoColorPalette();

        /// <summary>
        /// Declared after the two fields, so static initialisation in textual order fills the array
        /// with non-null references.
        /// </summary>
        public static readonly IColorPalette[] AvailablePalettes =
        {
            HeatMap,
            TwoColorGradient
        };
    }

    [ValueConversion(typeof(IColorPalette), typeof(LinearGradientBrush))]
    public class ColorPaletteToBrushConverter : IValueConverter
    {
        /// <summary>
        /// The angle in degrees passed to LinearGradientBrush, where 0 runs left to right.
        /// </summary>
        public double AngleDeg { get; set; }

        public object? Convert(object? value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            if (value is not IColorPalette palette)
            {
                throw new System.NotSupportedException($"The type {value.GetType()} is not supported");
            }

            var colors = palette.Palette;
            int n = colors.Length;
            // Stops are spread evenly from offset 0 to 1. With 256 colours, stop i sits at i/255,
            // so the last colour lands exactly at 1.
            var divider = n - 1.0;
            var gradientStopCollection = new GradientStopCollection(n);
            for (int i = 0; i < n; ++i)
            {
                var color = colors[i];
                double offset = i / divider;
                var gradientStop = new GradientStop(color, offset);
                // Frozen stops and a frozen brush are immutable, can be shared across threads, and
                // need no change tracking.
                gradientStop.Freeze();
                gradientStopCollection.Add(gradientStop);
            }

            var brush = new LinearGradientBrush(gradientStopCollection, AngleDeg);
            brush.Freeze();
            return brush;
        }

        public object ConvertBack(object? value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // The converter works one way only.
            throw new System.NotSupportedException();
        }
    }
}
