/*
 * Extends a point series by one point before its start, after its end, or both. The series is
 * copied once. For each end, the points are passed through FilterMinDistance with a spacing
 * derived from the requested distance, and the first three it yields are used to fit a circle. The
 * end point is then rotated along that circle by the arc length distance. With only two usable
 * points, or three on a straight line, it steps straight along the line through them instead.
 * GetExtendedPointSeries yields the extrapolated ends around the unchanged original points.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.Extrapolation
{
  /// <summary>
  /// Provides extrapolation of point data using circular fitting.
  /// </summary>
  public class CircularExtrapolation
  {
    private readonly Point3D[] _points;

    /// <summary>
    /// Initializes a new instance of the <see cref="CircularExtrapolation"/> class.
    /// </summary>
    /// <param name="points">The existing points of the point series.</param>
    /// <param name="circleFittingMinDistance">The minimum point distance for circle fitting.</param>
    public CircularExtrapolation(IEnumerable<Point3D> points, double circleFittingMinDistance)
    {
      // This value is the lower bound returned by GetMinPointDistance, so it must be positive.
      if (circleFittingMinDistance <= 0)
      {
        throw new ArgumentOutOfRangeException(nameof(circleFittingMinDistance), "circleFittingMinDistance <= 0");
      }

      CircleFittingMinDistance = circleFittingMinDistance;

      // ToArray takes a copy, so later changes to the source sequence do not reach the
      // extrapolation, and a null sequence throws here.
      _points = points.ToArray();
    }

    /// <summary>
    /// Gets the circle fitting minimum point distance.
    /// </summary>
    /// <value>
    /// The circle fitting minimum point distance.
    /// </value>
    public double CircleFittingMinDistance { get; private set; }

    /// <summary>
    /// Extrapolates the first point of the series that is in front of given point (circle extrapolation).
    /// </summary>
    /// <param name="distance">The distance to extrapolate.</param>
    /// <returns> extrapolated point</returns>
    public Point3D ExtrapolateStartPoint(double distance)
    {
      double pointDistance = GetMinPointDistance(distance);

      // Get the first 3 points that are pairwise distinct
      var points = _points.FilterMinDistance(pointDistance).Take(3).ToArray();

      // Fewer than two points give no direction at all, and exactly two allow only a straight-line
      // step.
      var numPoints = points.Length;

      if (numPoints < 2)
      {
        throw new ArgumentException("Not enough points with sufficient distance found.");
      }

      if (numPoints == 2)
      {
        // Steps beyond points[0] in the direction from points[1] to points[0].
        return ExtrapolateLinear(points[1], points[0], distance);
      }

      // The points are passed in reverse so that p3 is points[0], the point the rotation starts
      // from.
      return Extrapolate(points[2], points[1], points[0], distance);
    }

    /// <summary>
    /// Extrapolates the first point of the series that is after given point (circle extrapolation).
    /// </summary>
    /// <param name="distance">The distance to extrapolate.</param>
    /// <returns> extrapolated point</returns>
    public Point3D ExtrapolateEndPoint(double distance)
    {
      // Mirrors ExtrapolateStartPoint on the reversed series, so the search begins at the last
      // point of the series.
      double pointDistance = GetMinPointDistance(distance);

      // Get the first 3 points that are pairwise distinct.
      var points = _points.Reverse().FilterMinDistance(pointDistance).Take(3).ToArray();

      int numPoints = points.Length;

      if (numPoints < 2)
      {
        throw new ArgumentException("Not enough points with sufficient distance found.");
      }

      if (numPoints == 2)
      {
        return ExtrapolateLinear(points[1], points[0], distance);
      }

      return Extrapolate(points[2], points[1], points[0], distance);
    }

    /// <summary>
    /// Returns the larger of CircleFittingMinDistance and three quarters of distance. With a
    /// minimum of 1 and distance 4 that is 3; with distance 1 it stays 1.
    /// </summary>
    private double GetMinPointDistance(double distance)
    {
      // the point distance must (at least) be CirleFittingMinDistance
      return Math.Max(CircleFittingMinDistance, distance*0.75);
    }

    /// <summary>
    /// Gets the extended point series doing extrapolation at the start and the end of the series (circle extrapolation).
    /// </summary>
    /// <param name="distance">
    /// The distance (at start and end) to extrapolate.
    /// </param>
    /// <param name="extendFront">if set to <c>true</c> a point is added in front of the series.</param>
    /// <param name="extendEnd">if set to <c>true</c> a point is appended at the end of the series.</param>
    /// <returns>
    /// The extended series.
    /// </returns>
    public IEnumerable<Point3D> GetExtendedPointSeries(double distance, bool extendFront, bool extendEnd)
    {
      // The body runs lazily. Extrapolation, and any exception it throws, happens only when
      // enumeration reaches the first or last element, and it runs again on every new enumeration.
      if (extendFront)
      {
        Point3D startPoint = ExtrapolateStartPoint(distance);
        yield return startPoint;
      }

      foreach (Point3D point in _points)
      {
        yield return point;
      }

      if (extendEnd)
      {
        Point3D endPoint = ExtrapolateEndPoint(distance);
        yield return endPoint;
      }
    }

    /// <summary>
    ///   Extrapolates a point from to given point series.
    /// </summary>
    /// <param name="p1">
    ///   The first point of the series.
    /// </param>
    /// <param name="p2">
    ///   The second point of the series.
    /// </param>
    /// <param name="p3">
    ///   The third point of the series.
    /// </param>
    /// <param name="distance">
    ///   The distance to extrapolate.
    /// </param>
    /// <returns>
    ///   The extrapolated point.
    /// </returns>
    private static Point3D Extrapolate(Point3D p1, Point3D p2, Point3D p3, double distance)
    {
      // The extrapolated distance may not be negative or exceed the horizontal distance between
      // the two outer fitted points.
      if ((distance < 0) || (distance > Point3D.Distance2D(p1, p3)))
      {
        string message = string.Format(CultureInfo.InvariantCulture, "0 <= distance={0} <= |p1-p3|={1}", distance, Point3D.Distance2D(p1, p3));
        throw new ArgumentOutOfRangeException(nameof(distance), message);
      }

      // Fit a circle though the 3 points.
      var circle = new Circle3D(p1, p2, p3);

      if (circle.IsUndefined)
      {
        // This is the case if the 3 points are on a line.
        return ExtrapolateLinear(p1, p3, distance);
      }

      // rotate to extrapolated point
      var angle = distance / circle.Radius;
      // The angle is arc length over radius, so the new point lies distance along the circle from
      // p3. With a radius of 500 and distance 5, the rotation is 0.01 radian about the circle
      // centre and normal.
      return p3.RotateAboutPoint(circle.Center, circle.NormalVector, angle);
    }

    /// <summary>
    ///   Extrapolates a point from to given points.
    /// </summary>
    /// <param name="p1">
    ///   The first point.
    /// </param>
    /// <param name="p2">
    ///   The second point. The extrapolated point lies in the direction from the first to this point.
    /// </param>
    /// <param name="distance">
    ///   The distance to extrapolate.
    /// </param>
    /// <returns>
    ///   The extrapolated point.
    /// </returns>
    private static Point3D ExtrapolateLinear(Point3D p1, Point3D p2, double distance)
    {
      // Scales the direction p1→p2 to the requested length and adds it to p2, so the result lies
      // beyond p2. With p1 (0,0,0), p2 (1,0,0) and distance 2, it is (3,0,0).
      var vector = new Vector3D(p1, p2).ScaleToLength(distance);

      return p2 + vector;
    }
  }
}
