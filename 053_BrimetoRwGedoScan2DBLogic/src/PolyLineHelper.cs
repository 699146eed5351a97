/*
 * Turns point lists into polyline annotation records on a named layer, after rotating them and
 * scaling them when needed, and derives collision lines from the stored annotations of one export.
 * CreateCollision loads the export's clearance outline and its additional polylines as point
 * arrays. GetCollisionPoints walks every polyline segment, tests both endpoints against the
 * clearance polygon and finds the segment's crossings with the outline. A private state machine
 * turns those crossings into start/end pairs for the stretches inside the outline. Each pair is
 * then passed back through CreatePolyLineAnnotation onto the collision layer.
 */
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Core.Utils;
using Brimeto.Rw.GedoScan2.DB.ComplexTypes;
using Brimeto.Rw.GedoScan2.DB.Models;

namespace Brimeto.Rw.GedoScan2.DB.Logic;

/// <summary>
/// Helper class for handling operations related to polylines.
/// </summary>
public static class PolyLineHelper
{
    #region Constants

    /// <summary>
    /// Layer name for POLYLINE2D and POLYLINE3D annotations.
    /// </summary>
    public const string PolyLineLayer = "Additional Poly Lines";

    /// <summary>
    /// Layer name for custom POLYLINE2D and POLYLINE3D annotations.
    /// </summary>
    public const string CustomLineLayer = "Custom Poly Lines";

    /// <summary>
    /// Layer name for Collision.
    /// </summary>
    public const string CollisionLayer = "Collision";

    /// <summary>
    /// Layer name for Clearance.
    /// </summary>
    public const string ClearanceLayer = "Clearance";

    /// <summary>
    /// Layer name for Preview.
    /// </summary>
    public const string PreviewLayer = "Preview";

    /// <summary>
    /// Layer name for Dimensioning.
    /// </summary>
    public const string DimensioningLayer = "Dimensioning";

    /// <summary>
    /// Layer name for Temp Point.
    /// </summary>
    public const string TempPoint = "TempPoint";

    /// <summary>
    /// Layer name for Automatic Horizontal Dimensioning.
    /// </summary>
    public const string AutomaticHorizontalDimensioningLayer = "AutomaticHorizontalDimensioning";

    /// <summary>
    /// Layer name for Automatic Vertical Dimensioning.
    /// </summary>
    public const string AutomaticVerticalDimensioningLayer = "AutomaticVerticalDimensioning";

    /// <summary>
    /// Layer name for Automatic Perpendicular Dimensioning.
    /// </summary>
    public const string AutomaticPerpendicularDimensioningLayer = "AutomaticPerpendicularDimensioning";

    /// <summary>
    /// Layer name for Automatic Nearest Point Dimensioning.
    /// </summary>
    public const string AutomaticNearestPointDimensioningLayer = "AutomaticNearestPointDimensioning";

    /// <summary>
    /// Layer name for Automatic Radial Dimensioning.
    /// </summary>
    public const string AutomaticRadialDimensioningLayer = "AutomaticRadialDimensioning";

    #endregion

    #region Public methods

    /// <summary>
    /// Returns null when fewer than two points are given. Otherwise the points are rotated in the
    /// given coordinate system first and scaled afterwards, and the record is returned without
    /// being stored.
    /// </summary>
    public static PolyLineAnnotation? CreatePolyLineAnnotation(
        long exportEntryID, List<Point2D>? dataPoints, OxyPlotCoordinateSystem coordinateSystem,
        double rotation, string layer, double scale)
    {
        if (dataPoints != null && dataPoints.Count < 2)
        {
            return null;
        }

        var rotatedDataPoints = DataManipulationHelper.RotateData(dataPoints, coordinateSystem, rotation);
        var scaledDataPoints = rotatedDataPoints;

        // scaling data points
        if (Math.Abs(scale - 1) > 1e-6)
        {
            // Scaling runs only when the factor differs from 1 by more than 1e-6, so a factor such
            // as 1.0000005 leaves the rotated points unchanged.
            scaledDataPoints = DataManipulationHelper.ScalePoints(rotatedDataPoints, scale);
        }

        // Every point gets Z = 0, and Z becomes the bulge below, so each stored vertex has bulge
        // 0.
        var vectorDataPoints = scaledDataPoints.Select(p => new Vector3D(p.X, p.Y, 0)).ToList();

        var polylineAnnotation = new PolyLineAnnotation
        {
            Layer = layer,
            ExportEntryID = exportEntryID,
            PolyLineAnnotationPointPoints = new List<PolyLineAnnotationPoint>()
        };

        foreach (var dataPoint in vectorDataPoints.Select(dataPoint => new PolyLineAnnotationPoint
                 {
                     Coordinate = new DBCoordinate2D(dataPoint.X, dataPoint.Y),
                     Bulge = dataPoint.Z
                 }))
        {
            polylineAnnotation.PolyLineAnnotationPointPoints.Add(dataPoint);
        }

        return polylineAnnotation;
    }

    /// <summary>
    /// Create collisions with a given clearance.
    /// </summary>
    /// <param name="exportEntryID">The entry id of the export.</param>
    /// <param name="rotation">The rotation of the original clearance.</param>
    /// <param name="scale">The scale of the clearance.</param>
    /// <returns>The polyline annotations with the collision layer which do intersect with the clearance polyline.</returns>
    public static PolyLineAnnotation[]? CreateCollision(long exportEntryID, double rotation, float scale)
    {
        // Only the first annotation on the clearance layer serves as the outline, and any further
        // clearance annotations of the export are ignored.
        var clearance = ScanOfficeDatabase
            .GetPolyLineAnnotations(exportEntryID)
            .FirstOrDefault(p => p.Layer.Equals(PolyLineHelper.ClearanceLayer));

        // With no clearance there is nothing to collide with, so the method returns null rather
        // than an empty array.
        if (clearance == null)
        {
            return null;
        }

        // Only lines on the additional polyline layer are checked. Lines on the custom or
        // collision layers are left out because their layer names differ.
        var polyLines = ScanOfficeDatabase
            .GetPolyLineAnnotations(exportEntryID)
            .Where(p => p.Layer.Equals(PolyLineHelper.PolyLineLayer))
            .ToArray();

        // This jagged array holds one vertex array per polyline, in the same order as polyLines.
        var polyLinesInPoint2D = new Point2D[polyLines.Length][];

        for (var i = 0; i < polyLines.Length; i++)
        {
            var polyLineAnnotationPoints = polyLines[i].PolyLineAnnotationPointPoints.ToArray();
            var dataPoints = new Point2D[polyLineAnnotationPoints.Length];

            for (var j = 0; j < polyLineAnnotationPoints.Length; j++)
            {
                dataPoints[j] = new Point2D(polyLineAnnotationPoints[j].Coordinate.X,
                    polyLineAnnotationPoints[j].Coordinate.Y);
            }

            polyLinesInPoint2D[i] = dataPoints;
        }

        var clearanceInPoint2D = new Point2D[clearance.PolyLineAnnotationPointPoints.Count];

        for (var i = 0; i < clearance.PolyLineAnnotationPointPoints.Count; i++)
        {
            var clearanceAnnotationPoint = clearance.PolyLineAnnotationPointPoints.ElementAt(i);
            clearanceInPoint2D[i] = new Point2D(clearanceAnnotationPoint.Coordinate.X,
                clearanceAnnotationPoint.Coordinate.Y);
        }

        // The result is a flat list in which each consecutive pair is the start and end of one
        // colliding stretch.
        var intersectionPoints = GetCollisionPoints(clearanceInPoint2D, polyLinesInPoint2D);
        var resultingPolyLines = new List<PolyLineAnnotation>();

        // The loop steps by two so that each pair becomes one two-point annotation in the HPGL
        // Y-up pen coordinate system, with the given rotation and scale.
        for (var i = 0; i < intersectionPoints.Count; i += 2)
        {
            var collisionPoints = new List<Point2D> { new Point2D(intersectionPoints[i].X, intersectionPoints[i].Y), new Point2D(intersectionPoints[i + 1].X, intersectionPoints[i + 1].Y) };
            // Exactly two points are passed, so the minimum-point check never returns null here.
            resultingPolyLines.Add(CreatePolyLineAnnotation(exportEntryID, collisionPoints, OxyPlotCoordinateSystem.PenCoordinatesHpglYUpSystem, rotation, PolyLineHelper.CollisionLayer, scale)!);
        }

        return resultingPolyLines.ToArray();
    }

    /// <summary>
    /// Calculates intersection points of polylines within a clearance.
    /// </summary>
    /// <param name="clearance">Array of <see cref="Point2D"/> representing the clearance polyline.</param>
    /// <param name="polyLines">Array of arrays containing <see cref="Point2D"/> representing polyline coordinates.</param>
    /// <returns>A list of points representing collision points between polylines and the clearance polyline.</returns>
    public static List<Point2D>? GetCollisionPoints(Point2D[] clearance, Point2D[][] polyLines)
    {
        var collisionPoints = new List<Point2D>();
        // The method returns null only for a null clearance. An empty polyline array gives an
        // empty list.
        if (clearance == null)
        {
            return null;
        }

        // The polygon is used only for the inside tests on segment endpoints. Crossings are
        // computed against the raw vertex array.
        var clearancePolygon = new Polygon2D(clearance);

        foreach (var polyLine in polyLines)
        {
            for (var i = 0; i < polyLine.Length - 1; i++)
            {
                var point1 = polyLine[i];
                var point2 = polyLine[i + 1];

                var isP1Inside = clearancePolygon.Contains(point1);
                var isP2Inside = clearancePolygon.Contains(point2);

                // For a segment (0,0)-(10,0) and a clearance square spanning X 2 to 8 across it,
                // both endpoints are outside and the crossings are (2,0) and (8,0). The pair
                // (2,0)-(8,0) is added.
                var intersectionPoints = GetIntersectionPoints(clearance, point1, point2);
                collisionPoints.AddRange(GetCollisionPoints(intersectionPoints, isP1Inside, isP2Inside, point1, point2));
            }
        }

        return collisionPoints;
    }

    #endregion
    #region Private Methods

    /// <summary>
    /// Collects every point where segment p1-p2 crosses a clearance edge and returns them ordered
    /// by distance from p1, so they follow the direction of travel. The state machine relies on
    /// this order to pair them.
    /// </summary>
    private static List<Point2D> GetIntersectionPoints(Point2D[] clearance, Point2D p1, Point2D p2)
    {
        var intersectionPoints = new List<Point2D>();

        // get intersection points between the poly-line segment and the clearance polyline
        for (var i = 0; i < clearance.Length - 1; i++)
        {
            var segmentPoint1 = clearance[i];
            var segmentPoint2 = clearance[i + 1];

            // Only consecutive vertices form edges, so the edge from the last vertex back to the
            // first is tested only when the outline repeats its first point at the end.
            if (LineSegment2D.DoLineSegmentsIntersect(p1, p2, segmentPoint1, segmentPoint2))
            {
                intersectionPoints.Add(Line2D.Intersect(p1, p2, segmentPoint1, segmentPoint2));
            }
        }

        // arrange intersection points that are closest to p1
        return intersectionPoints.OrderBy(point => point.Distance(p1)).ToList();
    }

    // state machine for finding the collision points
    private static List<Point2D> GetCollisionPoints(List<Point2D> intersectionPoints, bool isP1Inside,
        bool isP2Inside, Point2D p1, Point2D p2)
    {
        // Each case emits start/end pairs for the inside stretches. It treats the ordered
        // crossings as alternating between entering and leaving the outline.
        var collisionPoints = new List<Point2D>();

        // With both ends outside, crossings 0-1, 2-3 and so on bound the inside stretches.
        if (!isP1Inside && !isP2Inside)
        {
            for (var i = 0; i < intersectionPoints.Count; i += 2)
            {
                collisionPoints.Add(intersectionPoints[i]);
                collisionPoints.Add(intersectionPoints[i + 1]);
            }

            return collisionPoints;
        }

        // When only p2 is inside, the crossings pair up as before and the last crossing starts a
        // stretch that runs to p2. For p1 (0,0), p2 (5,0) and an entry at (2,0), this adds
        // (2,0)-(5,0).
        if (!isP1Inside)
        {
            for (var i = 0; i < intersectionPoints.Count - 1; i += 2)
            {
                collisionPoints.Add(intersectionPoints[i]);
                collisionPoints.Add(intersectionPoints[i + 1]);
            }

            collisionPoints.Add(intersectionPoints[^1]);
            collisionPoints.Add(p2);
        }

        // When only p1 is inside, the first stretch runs from p1 to the first crossing, and the
        // remaining crossings pair up from index 1. For p1 (5,0), p2 (10,0) and an exit at (8,0),
        // this adds (5,0)-(8,0).
        if (!isP2Inside)
        {
            collisionPoints.Add(p1);
            collisionPoints.Add(intersectionPoints[0]);

            for (var i = 1; i < intersectionPoints.Count; i += 2)
            {
                collisionPoints.Add(intersectionPoints[i]);
                collisionPoints.Add(intersectionPoints[i + 1]);
            }
        }

        // With both ends inside, the whole segment is kept as one pair and any crossings between
        // the ends are not used.
        if (isP1Inside & isP2Inside)
        {
            collisionPoints.Add(p1);
            collisionPoints.Add(p2);
        }

        return collisionPoints;
    }

    #endregion
}
