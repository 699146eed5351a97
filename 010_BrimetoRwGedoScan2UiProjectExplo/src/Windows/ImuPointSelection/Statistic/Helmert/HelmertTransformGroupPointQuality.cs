/*
 * Rates a group member by leave-one-out cross-validation. The group is refitted without the point,
 * using the group's odometer scale, and the spread of the refit is compared with the spread of the
 * full group. The held-out point's residual under the refit is kept as its prediction error.
 */
using System.Globalization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.Helmert;

public sealed class HelmertTransformGroupPointQuality
{
   public const double QualityThresholdWarning = 0.75;
   public const double QualityThresholdError   = 0.50;

   /// <summary>
   /// Throws ArgumentException when the point is not in the group. A point that inflates the spread
   /// makes the refit's deviation smaller: a full deviation of 4 and a refit of 2 give quality 0.5,
   /// which is an error, while a refit of 3.5 gives 0.875, which passes; values are capped at 1.
   /// result is assigned even when false is returned because either deviation is zero.
   /// </summary>
   internal static bool TryGetCrossValidationQuality(HelmertTransformGroup group, PointStatistics point, out HelmertTransformGroupPointQuality result)
   {
      var others = group.Points.Where(w => w.PointId != point.PointId).ToList();

      if (others.Count == group.Points.Count)
         throw new ArgumentException(point.PointId, nameof(point));

      // Fails when fewer than three points remain, so a group of three cannot be rated.
      if (!HelmertTransformGroup.TryCreate(others, group.OdometerScale, out var test))
      {
         result = null;
         return false;
      }

      double presigma       = test.StandardDeviation();
      double groupStDev     = group.StandardDeviation();
      double quality        = Math.Min(1.0, presigma / groupStDev);

      var dev               = test.GetResidualTrackSystem(point);
      result                = new HelmertTransformGroupPointQuality(quality, deltaStation: dev.Station, deltaLateral: dev.Lateral, deltaHeight: dev.Height);
      return presigma > 0 && groupStDev > 0;
   }

   private HelmertTransformGroupPointQuality(double quality, double deltaStation, double deltaLateral, double deltaHeight)
   {
      Quality            = quality;
      DeltaStation       = deltaStation;
      DeltaLateral       = deltaLateral;
      DeltaHeight        = deltaHeight;
   }

   public double Quality        { get; }
   public double DeltaStation   { get; }
   public double DeltaLateral   { get; }
   public double DeltaHeight    { get; }
   public double AverageError   => Math.Sqrt(DeltaStation*DeltaStation + DeltaLateral*DeltaLateral + DeltaHeight*DeltaHeight);
   public bool   IsError        => Quality <= QualityThresholdError;
   public bool   IsWarningOrError => Quality <= QualityThresholdWarning;

   public override string ToString()
   {
      string note = IsError
         ? " !!!"
         : IsWarningOrError
            ? " ?"
            : string.Empty;
      return string.Format(NumberFormatInfo.InvariantInfo, "{0,3:F0}% ds{1:+0.000;-0.000;~0   } dq{2:+0.000;-0.000;~0   } dh{3:+0.000;-0.000;~0   }{4}", Quality * 100.0, DeltaStation, DeltaLateral, DeltaHeight, note);
   }
}
