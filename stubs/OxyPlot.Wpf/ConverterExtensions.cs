// Stand-in for OxyPlot.Wpf (not served): colour conversions between WPF and OxyPlot.
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public static class ConverterExtensions
    {
        public static OxyColor ToOxyColor(this Color color) => OxyColor.FromArgb(color.A, color.R, color.G, color.B);

        /// <summary>A solid brush gives its colour; any other brush gives Undefined.</summary>
        public static OxyColor ToOxyColor(this Brush brush) =>
            brush is SolidColorBrush solid ? solid.Color.ToOxyColor() : OxyColors.Undefined;

        public static Color ToColor(this OxyColor color) => Color.FromArgb(color.A, color.R, color.G, color.B);

        public static Brush ToBrush(this OxyColor color) =>
            color.IsInvisible() ? Brushes.Transparent : new SolidColorBrush(color.ToColor());
    }
}
