/*
 * Estimates one odometer scale factor from pairs of neighbouring points on the same track side and
 * applies it to local coordinates. For each pair far enough apart, CalculateOdometerScale finds
 * how much the track segment must stretch so that the local distance matches the reference
 * distance. The median over all pairs is accepted only if it lies within 0.5 to 1.5. The scale is
 * applied by moving each local point by the difference between its scaled and unscaled track
 * centre.
 */
using System.Globalization;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.Helmert;

public class OdometerScaleTransform
{
   private const double MinimumTrackDistance = 10;

   /// <summary>
   /// A geometric failure in CalculateOdometerScale throws out of this method instead of returning
   /// false.
   /// </summary>
   public static bool TryGetMedianScaleTransform(IList<PointStatistics> points, out OdometerScaleTransform transform)
   {
      var scaleFactors = GetScaleFactors(points, Side.Left)
         .Concat(GetScaleFactors(points, Side.Right))
         .OrderBy(o => o)
         .ToArray();
      if (scaleFactors.Length < 1)
      {
         transform = null;
         return false;
      }

      // get median scale factor
      var quartiles = new Quartiles(scaleFactors);
      var median    = quartiles.Median;
      if (median is < 0.5 or > 1.5)
      {
         transform = null;
         return false;
      }

      // calculate optimal scale transform
      transform = new OdometerScaleTransform(median);
      return true;
   }

   /// <summary>
   /// Pairs closer than MinimumTrackDistance are skipped, but q still advances, so the next pair is
   /// measured from the skipped point rather than from the earlier one.
   /// </summary>
   private static IEnumerable<double> GetScaleFactors(IEnumerable<PointStatistics> points, Side trackSide)
   {
      PointStatistics q = null;
      foreach (var r in points.Where(w => w.TrackSide == trackSide).OrderBy(o => o.TrackInternalStation))
      {
         if (q != null)
         {
            var p1 = GetTrackPoint(q);
            var p2 = GetTrackPoint(r);
            if (Point3D.Distance(p1, p2) >= MinimumTrackDistance)
               yield return CalculateOdometerScale(q, r);
         }

         q = r;
      }
   }

   private static Point3D GetTrackPoint(PointStatistics point)
   {
      ArgumentNullException.ThrowIfNull(point, nameof(point));
      return point.ScanProjection.TrackCenter;
   }

   /// <summary>
   /// A sphere around the first local point, with the reference distance as its radius, is cut by a
   /// line through the second local point along the track direction. The nearer cut is the smallest
   /// along-track shift that makes the two distances agree. Example: local points 100 apart on the
   /// track with a reference distance of 101 need a shift of 1, giving 101/100 = 1.01. A tangent
   /// line or a missed sphere throws.
   /// </summary>
   private static double CalculateOdometerScale(PointStatistics point1, PointStatistics point2)
   {
      if (point1.TrackSide != point2.TrackSide || point1.TrackSide == Side.None)
         throw new ArgumentException("invalid points on different track sides");

      double distanceLocalStation  = Point3D.Distance(point1.ReferencePoint, point2.ReferencePoint);
      var    r1                    = point1.LocalCoordinate;
      var    r2                    = point2.LocalCoordinate;
      var    trackPoint1           = GetTrackPoint(point1);
      var    trackPoint2           = GetTrackPoint(point2);
      var    sphere                = new Sphere3D(center: r1, radius: distanceLocalStation);
      var    trackSegmentDirection = new Vector3D(from: trackPoint1, to: trackPoint2);
      var    trackLine             = new Line3D(point: r2, direction: trackSegmentDirection);

      var intersections = sphere.Intersect(trackLine).OrderBy(o => Math.Abs(o.Item1)).ToArray();
      if (intersections.Length != 2)
         throw new ArgumentException("No valid solution to odometer scale equation");

      var optimalExtensionVector = intersections[0].Item1 * trackLine.Direction;

      double trackLength         = Point3D.Distance(trackPoint1, trackPoint2);
      return Point3D.Distance(trackPoint1, trackPoint2 + optimalExtensionVector) / trackLength;
   }

   private OdometerScaleTransform(double optimalScale)
   {
      // Repeats the median's range check, so no instance exists with a scale outside 0.5 to 1.5.
      if (optimalScale is < 0.5 or > 1.5)
         throw new ArgumentOutOfRangeException(nameof(optimalScale), optimalScale, $"invalid odometer scale {optimalScale}");
      OptimalScale = optimalScale;
   }

   public double OptimalScale { get; }

   /// <summary>
   /// The vector from the track centre to its scaled copy equals (scale-1) times the centre, which
   /// scales about the frame origin: a centre of (1000,0,0) with scale 1.002 gives (2,0,0).
   /// </summary>
   public Vector3D GetScaleVector(PointStatistics point)
   {
      var r1 = GetTrackPoint(point);
      var r2 = OptimalScale * r1;
      return new Vector3D(from: r1, to: r2);
   }

   public Point3D GetScaledTrackPoint(PointStatistics point)
   {
      ArgumentNullException.ThrowIfNull(point, nameof(point));
      var r1 = GetTrackPoint(point);
      return OptimalScale * r1;
   }

   /// <summary>
   /// Local coordinates are shifted by that vector rather than scaled themselves.
   /// </summary>
   public Point3D GetScaleLocalPoint(PointStatistics point)
   {
      ArgumentNullException.ThrowIfNull(point, nameof(point));
      var d  = GetScaleVector(point);
      return point.LocalCoordinate + d;
   }

   public override string ToString() => string.Format(NumberFormatInfo.InvariantInfo, "{0:P3}", OptimalScale);
}
