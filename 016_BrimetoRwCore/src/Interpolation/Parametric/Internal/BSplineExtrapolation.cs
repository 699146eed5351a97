/*
 * Continues a spline past its ends with a quadratic Bézier arc that turns into a straight line. A
 * helper builds three control points q0, q1, q2 and their parameters from the spline's end point
 * and tangent plus a neighbouring data point. The public method evaluates the arc between its
 * outer parameters and the line beyond them. ExtrapolateEnd extends after the last data point, and
 * ExtrapolateStart extends before the first.
 */
using System;
using System.Runtime.CompilerServices;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Interpolation.Parametric.Internal
{
  internal static class BSplineExtrapolation
  {
    /// <summary>
    /// A squared distance of 1/16 means a neighbour closer than 0.25 to the end point is replaced
    /// by the next data point, but only when there are at least three.
    /// </summary>
    private const double MinimumMirrorPointDistanceSquared = 1.0 / 16;

    internal static Point3D ExtrapolateEnd(BSpline spline, double t, out Vector3D tangent)
    {
      CreateQuadraticExtraEnd(spline, out double t0, out Point3D q0, out double t1, out Point3D q1, out double t2,
        out Point3D q2);
      if (t < t0) throw new ArgumentOutOfRangeException();
      if (t < t2)
      {
        // left segment
        var segmentT = (t - t0) / (t2 - t0);
        var point01 = Point3D.Lerp(q0, q1, segmentT);
        var point12 = Point3D.Lerp(q1, q2, segmentT);
        tangent = new Vector3D(point01, point12).Normalize();
        return Point3D.Lerp(point01, point12, segmentT);
      }

      // right segment
      var rightT = (t - t1) / (t2 - t1);
      tangent = new Vector3D(q1, q2).Normalize();
      return Point3D.Lerp(q1, q2, rightT);
    }

    internal static Point3D ExtrapolateStart(BSpline spline, double t, out Vector3D tangent)
    {
      CreateQuadraticExtraStart(spline, out var t0, out var q0, out var t1, out var q1, out var t2, out var q2);
      if (t > t2) throw new ArgumentOutOfRangeException();
      if (t > t0)
      {
        // left segment
        var segmentT = (t - t0) / (t2 - t0);
        var point01 = Point3D.Lerp(q0, q1, segmentT);
        var point12 = Point3D.Lerp(q1, q2, segmentT);
        tangent = new Vector3D(point01, point12).Normalize();
        return Point3D.Lerp(point01, point12, segmentT);
      }

      // right segment
      var rightT = (t - t0) / (t1 - t0);
      tangent = new Vector3D(q0, q1).Normalize();
      return Point3D.Lerp(q0, q1, rightT);
    }

    private static void CreateQuadraticExtraEnd(BSpline spline, out double t0, out Point3D q0, out double t1,
      out Point3D q1, out double t2, out Point3D q2)
    {
      t0 = spline.KnotValueForIndex(spline.NumDataPoints - 1);
      q0 = spline.EvaluateAtParametric(t0, out var tangent);
      var t = spline.KnotValueForIndex(spline.NumDataPoints - 2);
      var point2 = spline.EvaluateAtParametric(t);
      if (Point3D.SquaredDistance(q0, point2) < MinimumMirrorPointDistanceSquared && spline.NumDataPoints >= 3)
      {
        // distance too low, choose a different point
        t = spline.KnotValueForIndex(spline.NumDataPoints - 3);
        point2 = spline.EvaluateAtParametric(t);
      }

      var deltaT = t0 - t;
      t2 = t0 + deltaT;
      var vector = new Vector3D(point2, q0);
      var dotProduct = Vector3D.DotProduct(vector, tangent);
      // Mirrors the neighbour across the plane through q0 normal to the unit tangent, so q2 lies
      // as far from q0 as the neighbour does.
      q2 = point2 + 2 * dotProduct * tangent;
      t1 = t0 + deltaT / 2.0;
      var bisectorAngle = Math.PI - 2 * Vector3D.Angle(vector, tangent);
      // Puts q1 on the tangent line at equal distance from q0 and q2. For a straight end with the
      // neighbour 10 behind, the angle is 0 and the divisor is 2, so q1 lies 5 ahead, midway to q2
      // at 10.
      var lengthDeltaQ = vector.Length() / (2 * Math.Sin(bisectorAngle / 2));
      q1 = q0 + lengthDeltaQ * tangent;
    }

    private static void CreateQuadraticExtraStart(BSpline spline, out double t0, out Point3D q0, out double t1,
      out Point3D q1, out double t2, out Point3D q2)
    {
      t2 = spline.KnotValueForIndex(0);
      q2 = spline.EvaluateAtParametric(t2, out var tangent);
      var t = spline.KnotValueForIndex(1);
      var point0 = spline.EvaluateAtParametric(t);
      if (Point3D.SquaredDistance(q2, point0) < MinimumMirrorPointDistanceSquared && spline.NumDataPoints >= 3)
      {
        // distance too low, choose a different point
        t = spline.KnotValueForIndex(2);
        point0 = spline.EvaluateAtParametric(t);
      }

      var deltaT = t - t2;
      t0 = t2 - deltaT;
      var vector = new Vector3D(q2, point0);
      var dotProduct = Vector3D.DotProduct(vector, tangent);
      // Same mirroring as at the end, but the reflected neighbour becomes q0, ahead of the start
      // point q2.
      q0 = point0 - 2 * dotProduct * tangent;
      t1 = t2 - deltaT / 2.0;
      var bisectorAngle = Math.PI - 2 * Vector3D.Angle(vector, tangent);
      var lengthDeltaQ = vector.Length() / (2 * Math.Sin(bisectorAngle / 2));
      q1 = q2 - lengthDeltaQ * tangent;
    }
  }
}
