/*
 * Fits one local transform to a run of points along the track and measures how well each point
 * fits it. A group is built from the activated points in a station window and needs at least three
 * points and an acceptable median odometer scale. The points are sorted and fitted by a rigid-body
 * regression with linear elevation, from their scale-corrected local coordinates onto their
 * reference points. Residuals are the gaps between transformed and reference positions; they are
 * reported in the track system, pooled into a standard deviation and fed to cross-validation in
 * HelmertTransformGroupPointQuality.
 */
using System.Globalization;
using System.Text;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Regression.RigidBody;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.Helmert;

public sealed class HelmertTransformGroup
{
   /// <summary>
   /// Throws rather than returning false on null input or a non-positive distance. The window
   /// starts at the target and spans twice groupMaxDistance ahead, both ends inclusive: a target at
   /// 100 with groupMaxDistance 50 takes the activated points from 100 to 200.
   /// </summary>
   internal static bool TryCreate(List<PointStatistics> all, PointStatistics target, double groupMaxDistance, out HelmertTransformGroup group)
   {
      if (all == null || target == null || groupMaxDistance <= 0.0)
         throw new InvalidOperationException();

      if (!target.IsActivatedForHelmertCheck)
      {
         group = null;
         return false;
      }

      double min = target.TrackInternalStation;
      double max = min + 2.0 * groupMaxDistance;

      var points = all
         .Where(w => w.IsActivatedForHelmertCheck
                     && min <= w.TrackInternalStation
                     && w.TrackInternalStation <= max)
         .ToList();

      return TryCreate(points, out group);
   }

   internal static bool TryCreate(List<PointStatistics> points, out HelmertTransformGroup group)
   {
      group = null;
      // Fewer than three points, or no acceptable median scale, gives false.
      if (points == null || points.Count < 3 || !OdometerScaleTransform.TryGetMedianScaleTransform(points, out var odoScale))
         return false;

      return TryCreate(points, odoScale, out group);
   }

   /// <summary>
   /// Sorts the caller's list in place and keeps that same list as Points, so InternalStationMin
   /// and InternalStationMax depend on that order and the list must not be reordered afterwards. An
   /// undefined rotation or translation from the regression makes the constructor throw rather than
   /// this method return false.
   /// </summary>
   internal static bool TryCreate(List<PointStatistics> points, OdometerScaleTransform odoScale, out HelmertTransformGroup group)
   {
      group = null;

      if (points == null || points.Count < 3)
         return false;

      points.Sort();

      var p1     = odoScale.GetScaledTrackPoint(points[0]);
      var p2     = odoScale.GetScaledTrackPoint(points[^1]);
      var line   = new Line3D(p1, p2);

      Matrix3D rotation    = default;
      Vector3D translation = default;
      // Every point has equal weight and maps its odometer-scaled local position onto its
      // reference point; the line spans the sorted group from its first to its last point.
      RigidBodyRegression.GetTransformation2DWithLinearElevation(
         points.Select(s => new RigidBodyRotationPointDoublet(
                            weight:   1.0,
                            sourcePoint: odoScale.GetScaleLocalPoint(s),
                            targetPoint: s.ReferencePoint)).ToList(),
         line,
         out rotation,
         out translation);

      group = new HelmertTransformGroup(points, odoScale, rotation, translation);
      return true;
   }

   private HelmertTransformGroup(IReadOnlyList<PointStatistics> points, OdometerScaleTransform odoScale, Matrix3D rotation, Vector3D translation)
   {
      if (rotation.IsUndefined)
         throw new ArgumentOutOfRangeException(nameof(rotation));

      if (translation.IsUndefined)
         throw new ArgumentOutOfRangeException(nameof(translation));

      Points         = points;
      OdometerScale  = odoScale ?? throw new ArgumentNullException(nameof(odoScale));
      Rotation       = rotation;
      Translation    = translation;
   }

   public IReadOnlyList<PointStatistics> Points          { get; }
   public OdometerScaleTransform         OdometerScale   { get; }
   public Matrix3D                       Rotation        { get; }
   public Vector3D                       Translation     { get; }
   /// <summary>
   /// Correct only because Points is sorted; every group holds at least three points, so the
   /// indexing has elements to read.
   /// </summary>
   public double                         InternalStationMin => Points[0].TrackInternalStation;
   public double                         InternalStationMax => Points[^1].TrackInternalStation;

   /// <summary>
   /// A null point gives a default offset rather than throwing.
   /// </summary>
   public CoordinateOffset3D GetResidualTrackSystem(PointStatistics point)
   {
      if (point == null)
         return new CoordinateOffset3D();

      var residual = GetResidual(point);
      var ts       = CoordinateOffset3D.Calculate(point.TrackProjection, residual, true, true);
      return ts;
   }

   /// <summary>
   /// Divides the summed squared 3D residual lengths by n-1; three points with residuals of length
   /// 2 give sqrt(12/2) ≈ 2.45.
   /// </summary>
   public double StandardDeviation()
   {
      double sum = 0.0;
      foreach (var p in Points)
      {
         var res = GetResidual(p);
         sum += res.SquaredLength();
      }

      return Math.Sqrt(sum / (Points.Count-1));
   }

   public bool TryGetCrossValidationQuality(PointStatistics point, out HelmertTransformGroupPointQuality quality)
   {
      return HelmertTransformGroupPointQuality.TryGetCrossValidationQuality(this, point, out quality);
   }

   /// <summary>
   /// Matches by PointId only.
   /// </summary>
   public bool Contains(string ptNo) => Points.Any(a => a.PointId == ptNo);

   /// <summary>
   /// Any TrackSide other than Left or Right throws. Rows whose cross-validation fails end after
   /// the dh column; rows with a warning add the prediction error times 1000, marked !!! for an
   /// error and ? for a warning.
   /// </summary>
   public override string ToString()
   {
      string format = "{0,-10} │ {1,8:F3}m │ {2} │ {3:+0.000;-0.000;~0    } │ {4:+0.000;-0.000;~0    } │ {5:+0.000;-0.000;~0    } │";

      var ni = NumberFormatInfo.InvariantInfo;

      var sb = new StringBuilder();
      sb.AppendLine("PtNo       │ l.Station │    │   ds   │   dq   │   dh   │ Qual. │");
      sb.AppendLine("───────────┼───────────┼────┼────────┼────────┼────────┼───────┤");
      foreach (var p in Points)
      {
         var s = GetResidualTrackSystem(p);
         string side = p.TrackSide switch
                       {
                          Side.Left  => "L ",
                          Side.Right => " R",
                          _          => throw new ArgumentOutOfRangeException("pair", p.TrackSide.ToString())
                       };

         sb.AppendFormat(ni, format,
            p.PointId, p.TrackInternalStation, side,
            s.Station, s.Lateral, s.Height);

         if (TryGetCrossValidationQuality(p, out var quality))
         {
            sb.AppendFormat(ni, " {0,4:F0}% │", quality.Quality * 100.0);
            if (quality.IsWarningOrError)
               sb.AppendFormat(ni, " ±{0:F0}mm {1}", quality.AverageError * 1000.0, quality.IsError ? "!!!" : "?");
         }
         
         sb.AppendLine();
      }

      return sb.ToString();
   }

   /// <summary>
   /// The vector runs from the transformed local position to the reference point, so a positive
   /// component means the reference lies further along that axis.
   /// </summary>
   private Vector3D GetResidual(PointStatistics point)
   {
      var p = OdometerScale.GetScaleLocalPoint(point);

      return new Vector3D(from : Rotation * p + Translation,
                          to   : point.ReferencePoint);
   }
}
