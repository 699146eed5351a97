/*
 * Generates dimensioning sample points on a closed clearance outline and finds the closest pairs
 * between that outline and other polylines. GetDimensioningPoints closes the outline by repeating
 * its first distinct vertex, then lets DimensioningDirection pick one of four samplers: horizontal
 * or vertical scan lines at a fixed spacing, equal steps along the outline, or lines swung about a
 * pivot on the y axis. The nearest-point methods combine perpendicular feet inside segments with
 * plain vertex distances and keep the strictly smallest. Every method reads the shared _clearance
 * outline and the public spacing properties, so these must be set before calling.
 */
using OxyPlot;
using OxyPlot.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.OxyPlotExtensions.Annotations;
using DimensioningDirection = Brimeto.Rw.OxyPlotExtensions.DimensioningDirection;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Helper;

/// <summary>
/// Helps to calculate the points for acting with new point from whitemode
/// </summary>
public class DimensioningHelper
{
    #region Private Fields

    /// <summary>
    /// Outline every method works on; its Points are de-duplicated and closed again on each call,
    /// and only GetNearestDimensioningPointFromPoint checks it for null.
    /// </summary>
    private readonly GedoScanOfficePolyLineAnnotation _clearance;

    #endregion Private Fields

    #region Public Constructors

    public DimensioningHelper(GedoScanOfficePolyLineAnnotation clearance)
    {
        _clearance = clearance;
    }

    #endregion Public Constructors

    #region Public Properties

    /// <summary>
    /// Step in Y between horizontal scan lines; it must be positive, because the scan stops only
    /// once Y reaches the outline's highest value.
    /// </summary>
    public double OffsetHorizontalDimensioning { get; set; }

    /// <summary>
    /// Step in X between vertical scan lines; like the horizontal step, it must be positive.
    /// </summary>
    public double OffsetVerticalDimensioning { get; set; }

    /// <summary>
    /// Spacing measured along the outline between consecutive points in perpendicular mode; it
    /// carries over across vertices.
    /// </summary>
    public double OffsetPerpendicularDimensioning { get; set; }

    /// <summary>
    /// Angle between successive radial lines; it also sets how many rotation steps are tried.
    /// </summary>
    public Angle AngularDistance { get; set; }

    /// <summary>
    /// Y coordinate of the radial pivot (0, ReferenceLevel), which is also one end of the vertical
    /// line used to find the radial start point.
    /// </summary>
    public double ReferenceLevel { get; set; }

    /// <summary>
    /// Selects the sampler in GetDimensioningPoints; any other value yields an empty list.
    /// </summary>
    public DimensioningDirection DimensioningDirection { get; set; }

    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// Returns the points for acting with new point from whitemode
    /// </summary>
    public List<DataPoint> GetDimensioningPoints()
    {
        List<DataPoint> allDataPoints = new();
        // Distinct drops repeated vertices, which would otherwise form zero-length segments; First
        // then throws if the outline has no points.
        DataPoint[] clearancePoints = _clearance.Points.Distinct().ToArray();
        // Add first point to close the line
        DataPoint first = clearancePoints.First();
        clearancePoints = clearancePoints.Append(first).ToArray();
        switch (DimensioningDirection)
        {
            case DimensioningDirection.Horizontal: //horizontal
                allDataPoints.AddRange(GetDataPointsFromLineHorizontal(clearancePoints));
                break;

            case DimensioningDirection.Vertical: //vertical
                allDataPoints.AddRange(GetDataPointsFromLineVertical(clearancePoints));
                break;

            case DimensioningDirection.Perpendicular: //perpendicular
                allDataPoints.AddRange(GetDataPointsFromLinePerpendicular(clearancePoints));
                break;

            case DimensioningDirection.Radial: //radial
                allDataPoints.AddRange(GetDataPointsFromLineRadial(clearancePoints));
                break;

            default:
                break;
        }

        // Distinct removes samples that land exactly on a vertex and are therefore found on both
        // segments sharing it.
        return allDataPoints.Distinct().ToList();
    }

    /// <summary>
    /// Finds the closest pair between the closed clearance outline and an open polyline.
    /// minDistance is both input and output: only pairs strictly closer than the incoming value
    /// count, so pass double.MaxValue for an unrestricted search. If nothing beats it, both entries
    /// keep their default value. Entry 0 is a vertex of whichever line won, and entry 1 is the
    /// matching point on the other line.
    /// </summary>
    public DataPoint[] GetAbsoluteNearestDimensioningPoints(DataPoint[] polyLinePoints, ref double minDistance)
    {
        // nearest clearance profile point with polyline points
        DataPoint[] outPoints = new DataPoint[2];
        // Check distances
        DataPoint[] clearancePoints = _clearance.Points.Distinct().ToArray();
        DataPoint first = clearancePoints.First();
        clearancePoints = clearancePoints.Append(first).ToArray();
        foreach (DataPoint clearancePoint in clearancePoints)
        {
            // Projects each clearance vertex onto every polyline segment and skips feet that fall
            // outside the segment.
            for (int i = 0; i < polyLinePoints.Length - 1; i++)
            {
                DataPoint p1 = polyLinePoints[i];
                DataPoint p2 = polyLinePoints[i + 1];
                Point2D onPerpendicularPoint = Line2D.GetPerpendicularIntersectionPoint(new Point2D(p1.X, p1.Y), new Point2D(p2.X, p2.Y), new(clearancePoint.X, clearancePoint.Y));

                if (LineSegment2D.IsPointOnLineSegment(new(p1.X, p1.Y), onPerpendicularPoint, new(p2.X, p2.Y)))
                {
                    double currentDistance = Point2D.Distance(onPerpendicularPoint, new Point2D(clearancePoint.X, clearancePoint.Y));
                    if (currentDistance < minDistance)
                    {
                        minDistance = currentDistance;
                        outPoints[0] = clearancePoint;
                        outPoints[1] = new DataPoint(onPerpendicularPoint.X, onPerpendicularPoint.Y);
                    }
                }
            }
        }

        // later the same the other way around
        foreach (DataPoint polyLinePoint in polyLinePoints)
        {
            // Here the clearance counts as closed, so its segment back to the start is checked
            // too, while the polyline stays open.
            for (int i = 0; i < clearancePoints.Length - 1; i++)
            {
                DataPoint p1 = clearancePoints[i];
                DataPoint p2 = clearancePoints[i + 1];
                Point2D onPerpendicularPoint = Line2D.GetPerpendicularIntersectionPoint(new Point2D(p1.X, p1.Y), new Point2D(p2.X, p2.Y), new(polyLinePoint.X, polyLinePoint.Y));

                if (LineSegment2D.IsPointOnLineSegment(new(p1.X, p1.Y), onPerpendicularPoint, new(p2.X, p2.Y)))
                {
                    double currentDistance = Point2D.Distance(onPerpendicularPoint, new Point2D(polyLinePoint.X, polyLinePoint.Y));
                    if (currentDistance < minDistance)
                    {
                        minDistance = currentDistance;
                        outPoints[0] = polyLinePoint;
                        outPoints[1] = new DataPoint(onPerpendicularPoint.X, onPerpendicularPoint.Y);
                    }
                }
            }
        }

        // finally point to point
        foreach (DataPoint clearancePoint in clearancePoints)
        {
            // Vertex pairs cover corners where no perpendicular foot falls inside a segment, for
            // example two outlines that come closest at convex corners.
            foreach (DataPoint polyLinePoint in polyLinePoints)
            {
                double currentDistance = Point2D.Distance(new(clearancePoint.X, clearancePoint.Y), new(polyLinePoint.X, polyLinePoint.Y));
                if (currentDistance < minDistance)
                {
                    minDistance = currentDistance;
                    outPoints[0] = clearancePoint;
                    outPoints[1] = polyLinePoint;
                }
            }
        }

        return outPoints;
    }

    /// <summary>
    /// Returns a pair anchored at the foot of a perpendicular from dataPoint: entry 0 is that foot
    /// and entry 1 is the closest point to it on the other side. With searchNearClearanceProfile
    /// the foot lies on the clearance and the partner is searched in the dictionary's polylines;
    /// otherwise the roles swap. Returns null without a clearance, and two default entries when no
    /// foot lies inside any segment.
    /// </summary>
    public DataPoint[] GetNearestDimensioningPointFromPoint(DataPoint dataPoint, Dictionary<int, DataPoint[]> dictionary, bool searchNearClearanceProfile)
    {
        DataPoint[] outPoints = new DataPoint[2];
        // _clearance PolyLine points start to search for nearest dimensioning point
        if (_clearance == null)
        {
            return null;
        }

        var clearancePoints = _clearance.Points.Distinct().ToArray();
        DataPoint first = clearancePoints.First();
        clearancePoints = clearancePoints.Append(first).ToArray();

        Point2D pointOnLine = GetPointOnLine(dataPoint, dictionary, searchNearClearanceProfile);
        if (pointOnLine != Point2D.Undefined)
        {
            outPoints[0] = new DataPoint(pointOnLine.X, pointOnLine.Y);
            // look for nearest point
            if (searchNearClearanceProfile)
            {
                outPoints[1] = GetNearestDataPoint(new DataPoint(pointOnLine.X, pointOnLine.Y), dictionary);
            }
            else
            {
                // Wraps the closed clearance in a one-entry dictionary so GetNearestDataPoint can
                // search it like the other profiles.
                outPoints[1] = GetNearestDataPoint(new DataPoint(pointOnLine.X, pointOnLine.Y), new() { { 0, clearancePoints.ToArray() } });
            }
        }

        return outPoints;
    }

    /// <summary>
    /// Returns the nearest perpendicular foot from dataPoint that lies inside a segment, either on
    /// the closed clearance or on the open polylines in the dictionary. Returns Point2D.Undefined
    /// when none qualifies, for example when the point lies beyond both ends of a single segment.
    /// </summary>
    public Point2D GetPointOnLine(DataPoint dataPoint, Dictionary<int, DataPoint[]> dictionary, bool searchNearClearanceProfile)
    {
        double minDistance = double.MaxValue;
        DataPoint[] pointSFurPerpendicular = _clearance.Points.Distinct().ToArray();
        DataPoint first = pointSFurPerpendicular.First();
        pointSFurPerpendicular = pointSFurPerpendicular.Append(first).ToArray();
        Point2D intersectPoint = Point2D.Undefined;
        // look for point on clearance
        if (searchNearClearanceProfile)
        {
            for (int i = 0; i < pointSFurPerpendicular.Length - 1; i++)
            {
                DataPoint p1 = pointSFurPerpendicular[i];
                DataPoint p2 = pointSFurPerpendicular[i + 1];
                Point2D perpendicularPoint = Line2D.GetPerpendicularIntersectionPoint(new Point2D(p1.X, p1.Y), new Point2D(p2.X, p2.Y), new(dataPoint.X, dataPoint.Y));
                if (LineSegment2D.IsPointOnLineSegment(new(p1.X, p1.Y), perpendicularPoint, new(p2.X, p2.Y)))
                {
                    var distance = perpendicularPoint.Distance(new(dataPoint.X, dataPoint.Y));
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        intersectPoint = perpendicularPoint;
                    }
                }
            }
        }
        // look in all other profiles
        else
        {

            // Each array counts as an open polyline; no segment joins its last point back to its
            // first.
            foreach(var points in dictionary.Values)
            {
                for (int i = 0; i < points.Length - 1; i++)
                {
                    DataPoint p1 = points[i];
                    DataPoint p2 = points[i + 1];
                    Point2D perpendicularPoint = Line2D.GetPerpendicularIntersectionPoint(new Point2D(p1.X, p1.Y), new Point2D(p2.X, p2.Y), new(dataPoint.X, dataPoint.Y));
                    if (LineSegment2D.IsPointOnLineSegment(new(p1.X, p1.Y), perpendicularPoint, new(p2.X, p2.Y)))
                    {
                        var distance = perpendicularPoint.Distance(new(dataPoint.X, dataPoint.Y));
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            intersectPoint = perpendicularPoint;
                        }
                    }
                }
            }

        }

        return intersectPoint;
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Intersects the lines y = min, min + offset, and so on (stopping below the maximum) with each
    /// segment by solving y = m·x + b for x. Example: segment (0,0)-(2,4) gives m = 2 and b = 0, so
    /// the line y = 2 yields (1, 2). Vertical segments take their X directly. Horizontal segments
    /// give an infinite or NaN x that fails the bounds check, so they add no points.
    /// </summary>
    private List<DataPoint> GetDataPointsFromLineHorizontal(DataPoint[] clearancePoints)
    {
        List<DataPoint> outList = new();
        double minYValue = clearancePoints.Min(p => p.Y);
        double maxYValue = clearancePoints.Max(p => p.Y);
        for (double y = minYValue; y < maxYValue; y += OffsetHorizontalDimensioning)
        {
            for (int i = 0; i < clearancePoints.Length - 1; i++)
            {
                DataPoint p1 = clearancePoints[i];
                DataPoint p2 = clearancePoints[i + 1];
                double m = (p2.Y - p1.Y) / (p2.X - p1.X);
                double b = p1.Y - m * p1.X;
                double x = p1.X == p2.X ? p1.X : (y - b) / m;
                double minX = Math.Min(p1.X, p2.X);
                double maxX = Math.Max(p1.X, p2.X);
                double minY = Math.Min(p1.Y, p2.Y);
                double maxY = Math.Max(p1.Y, p2.Y);

                // The box check keeps only hits that lie within the segment's extent, which for a
                // straight segment means on the segment itself.
                if ((x >= minX) && (x <= maxX) && (y >= minY) && (y <= maxY))
                {
                    outList.Add(new DataPoint(x, y));
                }
            }
        }

        return outList;
    }

    /// <summary>
    /// Mirrors the horizontal scan: the lines x = min, min + offset, and so on evaluate y = m·x + b
    /// on each segment, so segment (0,0)-(2,4) at x = 1 gives y = 2. A vertical segment has an
    /// infinite slope, which yields a NaN y that fails the bounds check, so it adds no points.
    /// </summary>
    private List<DataPoint> GetDataPointsFromLineVertical(DataPoint[] clearancePoints)
    {
        List<DataPoint> outList = new();
        double minXValue = clearancePoints.Min(p => p.X);
        double maxXValue = clearancePoints.Max(p => p.X);
        for (double x = minXValue; x < maxXValue; x += OffsetVerticalDimensioning)
        {
            for (int i = 0; i < clearancePoints.Length - 1; i++)
            {
                DataPoint p1 = clearancePoints[i];
                DataPoint p2 = clearancePoints[i + 1];
                double m = (p2.Y - p1.Y) / (p2.X - p1.X);
                double b = p1.Y - m * p1.X;
                double y = x * m + b;
                double minX = Math.Min(p1.X, p2.X);
                double maxX = Math.Max(p1.X, p2.X);
                double minY = Math.Min(p1.Y, p2.Y);
                double maxY = Math.Max(p1.Y, p2.Y);

                if ((x >= minX) && (x <= maxX) && (y >= minY) && (y <= maxY))
                {
                    outList.Add(new DataPoint(x, y));
                }
            }
        }

        return outList;
    }

    /// <summary>
    /// Walks the outline segment by segment with one offset passed by reference, so the spacing
    /// continues across vertices instead of restarting at each one; the first point lies one offset
    /// past the first vertex.
    /// </summary>
    private List<DataPoint> GetDataPointsFromLinePerpendicular(DataPoint[] clearancePoints)
    {
        List<DataPoint> outList = new();
        double perpendicularOffset = OffsetPerpendicularDimensioning;
        for (int i = 0; i < clearancePoints.Length - 1; i++)
        {
            DataPoint p1 = clearancePoints[i];
            DataPoint p2 = clearancePoints[i + 1];
            outList.AddRange(GetDataPointsPerpendicular(p1, p2, ref perpendicularOffset));
        }

        return outList;
    }

    /// <summary>
    /// Finds where the closed outline meets x = 0, tested against the line through (0,
    /// ReferenceLevel) and (0, -1000), and uses that crossing as the start of the radial sweep. It
    /// then collects where each segment meets lines through the pivot turned in AngularDistance
    /// steps. Returns nothing if no segment meets that line.
    /// </summary>
    private List<DataPoint> GetDataPointsFromLineRadial(DataPoint[] clearancePoints)
    {
        List<DataPoint> outList = new();
        // detect first point
        List<Point2D> nearestPoints = new();
        for (int i = 0; i < clearancePoints.Length - 1; i++)
        {
            DataPoint p1 = clearancePoints[i];
            DataPoint p2 = clearancePoints[i + 1];
            Point2D p = Line2D.Intersect(new Point2D(p1.X, p1.Y), new Point2D(p2.X, p2.Y), new(0, ReferenceLevel), new(0, -1000));
            if (LineSegment2D.IsPointOnLineSegment(new(p1.X, p1.Y), p, new(p2.X, p2.Y)))
            {
                nearestPoints.Add(p);
            }
        }

        if (nearestPoints.Count > 0)
        {
            // MinBy picks the crossing nearest the origin when the closed outline meets x = 0 more
            // than once.
            Point2D zeroPoint = nearestPoints.MinBy(p => p.Distance(new(0, 0)));
            for (int i = 0; i < clearancePoints.Length - 1; i++)
            {
                DataPoint p1 = clearancePoints[i];
                DataPoint p2 = clearancePoints[i + 1];
                outList.AddRange(GetDataPointsRadial(new(zeroPoint.X, zeroPoint.Y), p1, p2));
            }
        }

        return outList;
    }

    /// <summary>
    /// Returns the point closest to dataPoint across all arrays, each treated as an open polyline.
    /// It checks perpendicular feet inside segments first and then plain vertices; a vertex
    /// replaces a foot only when strictly closer. Returns DataPoint.Undefined if the dictionary
    /// holds no points.
    /// </summary>
    private DataPoint GetNearestDataPoint(DataPoint dataPoint, Dictionary<int, DataPoint[]> dictionary)
    {
        DataPoint nearestDataPoint = DataPoint.Undefined;
        double minDistance = double.MaxValue;

        foreach (var points in dictionary.Values)
        {
            for (int i = 0; i < points.Length - 1; i++)
            {
                DataPoint p1 = points[i];
                DataPoint p2 = points[i + 1];
                Point2D perpendicularPoint = Line2D.GetPerpendicularIntersectionPoint(new Point2D(p1.X, p1.Y), new Point2D(p2.X, p2.Y), new(dataPoint.X, dataPoint.Y));
                if (LineSegment2D.IsPointOnLineSegment(new(p1.X, p1.Y), perpendicularPoint, new(p2.X, p2.Y)))
                {
                    var distance = Point2D.Distance(perpendicularPoint, new(dataPoint.X, dataPoint.Y));
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        nearestDataPoint = new(perpendicularPoint.X, perpendicularPoint.Y);
                    }
                }
            }
        }

        foreach (var points in dictionary.Values)
        {
            foreach (var point in points)
            {
                var distance = Point2D.Distance(new(point.X, point.Y), new(dataPoint.X, dataPoint.Y));
                if (distance < minDistance)
                {
                    minDistance = distance;
                    nearestDataPoint = point;
                }
            }
        }

        return nearestDataPoint;
    }

    /// <summary>
    /// Places points from p1 towards p2 at distances perpendicularOffset, perpendicularOffset +
    /// offset, and so on while they stay within the segment's box, then writes back how far past p2
    /// the next point would fall. Example: with offset 1, a carried-in value of 1 and a segment of
    /// length 2.5, points go at 1 and 2 and tempDistance ends at 3. That passes 0.5 on, so the next
    /// segment's first point sits 0.5 past its start and the spacing along the outline stays 1. A
    /// zero-length segment gives NaN, adds nothing and passes the value on unchanged.
    /// </summary>
    private List<DataPoint> GetDataPointsPerpendicular(DataPoint p1, DataPoint p2, ref double perpendicularOffset)
    {
        var tempDistance = perpendicularOffset;

        List<DataPoint> outPoints = new();
        double dx, dy, d;
        while (true)
        {
            // Calculate direction vector
            dx = p2.X - p1.X;
            dy = p2.Y - p1.Y;

            // Calculate the length of the vector
            d = Math.Sqrt(dx * dx + dy * dy);

            // Calculate the scaling factor
            double t = tempDistance / d;

            // Calculate the coordinates of the new point
            double xNewPoint = p1.X + dx * t;
            double yNewPoint = p1.Y + dy * t;

            // find y max and y min

            double minX = Math.Min(p1.X, p2.X);
            double maxX = Math.Max(p1.X, p2.X);
            double minY = Math.Min(p1.Y, p2.Y);
            double maxY = Math.Max(p1.Y, p2.Y);

            if ((xNewPoint >= minX) &&
                (xNewPoint <= maxX) &&
                (yNewPoint >= minY) &&
                (yNewPoint <= maxY))
            {
                tempDistance += OffsetPerpendicularDimensioning;
                outPoints.Add(new DataPoint(xNewPoint, yNewPoint));
            }
            else
            {
                break;
            }
        }

        // d holds the full segment length here, because the loop always computes it before it can
        // break.
        perpendicularOffset = (tempDistance - d);

        return outPoints;
    }

    /// <summary>
    /// Intersects segment p1-p2 with lines through the pivot (0, ReferenceLevel), starting with the
    /// line through zeroPoint and turning it by AngularDistance on each step. Only hits inside the
    /// segment are kept.
    /// </summary>
    private List<DataPoint> GetDataPointsRadial(DataPoint zeroPoint, DataPoint p1, DataPoint p2)
    {
        List<DataPoint> outPoints = new();
        // find intersections points along from 0 to 180 degrees
        int steps = (int)(2 * Math.PI / AngularDistance.Rad);
        double rotating = 0;
        DataPoint upperBoundLinePoint = new(0, ReferenceLevel);
        DataPoint rotatedPoint = zeroPoint;
        for (int i = 0; i < steps; i++)
        {
            if (Angle.FromRad(rotating).Deg > 180)
            {
                break;
            }

            // Check if current line segment is intersected by the radial line
            Point2D intersectPoint = Line2D.Intersect(new(p1.X, p1.Y), new(p2.X, p2.Y), new(upperBoundLinePoint.X, upperBoundLinePoint.Y), new(rotatedPoint.X, rotatedPoint.Y));
            if (LineSegment2D.IsPointOnLineSegment(new Point2D(p1.X, p1.Y), intersectPoint, new(p2.X, p2.Y)))
            {
                outPoints.Add(new(intersectPoint.X, intersectPoint.Y));
            }

            // The pivot stays fixed while the rotated point advances, so each line is the previous
            // one turned by AngularDistance.
            rotatedPoint = RotatePoint(upperBoundLinePoint, rotatedPoint);

            rotating += AngularDistance.Rad;
        }

        return outPoints;
    }

    /// <summary>
    /// Turns oldRotatedPoint about rotationPoint by AngularDistance: it shifts so the pivot is the
    /// origin, applies Matrix2D.Rotate, then shifts back. Example: with a 90 degree step, a point
    /// 10 below the pivot ends 10 to one side of it, level with the pivot.
    /// </summary>
    private DataPoint RotatePoint(DataPoint rotationPoint, DataPoint oldRotatedPoint)
    {
        DataPoint relToOrg = new(oldRotatedPoint.X - rotationPoint.X, oldRotatedPoint.Y - rotationPoint.Y);

        Point2D rotated = Matrix2D.Rotate(AngularDistance.Rad) * new Point2D(relToOrg.X, relToOrg.Y);

        return new DataPoint(rotated.X + rotationPoint.X, rotated.Y + rotationPoint.Y);
    }

    #endregion Private Methods
}
