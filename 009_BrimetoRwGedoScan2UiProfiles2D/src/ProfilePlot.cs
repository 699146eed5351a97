/*
 * Builds and maintains an OxyPlot model for a cross-section view: a point-cloud series, two
 * fixed-shape rail markers, a cross at the origin, and user polylines and dimension lines added as
 * annotations. Geometry is multiplied by the current unit's conversion factor before it is drawn,
 * and the same factor sets the default axis window. On a unit-system change, the point cloud is
 * rebuilt from the active profiles, the rail markers are recomputed, and existing polylines and
 * dimensions are rescaled in place. Culture, unit and colour handlers run once during construction
 * and are then registered so later changes reach the plot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Core.Utils;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.Core.Settings;
using Brimeto.Rw.Wpf.Core.Localization;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.OxyPlotExtensions;
using Brimeto.Rw.OxyPlotExtensions.Annotations;
using Brimeto.Rw.OxyPlotExtensions.WPF.PointCloud;
using Point2D = Brimeto.Rw.Core.VectorMath.Point2D;
using Matrix2D = Brimeto.Rw.Core.VectorMath.Matrix2D;
using System.Threading;
using System.Linq;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D
{
    /// <summary>
    /// Defines all necessary helper methods to create a custom plot in the <b>OxyPlot</b> library.
    /// </summary>
    public sealed class ProfilePlot : ICultureAware, IUnitSystemAware, ISettingsAware
    {
        /// <summary>
        /// Default axis window before scaling; ResetAllAxes multiplies each value by the unit
        /// factor, so the visible area covers the same physical extent in every unit.
        /// </summary>
        private const double DefaultMinY = -1;
        private const double DefaultMaxY = 6.0;
        private const double DefaultRangeX = 10;

        private readonly Axis _xAxis;
        private readonly Axis _yAxis;
        private readonly PolylineAnnotation _leftRailAnnotation;
        private readonly PolylineAnnotation _rightRailAnnotation;

        /// <summary>
        /// Cached colours are compared with the current settings in OnSettingsChanged, so
        /// annotations are recoloured only when one of these four has changed.
        /// </summary>
        private OxyColor _oxyColorPolyLine;
        private OxyColor _oxyColorClearance;
        private OxyColor _oxyColorDimensioningText;
        private OxyColor _oxyColorDimensioning;

        public PlotModel Model { get; }

        public ScanSectionSeries PointCloudSeries { get; }

        /// <summary>
        /// Null entries are skipped, and the list itself may be set to null; OnUnitSystemChanged
        /// rebuilds the point cloud from these profiles.
        /// </summary>
        public List<IOxyPlotModel> ActiveProfiles { get; set; } = new List<IOxyPlotModel>();

        /// <summary>
        /// Holds its default value until the unit handler, called at the end of the constructor,
        /// assigns the display unit.
        /// </summary>
        private Unit _unit;

        public ProfilePlot()
        {
            _oxyColorPolyLine = ConvertColor(BaseSettings<ColorSettings>.Instance.Profile2DPolyLineColor);
            _oxyColorClearance = ConvertColor(BaseSettings<ColorSettings>.Instance.Profile2DClearanceColor);
            _oxyColorDimensioningText = ConvertColor(BaseSettings<ColorSettings>.Instance.Profile2DDimensioningTextColor);
            _oxyColorDimensioning = ConvertColor(BaseSettings<ColorSettings>.Instance.Profile2DDimensioningColor);

            // CreatePlotModel adds the bottom axis first and the left axis second, which is why
            // index 0 is X and index 1 is Y.
            Model = CreatePlotModel();

            _xAxis = Model.Axes[0];
            _yAxis = Model.Axes[1];

            // _unit is still at its default here; OnUnitSystemChanged later sets the series unit
            // to the real display unit.
            PointCloudSeries = new ScanSectionSeries
            {
                Unit = _unit,
                OxyPlotBackgroundColor = BaseSettings<ColorSettings>.Instance.Profile2DBackgroundColor,
                ActivatedPointsColor = BaseSettings<ColorSettings>.Instance.Profile2DActivatedPointsColor,
                DeactivatedPointsColor = BaseSettings<ColorSettings>.Instance.Profile2DDeactivatedPointsColor
            };

            Model.Series.Add(PointCloudSeries);

            // Both markers start empty and are filled by UpdateLeftRightRailAnnotation during unit
            // changes.
            _leftRailAnnotation = CreateRailAnnotation();
            _rightRailAnnotation = CreateRailAnnotation();
            Model.Annotations.Add(_leftRailAnnotation);
            Model.Annotations.Add(_rightRailAnnotation);

            // Origin marker; since scaling 0 by any factor gives 0, it needs no update when the
            // unit changes.
            Model.Annotations.Add(new PointAnnotation { Shape = MarkerType.Cross, Size = 5, Fill = OxyColors.Aqua, Stroke = OxyColors.Aqua, StrokeThickness = 1, X = 0, Y = 0, Selectable = false });

            // Must run last, because the handlers it invokes use the axes, the series and the rail
            // annotations created above.
            InitializeCultureAndUnitSystem();
        }

        private static PolylineAnnotation CreateRailAnnotation()
        {
            return new PolylineAnnotation
            {
                Color = OxyColors.Aqua,
                StrokeThickness = 1,
                LineJoin = LineJoin.Round,
                LineStyle = LineStyle.Solid,
                Selectable = false
            };
        }

        private static PlotModel CreatePlotModel()
        {
            OxyColor axesColor = OxyColors.White;

            PlotModel plotModel = new PlotModel();

            // The X and Y axes share one styling; the colours on both are hard-coded to white and
            // do not follow the colour settings.
            plotModel.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Bottom,
                AxislineStyle = LineStyle.Solid,
                AxislineColor = axesColor,
                TicklineColor = axesColor,
                MajorGridlineColor = axesColor,
                ExtraGridlineColor = axesColor,
                MinorGridlineColor = axesColor,
                MinorTicklineColor = axesColor,
                TitleColor = axesColor,
                TextColor = axesColor
            });

            plotModel.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Left,
                AxislineStyle = LineStyle.Solid,
                AxislineColor = axesColor,
                TicklineColor = axesColor,
                MajorGridlineColor = axesColor,
                ExtraGridlineColor = axesColor,
                MinorGridlineColor = axesColor,
                MinorTicklineColor = axesColor,
                TitleColor = axesColor,
                TextColor = axesColor
            });

            plotModel.PlotType = PlotType.Cartesian;
            plotModel.Background = OxyColors.Black;
            plotModel.TextColor = axesColor;
            plotModel.PlotAreaBorderColor = OxyColors.White;
            // Draws the border only on the left and bottom edges, alongside the axes.
            plotModel.PlotAreaBorderThickness = new OxyThickness(1, 0, 0, 1);

            return plotModel;
        }

        public void RePlot(bool updateData = true)
        {
            // Passing false redraws without recomputing series data, which is enough when only
            // text or colours have changed.
            Model.InvalidatePlot(updateData);
        }

        /// <summary>
        /// Make new poly Line and adds it to plot
        /// </summary>
        public void AddPolyLineToPlot(List<DataPoint> dataPoints, OxyColor color, string layer = "Additional Poly Lines", long polyLineAnnotationID = 0, double rotation = 0.0, bool isEditable = true)
        {
            // Null or empty input adds nothing, so callers need not guard against it.
            if (dataPoints == null || dataPoints.Count <= 0)
            {
                return;
            }

            GedoScanOfficePolyLineAnnotation polyLine = new GedoScanOfficePolyLineAnnotation
            {
                Color = color,
                TextColor = color,
                LineStyle = LineStyle.Solid,
                EntityLayer = layer,
                IsEditable = isEditable,
                PolyLineAnnotationID = polyLineAnnotationID,
            };

            // Points are first multiplied by the unit factor and then rotated. For example, with a
            // factor of 1000, the point (1.5, 0.2) becomes (1500, 200) before the rotation is
            // applied.
            var scale = _unit.ConversionFactor();
            polyLine.Points.AddRange(DataManipulationHelper.RotateData(dataPoints.Select(dataPoint => new Point2D(dataPoint.X * scale, dataPoint.Y * scale)).ToList(), AppSettings.Default.OxyPlotCoordinateSystem, rotation).Select(p => new DataPoint(p.X, p.Y)));

            // The plot is not redrawn here; the caller must call RePlot for the new line to
            // appear.
            Model.Annotations.Add(polyLine);
        }

        /// <summary>
        /// Creates new dimensioning from argument points
        /// </summary>
        public void AddDimensioningToPlot(long dimensioningAnnotationID, string layer, DataPoint firstPoint, DataPoint secondPoint, DataPoint textPoint, bool isOrthogonal, DimensioningDirection dimensioningDirection, string unit, bool rotatePoints, double inclination)
        {
            // Coincident end points would give a zero-length dimension, so the call is ignored.
            // Unlike polylines, the points are stored as given, without unit scaling.
            if (firstPoint.Equals(secondPoint))
            {
                return;
            }

            GedoScanOfficeDimensioningAnnotation newDimensionLine = new GedoScanOfficeDimensioningAnnotation
            {
                CorrectAngle = layer == "Dimensioning",
                DimensioningAnnotationID = dimensioningAnnotationID,
                DimensioningDirection = dimensioningDirection,
                IsOrthogonal = isOrthogonal,
                FirstPoint = firstPoint,
                SecondPoint = secondPoint,
                TextPoint = textPoint,
                EntityLayer = layer,
                Unit = unit,
                RotatePoints = rotatePoints,
                Inclination = inclination,
                DimensioningTextColor = ConvertColor(BaseSettings<ColorSettings>.Instance.Profile2DDimensioningTextColor),
                LineColor = ConvertColor(BaseSettings<ColorSettings>.Instance.Profile2DDimensioningColor)
            };

            Model.Annotations.Add(newDimensionLine);
        }

        public void RemoveDimensioning()
        {
            // A snapshot is taken with ToArray so that the annotation collection is not modified
            // while it is being enumerated.
            var dimensioningAnnotations = Model.Annotations.Where(a => a is GedoScanOfficeDimensioningAnnotation).ToArray();

            foreach (var dimensioningAnnotation in dimensioningAnnotations)
            {
                Model.Annotations.Remove(dimensioningAnnotation);
            }
        }

        /// <summary>
        /// Removes only GedoScanOffice polylines on the given layer; dimension annotations on that
        /// layer stay.
        /// </summary>
        public void RemoveAnnotationLayer(string layer)
        {
            List<int> idsToRemove = new List<int>();
            for (int i = 0; i < Model.Annotations.Count; ++i)
            {
                if (Model.Annotations[i] is GedoScanOfficePolyLineAnnotation annotation && annotation.EntityLayer == layer)
                {
                    idsToRemove.Add(i);
                }
            }

            // Indices are removed from highest to lowest so that earlier removals do not shift
            // later ones. For example, if 2 and 5 are removed in ascending order, the item at 5
            // would move to 4 before its turn.
            foreach (int id in idsToRemove.OrderByDescending(j => j))
            {
                Model.Annotations.RemoveAt(id);
            }
        }

        public string GetUnitForDimensioning()
        {
            // Reads the series unit, which OnUnitSystemChanged keeps equal to _unit. The US and
            // international variants share one symbol, and any unlisted unit falls back to "m".
            switch (PointCloudSeries.Unit)
            {
                case Unit.Millimeters: return "mm";
                case Unit.Centimeters: return "cm";
                case Unit.Meters: return "m";
                case Unit.Kilometers: return "km";
                case Unit.USFoot:
                case Unit.InternationalFoot: return "ft";
                case Unit.USInch:
                case Unit.InternationalInch: return "in";
                case Unit.USMile:
                case Unit.InternationalMile: return "mi";
                case Unit.Radians: return "rad";
                case Unit.Degrees: return "deg";
                case Unit.Grade: return "gon";
                default: return "m";
            }
        }

        private void UpdateLeftRightRailAnnotation(ScanSection section)
        {
            // The markers are cleared first, so a section without track info leaves no stale
            // markers on the plot.
            _leftRailAnnotation.Points.Clear();
            _rightRailAnnotation.Points.Clear();

            ITrackInfo trackInfo = section?.TrackInfo;
            if (trackInfo == null)
            {
                return;
            }

            var g = trackInfo.GaugeExtension;
            // Half the difference between cant base and reference gauge; this value extends each
            // marker outward from the rail edge.
            var canhW = (trackInfo.CantBase - trackInfo.ReferenceGauge)/2.0;

            // Each marker has three points: an outer point on the zero line, the rail edge on the
            // zero line, and the same edge dropped by 14/1000 before scaling. For example, with a
            // gauge without extension of 1.435, Left 0, a cant base of 1.5 and a reference gauge
            // of 1.435, canhW is 0.0325 and the left points are (-0.75, 0), (-0.7175, 0) and
            // (-0.7175, -0.014).
            Point2D[] left = new[]
            {
                new Point2D(-g.GaugeWithoutExtension / 2.0 - g.Left - canhW, 0), new Point2D(-g.GaugeWithoutExtension / 2.0 - g.Left, 0), new Point2D(-g.GaugeWithoutExtension / 2.0 - g.Left, -14.0 / 1000.0),
            };

            Point2D[] right = new[]
            {
                new Point2D(g.GaugeWithoutExtension / 2.0 + g.Right + canhW, 0), new Point2D(g.GaugeWithoutExtension / 2.0 + g.Right, 0), new Point2D(g.GaugeWithoutExtension / 2.0 + g.Right, -14.0 / 1000.0),
            };

            var f = _unit.ConversionFactor();
            // Uniform scaling by the unit factor, so the marker shape stays the same and only its
            // size in display units changes.
            var scale = Matrix2D.Scale(f, f);

            foreach (Point2D p in left.Select(p => scale * p))
            {
                _leftRailAnnotation.Points.Add(new DataPoint(p.X, p.Y));
            }

            foreach (Point2D p in right.Select(p => scale * p))
            {
                _rightRailAnnotation.Points.Add(new DataPoint(p.X, p.Y));
            }
        }

        private void ResetAllAxes()
        {
            // Clears any zoom or pan the user applied, then sets the fixed window. For example,
            // with factor f, Y runs from -f to 6f and X from -5f to 5f.
            Model.ResetAllAxes();

            var f = _unit.ConversionFactor();
            _yAxis.Minimum = DefaultMinY * f;
            _yAxis.Maximum = DefaultMaxY * f;
            _xAxis.Minimum = (-DefaultRangeX / 2) * f;
            _xAxis.Maximum = (DefaultRangeX / 2) * f;
        }

        private void InitializeCultureAndUnitSystem()
        {
            // The handlers are explicit interface implementations, so they can only be called
            // through interface-typed references.
            ICultureAware cultureAware = this;
            IUnitSystemAware unitSystemAware = this;
            ISettingsAware settingsAware = this;

            // The current state is applied once here, before registering, so the plot starts
            // consistent without waiting for a change event.
            cultureAware.OnCultureChanged(CultureInfo.CurrentCulture);
            unitSystemAware.OnUnitSystemChanged(UnitsManager.DistanceUnitSystem);
            settingsAware.OnSettingsChanged(BaseSettings<ColorSettings>.Instance);
            WeakLocalizationReferences.Register(cultureAware);
            BaseSettings<ColorSettings>.Register(settingsAware);
        }

        void ICultureAware.OnCultureChanged(CultureInfo newCulture)
        {
            _xAxis.Title = Localizer.Get("Common/LateralDistance");
            _yAxis.Title = Localizer.Get("Common/VerticalDistance");

            // Only the axis titles change, so the series data is not recomputed.
            RePlot(false);
        }

        void IUnitSystemAware.OnUnitSystemChanged(DistanceUnitSystem newSystem)
        {
            // The old system and factor must be captured before _unit is replaced, because
            // RecalculatePolyLines needs them to undo the previous scaling.
            var oldDistanceSystem = _unit.GetDistanceSystem();
            var oldUnitFactor = (float)_unit.ConversionFactor();

            // The unit is taken from UnitsManager's current distance system, not from the
            // newSystem argument.
            _unit = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Distance).Unit;

            // This is set before RecalculatePolyLines runs, so GetUnitForDimensioning already
            // returns the new symbol when it relabels the dimensions.
            PointCloudSeries.Unit = _unit;

            var unit = _unit.Symbol();
            _xAxis.Unit = unit;
            _yAxis.Unit = unit;

            // The cloud is rebuilt from scratch. Each section is rotated by its track inclination
            // and appended without progress reporting or cancellation.
            PointCloudSeries.Clear();
            if (ActiveProfiles != null)
            {
                foreach (IOxyPlotModel activeProfile in ActiveProfiles.Where(activeProfile => activeProfile != null))
                {
                    if (activeProfile.TryGetLoadedSection(out ScanSection section))
                    {
                        if (section.Points?.Length > 0)
                        {
                            var rotatedPoints = DataManipulationHelper.RotateData(section.Points, AppSettings.Default.OxyPlotCoordinateSystem, section.TrackInfo.Inclination);
                            PointCloudSeries.AppendScanSection(section, rotatedPoints, null, new Progress<int>(), CancellationToken.None);
                        }
                    }

                    // Each call clears and refills the markers, so when several profiles are
                    // active, the last one in the list determines the rail markers.
                    UpdateLeftRightRailAnnotation(section);
                }
            }

            RecalculatePolyLines(oldDistanceSystem, newSystem, oldUnitFactor);

            // Axes are reset after the rescaling so the default window matches the new factor;
            // RePlot(true) then recomputes series data.
            ResetAllAxes();
            RePlot(true);
        }

        void ISettingsAware.OnSettingsChanged<T>(BaseSettings<T> settings)
        {
            bool refreshNeeded = false;

            // Any change among the four annotation colours triggers SetColors, which recolours
            // every annotation at once.
            if (_oxyColorPolyLine != ConvertColor(BaseSettings<ColorSettings>.Instance.Profile2DPolyLineColor) || _oxyColorClearance != ConvertColor(BaseSettings<ColorSettings>.Instance.Profile2DClearanceColor) || _oxyColorDimensioningText != ConvertColor(BaseSettings<ColorSettings>.Instance.Profile2DDimensioningTextColor) || _oxyColorDimensioning != ConvertColor(BaseSettings<ColorSettings>.Instance.Profile2DDimensioningColor))
            {
                refreshNeeded = true;
                SetColors();
            }

            if (PointCloudSeries.OxyPlotBackgroundColor != (settings as ColorSettings).Profile2DBackgroundColor)
            {
                refreshNeeded = true;

                var color = (settings as ColorSettings).Profile2DBackgroundColor;
                PointCloudSeries.OxyPlotBackgroundColor = color;
                // The background is applied both to the series and to the plot model, so the two
                // stay identical.
                Model.Background = OxyColor.FromArgb(color.A, color.R, color.G, color.B);
            }

            if (PointCloudSeries.ActivatedPointsColor != (settings as ColorSettings).Profile2DActivatedPointsColor)
            {
                refreshNeeded = true;
                PointCloudSeries.ActivatedPointsColor = (settings as ColorSettings).Profile2DActivatedPointsColor;
            }

            if (PointCloudSeries.DeactivatedPointsColor != (settings as ColorSettings).Profile2DDeactivatedPointsColor)
            {
                refreshNeeded = true;
                PointCloudSeries.DeactivatedPointsColor = (settings as ColorSettings).Profile2DDeactivatedPointsColor;
            }

            if (refreshNeeded)
            {
                // The plot is redrawn only if a colour actually differs, so unrelated settings
                // changes cause no repaint.
                RePlot();
            }
        }

        /// <summary>
        /// Rescales user annotations in place. Rail markers are plain PolylineAnnotations, so they
        /// are skipped here and rebuilt elsewhere.
        /// </summary>
        private void RecalculatePolyLines(DistanceUnitSystem oldDistanceSystem, DistanceUnitSystem newDistanceSystem, float oldUnitFactor)
        {
            var newUnitFactor = (float)_unit.ConversionFactor();

            foreach (var annotation in Model.Annotations)
            {
                if (annotation is GedoScanOfficeDimensioningAnnotation dimensioningAnnotation)
                {
                    // Coming from the metric system, coordinates are multiplied by the new factor
                    // only. For example, x = 4 with a new factor of 3 becomes 12.
                    if (oldDistanceSystem == DistanceUnitSystem.Metric)
                    {
                        dimensioningAnnotation.FirstPoint = new DataPoint((dimensioningAnnotation.FirstPoint.X) * newUnitFactor, (dimensioningAnnotation.FirstPoint.Y) * newUnitFactor);
                        dimensioningAnnotation.SecondPoint = new DataPoint((dimensioningAnnotation.SecondPoint.X) * newUnitFactor, (dimensioningAnnotation.SecondPoint.Y) * newUnitFactor);
                        dimensioningAnnotation.TextPoint = new DataPoint((dimensioningAnnotation.TextPoint.X) * newUnitFactor, (dimensioningAnnotation.TextPoint.Y) * newUnitFactor);
                        dimensioningAnnotation.Unit = GetUnitForDimensioning();
                    }
                    else
                    {
                        // Coming from a non-metric system, the old factor is divided out first.
                        // The new factor is reapplied only if the target is also non-metric. For
                        // example, x = 4 with an old factor of 2 and a new factor of 3 becomes 2
                        // and then 6.
                        dimensioningAnnotation.FirstPoint = new DataPoint((dimensioningAnnotation.FirstPoint.X) / oldUnitFactor, (dimensioningAnnotation.FirstPoint.Y) / oldUnitFactor);
                        dimensioningAnnotation.SecondPoint = new DataPoint((dimensioningAnnotation.SecondPoint.X) / oldUnitFactor, (dimensioningAnnotation.SecondPoint.Y) / oldUnitFactor);
                        dimensioningAnnotation.TextPoint = new DataPoint((dimensioningAnnotation.TextPoint.X) / oldUnitFactor, (dimensioningAnnotation.TextPoint.Y) / oldUnitFactor);
                        dimensioningAnnotation.Unit = GetUnitForDimensioning();

                        if (newDistanceSystem != DistanceUnitSystem.Metric)
                        {
                            dimensioningAnnotation.FirstPoint = new DataPoint((dimensioningAnnotation.FirstPoint.X) * newUnitFactor, (dimensioningAnnotation.FirstPoint.Y) * newUnitFactor);
                            dimensioningAnnotation.SecondPoint = new DataPoint((dimensioningAnnotation.SecondPoint.X) * newUnitFactor, (dimensioningAnnotation.SecondPoint.Y) * newUnitFactor);
                            dimensioningAnnotation.TextPoint = new DataPoint((dimensioningAnnotation.TextPoint.X) * newUnitFactor, (dimensioningAnnotation.TextPoint.Y) * newUnitFactor);
                        }
                    }
                }
                else if (annotation is GedoScanOfficePolyLineAnnotation polyLineAnnotation)
                {
                    // Each point is replaced with a new DataPoint built from the converted
                    // coordinates; the same metric and non-metric rules as for dimensions apply.
                    for (int i = 0; i < polyLineAnnotation.Points.Count(); ++i)
                    {
                        if (oldDistanceSystem == DistanceUnitSystem.Metric)
                        {
                            polyLineAnnotation.Points[i] = new DataPoint(polyLineAnnotation.Points[i].X * newUnitFactor, polyLineAnnotation.Points[i].Y * newUnitFactor);
                        }
                        else
                        {
                            polyLineAnnotation.Points[i] = new DataPoint(polyLineAnnotation.Points[i].X / oldUnitFactor, polyLineAnnotation.Points[i].Y / oldUnitFactor);

                            if (newDistanceSystem != DistanceUnitSystem.Metric)
                            {
                                polyLineAnnotation.Points[i] = new DataPoint(polyLineAnnotation.Points[i].X * newUnitFactor, polyLineAnnotation.Points[i].Y * newUnitFactor);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The caches are refreshed first so that later comparisons in OnSettingsChanged see the
        /// applied values.
        /// </summary>
        private void SetColors()
        {
            _oxyColorPolyLine = ConvertColor(BaseSettings<ColorSettings>.Instance.Profile2DPolyLineColor);
            _oxyColorClearance = ConvertColor(BaseSettings<ColorSettings>.Instance.Profile2DClearanceColor);
            _oxyColorDimensioningText = ConvertColor(BaseSettings<ColorSettings>.Instance.Profile2DDimensioningTextColor);
            _oxyColorDimensioning = ConvertColor(BaseSettings<ColorSettings>.Instance.Profile2DDimensioningColor);

            foreach (var annotation in Model.Annotations)
            {
                if (annotation is GedoScanOfficeDimensioningAnnotation dimensioningAnnotation)
                {
                    dimensioningAnnotation.LineColor = ConvertColor(BaseSettings<ColorSettings>.Instance.Profile2DDimensioningColor);
                    dimensioningAnnotation.DimensioningTextColor = ConvertColor(BaseSettings<ColorSettings>.Instance.Profile2DDimensioningTextColor);
                }
                else if (annotation is GedoScanOfficePolyLineAnnotation polyLineAnnotation)
                {
                    // Lines on the "Clearance" layer get the clearance colour and all others the
                    // polyline colour. This replaces any colour passed to AddPolyLineToPlot, while
                    // TextColor is left as it was.
                    polyLineAnnotation.Color = polyLineAnnotation.EntityLayer.Equals("Clearance") ? ConvertColor(BaseSettings<ColorSettings>.Instance.Profile2DClearanceColor) : ConvertColor(BaseSettings<ColorSettings>.Instance.Profile2DPolyLineColor);
                }
            }
        }

        private OxyColor ConvertColor(System.Drawing.Color color)
        {
            // Copies the alpha, red, green and blue channels one to one.
            return OxyColor.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
