/*
 * Hides scan points inside or outside a rectangle, stores those rectangles, replays them, restores
 * the full point set, and loads stored dimensions and polylines from the database into a profile
 * plot. The plot passed to the constructor is shared by all instance methods. AddDeactivatedPoints
 * narrows the entry's DeactivatedPoints pool and pushes the removed points into the series filter.
 * ApplyDeactivatedPoints feeds stored regions back through AddDeactivatedPoints without saving
 * them again. The static members convert colours and map between screen and data coordinates.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Core.Utils;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.DB.ComplexTypes;
using Brimeto.Rw.GedoScan2.DB.Logic;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.Core.Settings;
using Brimeto.Rw.OxyPlotExtensions;
using Brimeto.Rw.OxyPlotExtensions.Annotations;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Point2D = Brimeto.Rw.Core.VectorMath.Point2D;
using DimensioningDirection = Brimeto.Rw.OxyPlotExtensions.DimensioningDirection;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Helper;

/// <summary>
/// Helper for Interaction with <see cref="OxyPlot"/>
/// </summary>
public class OxyPlotHelper
{
    /// <summary>
    /// The plot every instance method draws into; its PointCloudSeries receives filtered points and
    /// its Model is redrawn.
    /// </summary>
    private readonly ProfilePlot _profilePlot;

    /// <summary>
    /// Instantiates a new <see cref="OxyPlotHelper"/> instance for Dimensioning functionality.
    /// </summary>
    /// <param name="profilePlot"><see cref="ProfilePlot"/> instance.</param>
    public OxyPlotHelper(ProfilePlot profilePlot)
    {
        _profilePlot = profilePlot;
    }

    /// <summary>
    /// Adds deactivated points to the plot and updates the point cloud series.
    /// </summary>
    /// <param name="oxyPlotModel">The <see cref="IOxyPlotModel"/>.</param>
    /// <param name="bounds">The <see cref="Bounds2D"/>.</param>
    /// <param name="type">The <see cref="DeactivationType"/>.</param>
    /// <param name="saveToDataBase">The <see cref="bool"/>.</param>
    public void AddDeactivatedPoints(IOxyPlotModel? oxyPlotModel, Bounds2D bounds, DeactivationType type, bool saveToDataBase = true)
    {
        // With these defaults, a model that is neither a profile nor an export entry filters an
        // empty pool under EntryType.Profile and id 0.
        var entryType = EntryType.Profile;
        var deactivatedPoints = Array.Empty<ScanSectionPoint>();
        long profileEntryId = 0;

        if (oxyPlotModel == null || _profilePlot == null)
        {
            return;
        }

        if (oxyPlotModel is IProfile2DEntry entry)
        {
            entryType = EntryType.Profile;
            profileEntryId = entry.ProfileEntryID;
            deactivatedPoints = entry.DeactivatedPoints;
        }
        // Checked after the profile test, so a model implementing both interfaces is treated as an
        // export.
        if (oxyPlotModel is IExport2DEntry export)
        {
            entryType = EntryType.Export;
            profileEntryId = export.ExportEntryID;
            deactivatedPoints = export.DeactivatedPoints;
        }

        // Each pool point goes to exactly one list: kept in the pool, or taken out and pushed to
        // the series filter. With Inner and bounds (0,0)-(5,5), a point at (1,1) is taken out and
        // one at (9,9) stays; with Outer the roles swap.
        var newDeactivatedPoints = new List<ScanSectionPoint>(deactivatedPoints.Length);

        var allPointsInsideBounds = new List<ScanSectionPoint>();
        foreach (var deactivatedPoint in deactivatedPoints)
        {
            if (bounds.Contains(deactivatedPoint.Lateral, deactivatedPoint.Height))
            {
                if (type == DeactivationType.Inner)
                {
                    allPointsInsideBounds.Add(deactivatedPoint);
                }
                else
                {
                    newDeactivatedPoints.Add(deactivatedPoint);
                }
            }
            else
            {
                if (type == DeactivationType.Inner)
                {
                    newDeactivatedPoints.Add(deactivatedPoint);
                }
                else
                {
                    allPointsInsideBounds.Add(deactivatedPoint);
                }
            }
        }

        // Replays from ApplyDeactivatedPoints pass false, so re-applied regions are not written a
        // second time.
        if (saveToDataBase)
        {
            // An Outer region is always stored, but an Inner region is stored only when it took at
            // least one point out of the pool.
            if (type == DeactivationType.Outer || (type == DeactivationType.Inner && allPointsInsideBounds.Count > 0))
            {
                //Adding deactivated region to new list for saving them later in database as binary data
                ScanOfficeDatabase.SavedDeactivatedRegion(DeactivatedRegionHelper.GetDeactivatedRegion(bounds, (int)entryType, profileEntryId, (int)type));
            }
        }

        // Replaces the pool with the remaining points, so the next call, including the next
        // replayed region, filters only those.
        oxyPlotModel.DeactivatedPoints = newDeactivatedPoints.ToArray();

        // The loaded section and its TrackInfo are dereferenced without a check, so the call
        // relies on a loaded section; its inclination and the configured coordinate system set how
        // the removed points are rotated before they reach the series.
        oxyPlotModel.TryGetLoadedSection(out var section);
        var pointsInside = DataManipulationHelper.RotateData(allPointsInsideBounds.ToArray(), AppSettings.Default.OxyPlotCoordinateSystem, section!.TrackInfo!.Inclination);
        _profilePlot.PointCloudSeries.AppendFilterScanSection(pointsInside, null, System.Threading.CancellationToken.None);
        // Passing true makes OxyPlot update the series data before redrawing.
        _profilePlot.Model.InvalidatePlot(true);
    }

    /// <summary>
    /// Applies all deactivated points from the database to the plot model.
    /// </summary>
    /// <param name="activeProfile">The active profile.</param>
    public void ApplyDeactivatedPoints(IOxyPlotModel activeProfile)
    {
        // Uses the same entry detection as AddDeactivatedPoints: export wins over profile, and the
        // defaults are Profile and 0.
        var entryType = EntryType.Profile;
        long entryId = 0;

        if (_profilePlot == null)
        {
            return;
        }

        if (activeProfile is IProfile2DEntry entry)
        {
            entryType = EntryType.Profile;
            entryId = entry.ProfileEntryID;
        }
        if (activeProfile is IExport2DEntry export)
        {
            entryType = EntryType.Export;
            entryId = export.ExportEntryID;
        }

        // Regions are replayed in the order the database returns them, and each one filters the
        // pool left by the one before, so the order can change the result when Inner and Outer
        // regions overlap.
        var deactivatedRegions = ScanOfficeDatabase.GetDeactivatedRegions((int)entryType, entryId);
        foreach (var deactivatedRegion in deactivatedRegions)
        {
            var points = deactivatedRegion.DeactivatedRegionsPoints.ToList();
            // Only regions stored with exactly two corner points are applied; any other region is
            // skipped without notice.
            if (points.Count == 2)
            {
                var bounds = GetRectangleBounds(points);
                AddDeactivatedPoints(activeProfile, bounds, (DeactivationType)deactivatedRegion.Type, saveToDataBase: false);
            }
        }
    }

    /// <summary>
    /// Resets the deactivated points in the plot and updates the point cloud series.
    /// </summary>
    /// <param name="oxyPlotModel">The <see cref="IOxyPlotModel"/>.</param>
    public void ResetDeactivatedPoints(IOxyPlotModel oxyPlotModel)
    {
        if (oxyPlotModel == null || _profilePlot == null)
        {
            return;
        }

        // Clears the series filter and makes the pool the full point set again; stored regions in
        // the database are left as they are.
        _profilePlot.PointCloudSeries.ClearDeactivatedPoints();
        oxyPlotModel.DeactivatedPoints = oxyPlotModel.AllPoints;
    }

    /// <summary>
    /// Adds the dimensioning annotations of the node to the Plot.
    /// </summary>
    /// <param name="selectedItems">The selected Plot Model.</param>
    public void AddDimensioning(ITreeViewItemViewModel[] selectedItems)
    {
        // The display factor of the user's length unit; stored coordinates are multiplied by it
        // through Scale, the opposite direction to the division in GetDimensioningAnnotation.
        var factor = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Length).Unit.ConversionFactor();
        foreach (var viewModel in selectedItems)
        {
            // Only export entries carry dimensioning here, so profile entries in the selection are
            // skipped.
            if (viewModel is IExport2DEntry exportEntry)
            {
                var annotations = ScanOfficeDatabase.GetDimensioningAnnotations(exportEntry.ExportEntryID);
                // Unlike AddDeactivatedPoints, a missing section gives an inclination of 0, so
                // annotations are drawn also for an export without a loaded section.
                exportEntry.TryGetLoadedSection(out var section);
                foreach (var annotation in annotations)
                {
                    var c1 = new Point2D(annotation.FirstPointCoordinate.X, annotation.FirstPointCoordinate.Y);
                    var c2 = new Point2D(annotation.SecondPointCoordinate.X, annotation.SecondPointCoordinate.Y);
                    var c3 = new Point2D(annotation.TextCoordinate.X, annotation.TextCoordinate.Y);

                    var firstPoint = DataManipulationHelper.Scale(c1, factor);
                    var secondPoint = DataManipulationHelper.Scale(c2, factor);
                    var textPoint = DataManipulationHelper.Scale(c3, factor);

                    _profilePlot.AddDimensioningToPlot(annotation.DimensioningAnnotationID,
                        annotation.Layer,
                        new DataPoint(firstPoint.X, firstPoint.Y),
                        new DataPoint(secondPoint.X, secondPoint.Y),
                        new DataPoint(textPoint.X, textPoint.Y),
                        annotation.IsOrthogonal,
                        (DimensioningDirection)annotation.DimensioningDirection,
                        _profilePlot.GetUnitForDimensioning(),
                        AppSettings.Default.OxyPlotCoordinateSystem == OxyPlotCoordinateSystem.PlaneCoordinates,
                        section?.TrackInfo?.Inclination ?? 0d);
                }
            }
        }
    }

    /// <summary>
    /// Adds the <see cref="PolyLineAnnotation"/> of the <paramref name="node"/> to the Plot.
    /// </summary>
    /// <param name="node">The selected Plot Model.</param>
    public void AddPolyLinesToPlot(IExport2DEntry node)
    {
        // Inclination stays 0 unless plane coordinates are configured and a section is loaded, so
        // only in that mode does the rotation below use the track inclination.
        var inclination = 0d;
        if (AppSettings.Default.OxyPlotCoordinateSystem == OxyPlotCoordinateSystem.PlaneCoordinates)
        {
            node.TryGetLoadedSection(out var section);
            if (section != null)
            {
                inclination = section!.TrackInfo!.Inclination;
            }
        }

        var polyLines = ScanOfficeDatabase.GetPolyLineAnnotations(node.ExportEntryID);

        foreach (var polyLine in polyLines)
        {
            var dataPoints = new List<DataPoint>();
            foreach (var point in polyLine.PolyLineAnnotationPointPoints)
            {
                var polyPoint = new Point2D(point.Coordinate.X, point.Coordinate.Y);
                // Always called with PlaneCoordinates; the configured system acts only through the
                // inclination chosen above.
                var newPoint = DataManipulationHelper.RotateData(polyPoint, OxyPlotCoordinateSystem.PlaneCoordinates, inclination);
                var newDataPoint = new DataPoint(newPoint.X, newPoint.Y);
                dataPoints.Add(newDataPoint);
            }

            // The colour goes through the "A,R,G,B" string and back to an OxyColor; the layer
            // "Clearance" (an exact, case-sensitive match) takes the clearance colour, and every
            // other layer takes the polyline colour.
            var byteString = ColorToByteString(BaseSettings<ColorSettings>.Instance.Profile2DPolyLineColor);
            if (polyLine.Layer.Equals("Clearance"))
            {
                byteString = ColorToByteString(BaseSettings<ColorSettings>.Instance.Profile2DClearanceColor);
            }
            _profilePlot.AddPolyLineToPlot(dataPoints, GetOxyColorFromDatabaseColor(byteString),
                polyLine.Layer, polyLine.PolyLineAnnotationID, 0, true);
        }
    }

    /// <summary>
    /// Show a tracker hint in Plotview.
    /// </summary>
    /// <param name="view"><see cref="IPlotView"/> is interface for a view that hosts a <see cref="PlotModel"/>.</param>
    /// <param name="message">Info message that should be shown.</param>
    public static void ShowPlotHint(IPlotView view, string message)
    {
        if (view == null)
        {
            return;
        }
        // Hiding first removes any tracker currently shown before the hint appears.
        view.HideTracker();
        // The hint is placed at a fixed screen offset of 20 units from the plot's top-left corner,
        // independent of the data.
        var hitResult = new TrackerHitResult
        {
            Text = message,
            Position = new ScreenPoint(20, 20)
        };
        view.ShowTracker(hitResult);
    }

    /// <summary>
    /// Hides the plot tracker.
    /// </summary>
    /// <param name="view"><see cref="IPlotView"/> is interface for a view that hosts a <see cref="PlotModel"/>.</param>
    public static void HidePlotHint(IPlotView view)
    {
        view?.HideTracker();
    }

    /// <summary>
    /// Converts a screen coordinate to a data point.
    /// </summary>
    /// <remarks>This only works for plots with two axis.</remarks>
    /// <param name="plotModel">The plot model to use.</param>
    /// <param name="screenPoint">The screen point to transform.</param>
    /// <returns>A transformed point.</returns>
    public static DataPoint TransformScreenPointToDataPoint(PlotModel plotModel, ScreenPoint screenPoint)
    {
        var axes = plotModel.Axes;
        // The first bottom axis serves as X and the first left axis as Y; top and right axes are
        // ignored.
        var xaxis = axes.FirstOrDefault(ax => ax.Position == AxisPosition.Bottom);
        var yaxis = axes.FirstOrDefault(ax => ax.Position == AxisPosition.Left);
        return Axis.InverseTransform(screenPoint, xaxis, yaxis);
    }

    /// <summary>
    /// Transforms the specified value of.
    /// </summary>
    /// <param name="plotModel">The plot model.</param>
    /// <param name="value">The value to transform.</param>
    /// <param name="axisPosition">The axis position.</param>
    /// <returns></returns>
    public static double TransformDataPointCoordinateToScreenPointCoordinate(PlotModel plotModel, double value, AxisPosition axisPosition)
    {
        // The first axis at the given position does the mapping, and the plot is expected to have
        // an axis there.
        return plotModel.Axes.FirstOrDefault(axes => axes.Position == axisPosition)!.Transform(value);
    }

    /// <summary>
    /// Colors to oxy color.
    /// </summary>
    /// <param name="databaseColor">Database color as string.</param>
    /// <returns>The <see cref="OxyColor"/>.</returns>
    public static OxyColor GetOxyColorFromDatabaseColor(string databaseColor)
    {
        // Expects four comma-separated integers in A,R,G,B order, as ColorToByteString writes
        // them. Fewer than four parts throws on indexing, and each value is cast to byte, so in
        // the default unchecked context 300 becomes 44.
        var colorsArray = databaseColor.Split(",");
        return OxyColor.FromArgb((byte)int.Parse(colorsArray[0]),
            (byte)int.Parse(colorsArray[1]),
            (byte)int.Parse(colorsArray[2]),
            (byte)int.Parse(colorsArray[3]));
    }

    /// <summary>
    /// Transforms a <see cref="GedoScanOfficeDimensioningAnnotation"/> into one in the database with the corresponding layer etc.
    /// </summary>
    /// <param name="gedoScanOfficeDimensioningAnnotation"><see cref="GedoScanOfficeDimensioningAnnotation"/>.</param>
    /// <param name="exportEntryID">ID of export entry.</param>
    /// <param name="unitFactor">The unit factor for the data.</param>
    /// <returns>The <see cref="DimensioningAnnotation"/>.</returns>
    public static DimensioningAnnotation GetDimensioningAnnotation(GedoScanOfficeDimensioningAnnotation gedoScanOfficeDimensioningAnnotation, long exportEntryID, double unitFactor)
    {
        // Each coordinate is divided by unitFactor; for example, X 1500 with factor 1000 is stored
        // as 1.5.
        var dimensioningAnnotation = new DimensioningAnnotation()
        {
            ExportEntryID = exportEntryID,
            IsOrthogonal = gedoScanOfficeDimensioningAnnotation.IsOrthogonal,
            DimensioningDirection = (int)gedoScanOfficeDimensioningAnnotation.DimensioningDirection,
            Layer = gedoScanOfficeDimensioningAnnotation.EntityLayer,
            FirstPointCoordinate = new DBCoordinate2D(gedoScanOfficeDimensioningAnnotation.FirstPoint.X / unitFactor, gedoScanOfficeDimensioningAnnotation.FirstPoint.Y / unitFactor),
            SecondPointCoordinate = new DBCoordinate2D(gedoScanOfficeDimensioningAnnotation.SecondPoint.X / unitFactor, gedoScanOfficeDimensioningAnnotation.SecondPoint.Y / unitFactor),
            TextCoordinate = new DBCoordinate2D(gedoScanOfficeDimensioningAnnotation.TextPoint.X / unitFactor, gedoScanOfficeDimensioningAnnotation.TextPoint.Y / unitFactor)
        };

        return dimensioningAnnotation;
    }

    /// <summary>
    /// Converts a <see cref="Color"/> into <see cref="string"/> format.
    /// </summary>
    /// <param name="color"><see cref="Color"/>.</param>
    /// <returns>The <see cref="string"/>.</returns>
    public static string ColorToByteString(Color color)
    {
        // Invariant culture fixes the number format regardless of user settings; opaque red gives
        // "255,255,0,0".
        return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}",
            color.A, color.R, color.G, color.B);
    }

    /// <summary>
    /// Converts a <see cref="Color"/> into <see cref="OxyColor"/>.
    /// </summary>
    /// <param name="color"><see cref="Color"/>.</param>
    /// <returns>The <see cref="OxyColor"/>.</returns>
    public static OxyColor ColorToOxyColor(Color color)
    {
        return OxyColor.FromArgb(color.A, color.R, color.G, color.B);
    }

    /// <summary>
    /// Treats the first two points as opposite rectangle corners given in any order.
    /// </summary>
    private Bounds2D GetRectangleBounds(IList<DeactivatedRegionsPoint> points)
    {
        double minX = points[0].DbCoordinate.X;
        double maxX = points[1].DbCoordinate.X;
        double minY = points[0].DbCoordinate.Y;
        double maxY = points[1].DbCoordinate.Y;

        // Sorts the corner values, so corners (5,1) and (2,4) give minX 2, maxX 5, minY 1 and maxY
        // 4.
        if (points[0].DbCoordinate.X > points[1].DbCoordinate.X)
        {
            minX = points[1].DbCoordinate.X;
            maxX = points[0].DbCoordinate.X;
        }

        if (points[0].DbCoordinate.Y > points[1].DbCoordinate.Y)
        {
            minY = points[1].DbCoordinate.Y;
            maxY = points[0].DbCoordinate.Y;
        }

        // The corners are stored in metres, as AddDeactivatedPoints received them.
        return new Bounds2D(minX, minY, maxX, maxY);
    }

}
