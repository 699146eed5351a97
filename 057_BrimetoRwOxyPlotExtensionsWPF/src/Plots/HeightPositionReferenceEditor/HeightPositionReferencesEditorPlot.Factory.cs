/*
 * Builds the axes, series and annotations that the constructor assembles, and defines the keys
 * that bind them together. Each series and annotation names its X and Y axis by key, with
 * AxisKeyStation as the shared vertical axis. Colours and fonts are fixed here; later code changes
 * only the curvature extra gridlines and the flip button's X key.
 */
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.OxyPlotExtensions.WPF.Plots.HeightPositionReferenceEditor.CustomManipulators;
using Brimeto.Rw.OxyPlotExtensions.WPF.Plots.HeightPositionReferenceEditor.CustomAnnotations;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.OxyPlotExtensions.Series;
using Brimeto.Rw.OxyPlotExtensions.WPF.Axes;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Utils;

namespace Brimeto.Rw.OxyPlotExtensions.WPF.Plots.HeightPositionReferenceEditor
{
    public sealed partial class HeightPositionReferencesEditorPlot
    {
        /// <summary>
        /// Series and annotations find their axes only through these strings, so renaming one means
        /// changing every XAxisKey and YAxisKey that uses it.
        /// </summary>
        private const string AxisKeyCurvature = "K";
        private const string AxisKeyCant = "C";
        private const string AxisKeyStation = "S";
        private const string AxisKeyH = "H";
        private const string AxisKeyP = "P";

        private static NonLinearChainageAxis CreateChainageAxis(AxisPosition position)
        {
            return new NonLinearChainageAxis()
            {
                Key = AxisKeyStation,
                Position = position,
                AxislineStyle = LineStyle.Solid
            };
        }

        /// <summary>
        /// The range -0.5..1.5 centres categories 0 and 1 with half a category of margin on each
        /// side. The extra gridline at 0.5 marks CategorySplitX and is hidden when the key is null.
        /// Zoom and pan are disabled, so the strips never scroll.
        /// </summary>
        private static CategoryAxis CreateLeftRightCategoryAxis(double start, double end, string key = null)
        {
            var axis = new CategoryAxis
            {
                Key = key,
                Position = AxisPosition.Bottom,
                StartPosition = start,
                EndPosition = end,
                IsZoomEnabled = false,
                IsPanEnabled = false,
                AxislineStyle = LineStyle.Solid,
                TickStyle = TickStyle.None,
            };
            axis.Labels.Add(Localizer.Get("Side/Left"));
            axis.Labels.Add(Localizer.Get("Side/Right"));
            axis.Maximum = 1.5;
            axis.Minimum = -0.5;
            axis.ExtraGridlines = [0.5];
            axis.ExtraGridlineColor = OxyColor.FromArgb(25, 25, 25, 25);
            axis.ExtraGridlineStyle = key is null ? LineStyle.None : LineStyle.Dot;
            return axis;
        }

        /// <summary>
        /// Keyless, so no series binds to these axes; they only print the two symbols above a
        /// strip, the first over category 0 and the second over category 1.
        /// </summary>
        private static CategoryAxis CreateTopCategoryAxis(double start, double end, string labelL, string labelR)
        {
            return new CategoryAxis
            {
                Position = AxisPosition.Top,
                StartPosition = start,
                EndPosition = end,
                TickStyle = TickStyle.None,
                Labels = { labelL, labelR },
                FontSize = 24,
            };
        }

        /// <summary>
        /// Tick labels show the curvature together with its radius, and the extra gridline colour
        /// and style also apply to the lines set through ExtraCurvatureGridLineValue.
        /// </summary>
        private static LinearAxis CreateCurvatureAxis(AxisPosition position, double start, double end)
        {
            var axis = new LinearAxis
            {
                Key = AxisKeyCurvature,
                Position = position,
                StartPosition = start,
                EndPosition = end,
                IsZoomEnabled = false,
                IsPanEnabled = false,
                LabelFormatter = FormatCurvatureTickLabel,
                AxislineStyle = LineStyle.Solid,
                AxislineColor = BrimetoColors.ColorGraph1,
                TicklineColor = BrimetoColors.ColorGraph1,
                TextColor = BrimetoColors.ColorGraph1,
                ExtraGridlineColor = BrimetoColors.ColorGraph1,
                ExtraGridlines = [0], //dynamically replaced in ExtraCurvatureGridLineValue
                ExtraGridlineStyle = LineStyle.Dash,
                ExtraGridlineThickness = 1
            };
            return axis;
        }
        
        private static LinearAxis CreateCantAxis(AxisPosition position, double start, double end)
        {
            var axis = new LinearAxis
            {
                Key = AxisKeyCant,
                Position = position,
                StartPosition = start,
                EndPosition = end,
                IsZoomEnabled = false,
                IsPanEnabled = false,
                AxislineStyle = LineStyle.Solid,
                AxislineColor = BrimetoColors.ColorGraph4,
                TicklineColor = BrimetoColors.ColorGraph4,
                TextColor = BrimetoColors.ColorGraph4,
            };
            return axis;
        }

        /// <summary>
        /// Binds a reference series to its strip axis by key. Both category colours are the same,
        /// so left and right intervals are drawn in one colour.
        /// </summary>
        private static VerticalStepSeries CreateLeftRightSeries(string xKey, OxyColor color)
        {
            var series = new VerticalStepSeries
            {
                XAxisKey = xKey,
                YAxisKey = AxisKeyStation,
                StrokeThickness = 10,
                CategoryColors = [color, color]
            };

            return series;
        }

        /// <summary>
        /// Decimator.Decimate thins the densely sampled points before they are drawn.
        /// </summary>
        private static LineSeries CreateCurvatureSeries()
        {
            var series = new LineSeries()
            {
                XAxisKey = AxisKeyCurvature,
                YAxisKey = AxisKeyStation,
                Decimator = Decimator.Decimate,
                Color = BrimetoColors.ColorGraph1
            };
            return series;
        }

        /// <summary>
        /// Magnitudes below 1e-20 get no label, which avoids printing an infinite radius at zero.
        /// Other values show three significant digits and R = 1/curvature rounded: 0.002 shows
        /// R=500 and -0.001 shows R=-1000, formatted in the current culture.
        /// </summary>
        private static string FormatCurvatureTickLabel(double curvature)
        {
            return Math.Abs(curvature) < 1e-20 ? string.Empty : $"{curvature:g3}\n(R={1 / curvature:F0})";
        }

        private static LineSeries CreateCantSeries()
        {
            var series = new LineSeries()
            {
                XAxisKey = AxisKeyCant,
                YAxisKey = AxisKeyStation,
                Decimator = Decimator.Decimate,
                Color = BrimetoColors.ColorGraph4,
            };
            return series;
        }

        /// <summary>
        /// Not selectable, so the cursor line does not take mouse hits; ClipByYAxis keeps it within
        /// the chainage axis extent.
        /// </summary>
        private static LineAnnotation CreateHorizontalLineAnnotation()
        {
            var annotation = new LineAnnotation
            {
                Type = LineAnnotationType.Horizontal,
                YAxisKey = AxisKeyStation,
                XAxisKey = AxisKeyCurvature,
                ClipByYAxis = true,
                Color = OxyColors.Black,
                StrokeThickness = 1,
                Selectable = false
            };

            return annotation;
        }

        /// <summary>
        /// Only the Y key is set here; HandleMouseMove assigns the X key on each move to the strip
        /// under the pointer.
        /// </summary>
        private static FlipReferenceButtonAnnotation CreateFlipReferenceButtonAnnotation(string textL, string textR)
        {
            return new FlipReferenceButtonAnnotation(textL, textR)
            {
                YAxisKey = AxisKeyStation,
                TextHorizontalAlignment = HorizontalAlignment.Center,
                TextVerticalAlignment = VerticalAlignment.Middle,
                FontSize = 24,
                FontWeight = 700,
                Size = new OxySize(32, 32),
            };
        }
    }
}
