/*
 * Turns GNSS fix points and a fitted track into two OxyPlot models: a plan view that draws the
 * track centre by easting and northing, and a profile that draws centre elevation over station,
 * each line coloured by the fix's deviation. The constructor builds the axes and series once and
 * binds each series to a private list. CreatePlots refills those same lists and adds
 * reference-point markers, and OnUnitSystemChanged rescales them in place, so the lists are never
 * replaced. Every stored number is already multiplied by the current unit's conversion factor, and
 * the rescale relies on that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using Brimeto.Rw.Core.Devices.IMU;
using Brimeto.Rw.Core.Devices.IMU.Processing.WithGnss;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.OxyPlotExtensions;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.GNSSStatistics
{
    public class GnssPreviewPlots : IUnitSystemAware
    {
        /// <summary>
        /// Plan-view points: X easting, Y northing, Value horizontal deviation, Tag internal
        /// station, all in display units. The lateral series reads this exact list instance.
        /// </summary>
        private readonly List<ScatterPoint> _hPoints;
        /// <summary>
        /// Profile points: X local station, Y elevation, Value vertical deviation, Tag internal
        /// station. The vertical series reads this exact list instance.
        /// </summary>
        private readonly List<ScatterPoint> _vPoints;
        /// <summary>
        /// Current display unit. Its conversion factor scales every stored value, and on a unit
        /// change the old factor is read from it before it is replaced.
        /// </summary>
        private UnitDisplayStyle _unitStyle = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.Length);

        public PlotModel LateralPlot { get; }

        public PlotModel VerticalPlot { get; }

        public GnssPreviewPlots()
        {
            LateralPlot = new PlotModel();
            VerticalPlot = new PlotModel();
            // The colour scale is limited to 0 through 0.1 internal length units, converted to
            // display units. With a factor of 1 the scale cannot extend past 0.1.
            var conversionFactor = _unitStyle.Unit.ConversionFactor();
            var lateralColorbarAxis = new LinearColorAxis
                                          {
                                              Key = "color",
                                              Position = AxisPosition.Right,
                                              AbsoluteMinimum = 0,
                                              AbsoluteMaximum = conversionFactor * 0.1,
                                              Palette = OxyPalettes.Jet(200)
                                          };
            var verticalColorbarAxis = new LinearColorAxis
                                           {
                                               Key = "color",
                                               Position = AxisPosition.Right,
                                               AbsoluteMinimum = 0,
                                               AbsoluteMaximum = conversionFactor * 0.1,
                                               Palette = OxyPalettes.Jet(200)
                                           };
            // The plan axes always span at least one display unit, so a very short stretch is not
            // stretched further. Their labels print at most one decimal.
            var bottomAxis = new LinearAxis
                                 {
                                     Position = AxisPosition.Bottom,
                                     MinimumRange = 1,
                                     LabelFormatter = d => $"{d:0.#}"
                                 };
            var leftAxis = new LinearAxis
                               {
                                   Position = AxisPosition.Left,
                                   MinimumRange = 1,
                                   LabelFormatter = d => $"{d:0.#}"
                               };
            var lateralBottomAxis = new LinearAxis
                                        {
                                            Position = AxisPosition.Bottom,
                                        };
            // The profile elevation axis keeps a range of at least 50 display units, so small
            // height changes show as a gentle line instead of filling the full plot height.
            var lateralLeftAxis = new LinearAxis
                                      {
                                          Position = AxisPosition.Left,
                                          MinimumRange = 50,
                                      };
            LateralPlot.Axes.Add(lateralColorbarAxis);
            LateralPlot.Axes.Add(bottomAxis);
            LateralPlot.Axes.Add(leftAxis);
            VerticalPlot.Axes.Add(verticalColorbarAxis);
            VerticalPlot.Axes.Add(lateralBottomAxis);
            VerticalPlot.Axes.Add(lateralLeftAxis);
            _hPoints = new List<ScatterPoint>();
            _vPoints = new List<ScatterPoint>();
            // Both series use the key "color". Each model holds only one colour axis, so the key
            // resolves to the colour axis of the series' own plot.
            var lateralLineSeries = new ColoredLineSeries
            {
                ColorAxisKey = "color",
                ItemsSource = _hPoints,
                Thickness = 4,
            };
            var verticalLineSeries = new ColoredLineSeries
            {
                ColorAxisKey = "color",
                ItemsSource = _vPoints,
                Thickness = 4,
            };
            LateralPlot.Series.Add(lateralLineSeries);
            VerticalPlot.Series.Add(verticalLineSeries);
            // Titles are written onto the axes and series added above, so this call must come
            // after them.
            SetLabels();
        }

        /// <summary>
        /// Writes localized titles with a unit suffix on every axis, plus the tooltip formats. It
        /// is called from the constructor and again after each unit change.
        /// </summary>
        private void SetLabels()
        {
            var unit = $"[{Localizer.Get(_unitStyle.Unit)}]";
            // LinearColorAxis is also a LinearAxis, so the position filter matters here. The
            // colour axis sits on the right and is never picked as the bottom or left axis.
            LateralPlot.Axes.OfType<LinearAxis>().First(a => a.Position == AxisPosition.Bottom).Title = Localizer.Get("Common/Easting") + " " + unit;
            LateralPlot.Axes.OfType<LinearAxis>().First(a => a.Position == AxisPosition.Left).Title = Localizer.Get("Common/Northing") + " " + unit;
            LateralPlot.Axes.OfType<LinearColorAxis>().First().Title = Localizer.Get("PreprocessingSettingsDialog/Deviation") + " " + unit;

            VerticalPlot.Axes.OfType<LinearAxis>().First(a => a.Position == AxisPosition.Bottom).Title = Localizer.Get("Common/Station") + " " + unit;
            VerticalPlot.Axes.OfType<LinearAxis>().First(a => a.Position == AxisPosition.Left).Title = Localizer.Get("Common/Elevation") + " " + unit;
            VerticalPlot.Axes.OfType<LinearColorAxis>().First().Title = Localizer.Get("PreprocessingSettingsDialog/Deviation") + " " + unit;

            // Doubled braces leave literal placeholders such as {3:0.000} for the series to fill.
            // The labels pair 0 with easting, 1 with northing, 2 with deviation and 3 with
            // station, each shown to three decimals.
            LateralPlot.Series.First().TrackerFormatString = $"{Localizer.Get("Common/Station")} {unit}: {{3:0.000}}\n" +
                                                             $"{Localizer.Get("Common/Easting")} {unit}: {{0:0.000}}\n" +
                                                             $"{Localizer.Get("Common/Northing")} {unit}: {{1:0.000}}\n" +
                                                             $"{Localizer.Get("PreprocessingSettingsDialog/Deviation")} {unit}: {{2:0.000}}\n";
            // The profile tooltip labels placeholder 1 as elevation and 2 as deviation, takes
            // station from 3 and leaves 0 unused.
            VerticalPlot.Series.First().TrackerFormatString = $"{Localizer.Get("Common/Station")} {unit}: {{3:0.000}}\n" +
                                                              $"{Localizer.Get("Common/Elevation")} {unit}: {{1:0.000}}\n" +
                                                              $"{Localizer.Get("PreprocessingSettingsDialog/Deviation")} {unit}: {{2:0.000}}\n";
        }

        /// <summary>
        /// Rebuilds both plots. Fixes that project onto the track become line points, and each used
        /// reference point gets a marker in plan and a vertical line in profile. Fixes that cannot
        /// be projected are left out, so with no projectable fix the lines stay empty.
        /// </summary>
        public void CreatePlots(List<GpsPoint> gnssPoints, IMUTrack track, Dictionary<string, GpsPoint> usedRefpoints)
        {
            _hPoints.Clear();
            _vPoints.Clear();
            LateralPlot.Annotations.Clear();
            VerticalPlot.Annotations.Clear();
            // Redraws the emptied lists before they are refilled.
            UpdatePlots();

            var conversionFactor = _unitStyle.Unit.ConversionFactor();
            foreach (var gnssPoint in gnssPoints)
            {
                // A fix that does not project onto the track adds nothing to either list.
                if (track.TryProject(true, gnssPoint.Position, true, out var projection))
                {
                    // Deviation and internal station are scaled as well, so every number in the
                    // list is in the display unit that OnUnitSystemChanged later rescales from.
                    _hPoints.Add(new ScatterPoint(
                        conversionFactor * projection.TrackCenter.X,
                        conversionFactor * projection.TrackCenter.Y,
                        4,
                        conversionFactor * gnssPoint.DeviationHorizontal,
                        conversionFactor * projection.InternalStation));
                    // Profile X uses the local station, while Tag keeps the internal station as in
                    // the plan points.
                    _vPoints.Add(new ScatterPoint(
                        conversionFactor * projection.LocalStation,
                        conversionFactor * projection.TrackCenter.Z,
                        4,
                        conversionFactor * gnssPoint.DeviationVertical,
                        conversionFactor * projection.InternalStation));
                }
            }

            // Dictionary keys are unique, so each reference point gets exactly one pair of
            // markers, labelled with its key.
            foreach (var usedRefpoint in usedRefpoints)
            {
                Point3D point;
                double station;
                if (track.TryProject(true, usedRefpoint.Value.Position, true, out var trackInfo))
                {
                    point = trackInfo.TrackCenter;
                    station = trackInfo.LocalStation;
                }
                else
                {
                    // A reference point that does not project is pinned to the nearer track end.
                    // Nearness is measured to the left rail inner edge at parameter 0 and at
                    // parameter 1, and a tie goes to the end. Example: distances 3 and 7 choose
                    // the start and its begin station.
                    if ((new Vector3D(usedRefpoint.Value.Position, track.EvaluateAtParametric(0).LeftRailAtInnerEdge)).Length() <
                        (new Vector3D(usedRefpoint.Value.Position, track.EvaluateAtParametric(1).LeftRailAtInnerEdge)).Length())
                    {
                        // use track start
                        point = track.EvaluateAtParametric(0).TrackCenter;
                        station = track.LocalBeginStation;
                    }
                    else
                    {
                        // use track end
                        point = track.EvaluateAtParametric(1).TrackCenter;
                        station = track.LocalEndStation;
                    }
                }
                // Marker colours are looked up from the reference point's deviation on each
                // series' colour axis. The cast assumes the first series is the ColoredLineSeries
                // added in the constructor.
                var hColor = ((ColoredLineSeries)LateralPlot.Series.First()).ColorAxis.GetColor(conversionFactor * usedRefpoint.Value.DeviationHorizontal);
                var vColor = ((ColoredLineSeries)VerticalPlot.Series.First()).ColorAxis.GetColor(conversionFactor * usedRefpoint.Value.DeviationVertical);
                LateralPlot.Annotations.Add(new PointAnnotation
            {
                X = conversionFactor * point.X,
                Y = conversionFactor * point.Y,
                Fill = hColor,
                Size = 6,
                Text = usedRefpoint.Key,
                FontSize = 18,
                TextHorizontalAlignment = HorizontalAlignment.Right,
                TextVerticalAlignment = VerticalAlignment.Middle
            });
                // In the profile a marker has only a station, so it is drawn as a vertical line
                // across the plot at that station.
                VerticalPlot.Annotations.Add(new LineAnnotation
                {
                    X = conversionFactor * station,
                    Color = vColor,
                    Type = LineAnnotationType.Vertical,
                    Text = usedRefpoint.Key,
                    FontSize = 18,
                    TextHorizontalAlignment = HorizontalAlignment.Right,
                    TextVerticalAlignment = VerticalAlignment.Top,
                    TextOrientation = AnnotationTextOrientation.Horizontal,
                    TextPadding = 2
                });
            }
            // Refreshes once the lists and annotations are complete.
            UpdatePlots();
        }

        /// <summary>
        /// Converts stored points from the old display unit to the new one by the ratio of the two
        /// conversion factors. Example: an old factor of 2 and a new factor of 6 give a ratio of 3,
        /// so X 10 becomes 30.
        /// </summary>
        public void OnUnitSystemChanged(DistanceUnitSystem newSystem)
        {
            // This must be read before _unitStyle is replaced, or the ratio would be 1.
            var oldConversionFactor = _unitStyle.Unit.ConversionFactor();
            _unitStyle = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.Length);
            SetLabels();
            var conversionRatio = _unitStyle.Unit.ConversionFactor() / oldConversionFactor;
            // The cast needs Tag to hold a boxed double, which CreatePlots always stores.
            var horizontalPoints = _hPoints.Select(p => new ScatterPoint(conversionRatio * p.X, conversionRatio * p.Y, p.Size, conversionRatio * p.Value, conversionRatio * (double)p.Tag))
                .ToList();
            // The list is cleared and refilled instead of reassigned, because the series keeps a
            // reference to this list instance.
            _hPoints.Clear();
            _hPoints.AddRange(horizontalPoints);

            var verticalPoints = _vPoints.Select(p => new ScatterPoint(conversionRatio * p.X, conversionRatio * p.Y, p.Size, conversionRatio * p.Value, conversionRatio * (double)p.Tag))
                .ToList();
            _vPoints.Clear();
            _vPoints.AddRange(verticalPoints);
            foreach (var annotation in LateralPlot.Annotations.OfType<PointAnnotation>())
            {
                annotation.X *= conversionRatio;
                annotation.Y *= conversionRatio;
            }
            foreach (var annotation in VerticalPlot.Annotations.OfType<LineAnnotation>())
            {
                annotation.X *= conversionRatio;
            }
            foreach (var colorAxis in LateralPlot.Axes.OfType<LinearColorAxis>().Concat(VerticalPlot.Axes.OfType<LinearColorAxis>()))
            {
                colorAxis.AbsoluteMaximum *= conversionRatio;
            }
            UpdatePlots();
        }

        /// <summary>
        /// Reloads both series from their lists with InvalidatePlot(true), then resets the axes to
        /// fit the new data. The last call redraws the plan plot after its reset.
        /// </summary>
        private void UpdatePlots()
        {
            VerticalPlot.InvalidatePlot(true);
            VerticalPlot.ResetAllAxes();
            LateralPlot.InvalidatePlot(true);
            LateralPlot.ResetAllAxes();
            LateralPlot.InvalidatePlot(false);
        }
    }
}
