/*
 * Gives each sorted point up to two overlapping Helmert groups and records the point's residuals
 * against each of them. AssignHelmertBlocks walks the points in order and drops a group once the
 * station passes its end. Through BuildBlocks and TryStartBlockAt it opens the group that a
 * point's own HelmertGroup chain leads to, so consecutive groups overlap near their ends. Each
 * point then gets a HelmertBlockPointInfo holding lateral, along-track and height residuals for
 * both slots, checked against limits read once from settings. Quality is computed on each read by
 * leave-one-out cross-validation on each slot, and the worse result is kept.
 */
using System.Globalization;
using System.Text;
using Brimeto.Rw.GedoScan2.Ui.Core;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.Helmert;

public sealed class HelmertBlockPointInfo
{
   /// <summary>
   /// First and second group slot; either may be null, and then that slot's residuals are NaN.
   /// </summary>
   private readonly HelmertTransformGroup _group1;
   private readonly HelmertTransformGroup _group2;
   /// <summary>
   /// Limits for the lateral, along-track and height residuals, already clamped to zero or more by
   /// AssignHelmertBlocks.
   /// </summary>
   private readonly double                _thresholdDq;
   private readonly double                _thresholdDs;
   private readonly double                _thresholdDh;

   /// <summary>
   /// Sorts the caller's list in place and overwrites HelmertBlockInfo on every point. block1 and
   /// block2 carry over from one point to the next, so the visiting order matters. maxOverlap is in
   /// station units: a second group is only opened once the current one ends less than that far
   /// ahead.
   /// </summary>
   public static void AssignHelmertBlocks(List<PointStatistics> points, double maxOverlap = 10.0)
   {
      if (points == null || points.Count == 0)
         return;

      // sort points by InternalStation
      points.Sort();

      // Negative settings are raised to zero, so a zero limit flags any nonzero residual.
      double thresholdDq = Math.Max(0.0, AppSettings.Default.ImsPointSelectionHelmertThresholdDq);
      double thresholdDs = Math.Max(0.0, AppSettings.Default.ImsPointSelectionHelmertThresholdDs);
      double thresholdDh = Math.Max(0.0, AppSettings.Default.ImsPointSelectionHelmertThresholdDh);

      // The group holding the last activated point is fixed before any point is visited, so
      // trailing points reuse it instead of opening a shorter group.
      var                   lastBlock = GetLastBlock(points);
      HelmertTransformGroup block1    = null, block2 = null;

      for (int i = 0; i < points.Count; i++)
      {
         var point    = points[i];
         // Expiry uses a strict comparison, so a point exactly at a group's last station still
         // counts as inside that group.
         var internalStation = point.TrackInternalStation;

         // remove expired blocks
         if (block1 != null && block1.InternalStationMax < internalStation)
            block1 = null;
         if (block2 != null && block2.InternalStationMax < internalStation)
            block2 = null;

         // initialize blocks at i-th point or continue current blocks
         BuildBlocks(points, i, lastBlock, internalStation, maxOverlap, ref block1, ref block2);

         // Both slots are passed as they stand after BuildBlocks; the info object computes its
         // residuals from them at once.
         points[i].HelmertBlockInfo = new HelmertBlockPointInfo(
            point,
            group1: block1,
            group2: block2,
            thresholdDq,
            thresholdDs,
            thresholdDh);
      }
   }

   /// <summary>
   /// Returns null when no point is activated or no point's HelmertGroup contains the last
   /// activated one; with several candidates, the first in sort order wins.
   /// </summary>
   private static HelmertTransformGroup GetLastBlock(IList<PointStatistics> points)
   {
      string lastActivePtNo = points
         .LastOrDefault(l => l.IsActivatedForHelmertCheck)
         ?.PointId;
      return lastActivePtNo == null
         ? null
         : points
           .FirstOrDefault(f => f.HelmertGroup != null && f.HelmertGroup.Contains(lastActivePtNo))
           ?.HelmertGroup;
   }

   /// <summary>
   /// Opens at most one group per call and never replaces a live one. Example with maxOverlap 10:
   /// block1 ends at station 500. At station 480 the gap of 20 is not below 10, so nothing happens;
   /// at 495 the gap of 5 is, so block2 is started there. A start that fails leaves the slot null
   /// and is tried again at the next point.
   /// </summary>
   private static void BuildBlocks(List<PointStatistics> points, int i, HelmertTransformGroup lastBlock, double internalStation, double maxOverlap, ref HelmertTransformGroup block1, ref HelmertTransformGroup block2)
   {
      var p = points[i];
      if (block1 != null && block2 != null)
         return;

      // If pt belongs to the last block, assign it there first
      if (TryAssignLastBlock(p.PointId, lastBlock, ref block1, ref block2))
         return;

      // if block1 ends soon, try start block2
      if (block1 != null && block1.InternalStationMax - internalStation < maxOverlap)
      {
         block2 = TryStartBlockAt(points, i);
         return;
      }

      // was block2 ends soon, try start block1
      if (block2 != null && block2.InternalStationMax - internalStation < maxOverlap)
      {
         block1 = TryStartBlockAt(points, i);
         return;
      }

      // If no blocks exist yet, start block1 at this point
      if (block1 == null && block2 == null)
         block1 = TryStartBlockAt(points, i);
   }

   private static bool TryAssignLastBlock(string              ptNo, HelmertTransformGroup lastBlock,
                              ref HelmertTransformGroup block1, ref HelmertTransformGroup block2)
   {
      if (lastBlock == null || !lastBlock.Contains(ptNo))
         return false;

      // The last group goes into a free slot unless the other slot already holds it, so it is
      // never held twice.
      if (block1 == null && block2 != lastBlock)
         block1 = lastBlock;
      else if (block2 == null && block1 != lastBlock)
         block2 = lastBlock;

      return true;
   }

   /// <summary>
   /// Scans forward from i over every later point. Points without a HelmertGroup are skipped,
   /// groups containing the start point are taken in turn, and the first group lacking it stops the
   /// scan, so the result is the last group in that run.
   /// </summary>
   private static HelmertTransformGroup TryStartBlockAt(IList<PointStatistics> points, int i)
   {
      var startPtNo = points[i].PointId;
      var startPtInternalStation = points[i].TrackInternalStation;
      HelmertTransformGroup block = null;

      while (i < points.Count)
      {
         var scp = points[i];
         if (scp.HelmertGroup != null)
         {
            // first point belonging to new block - if next point belongs to next block, stop
            if (!scp.HelmertGroup.Contains(startPtNo))
               break;

            block = scp.HelmertGroup;
         }

         i++;
      }

      // nothing helmert-able to cover this point
      if (block == null)
         return null;

      // overlap past current block too far
      if ((startPtInternalStation - block.InternalStationMin) > (block.InternalStationMax - block.InternalStationMin) * 0.5)
         return null;

      // Reaching here means the start point lies in the first half of the group's station range.
      // For example, a group from 100 to 300 is accepted for a start at 190 (90 ≤ 100) but
      // rejected for a start at 210 (110 > 100).
      return block;
   }

   /// <summary>
   /// Throws ArgumentNullException for a null point; the residuals are computed once here and
   /// stored.
   /// </summary>
   private HelmertBlockPointInfo(PointStatistics p, HelmertTransformGroup group1, HelmertTransformGroup group2, double thresholdDq, double thresholdDs, double thresholdDh)
   {
      PtNo                        = p?.PointId ?? throw new ArgumentNullException(nameof(p));
      IsActivatedForHelmertCheck  = p.IsActivatedForHelmertCheck;
      _group1                     = group1;
      _group2                     = group2;
      _thresholdDq                = thresholdDq;
      _thresholdDs                = thresholdDs;
      _thresholdDh                = thresholdDh;

      if (group1 != null)
      {
         var r1 = group1.GetResidualTrackSystem(p);
         Dq1 = r1.Lateral;
         Ds1 = r1.Station;
         Dh1 = r1.Height;
      }
      else
         Dq1 = Ds1 = Dh1 = double.NaN;

      if (group2 != null)
      {
         var r2 = group2.GetResidualTrackSystem(p);
         Dq2 = r2.Lateral;
         Ds2 = r2.Station;
         Dh2 = r2.Height;
      }
      else
         Dq2 = Ds2 = Dh2 = double.NaN;
   }

   public string PtNo                        { get; }
   public bool   IsActivatedForHelmertCheck  { get; }
   public bool   HasDelta1                   => _group1 != null;
   public bool   HasDelta2                   => _group2 != null;
   public double Dq1                         { get; }
   public double Ds1                         { get; }
   public double Dh1                         { get; }
   public double Dq2                         { get; }
   public double Ds2                         { get; }
   public double Dh2                         { get; }
   /// <summary>
   /// A missing group leaves NaN, and a &gt; comparison with NaN is false, so an absent slot never
   /// flags.
   /// </summary>
   public bool   Dq1BeyondThreshold          => double.Abs(Dq1) > _thresholdDq;
   public bool   Ds1BeyondThreshold          => double.Abs(Ds1) > _thresholdDs;
   public bool   Dh1BeyondThreshold          => double.Abs(Dh1) > _thresholdDh;
   public bool   Dq2BeyondThreshold          => double.Abs(Dq2) > _thresholdDq;
   public bool   Ds2BeyondThreshold          => double.Abs(Ds2) > _thresholdDs;
   public bool   Dh2BeyondThreshold          => double.Abs(Dh2) > _thresholdDh;
   public bool   Group1BeyondThreshold       => Dq1BeyondThreshold || Ds1BeyondThreshold || Dh1BeyondThreshold;
   public bool   Group2BeyondThreshold       => Dq2BeyondThreshold || Ds2BeyondThreshold || Dh2BeyondThreshold;
   public bool   AnyBeyondThreshold          => Group1BeyondThreshold || Group2BeyondThreshold;
   /// <summary>
   /// Points not activated for the check never warn, even when their residuals exceed the limits.
   /// </summary>
   public bool   IsWarning                   => IsActivatedForHelmertCheck && AnyBeyondThreshold;
   /// <summary>
   /// Runs up to two leave-one-out refits on every read. A slot whose group does not hold this
   /// point, or whose cross-validation fails, contributes nothing.
   /// </summary>
   public HelmertTransformGroupPointQuality Quality
   {
      get
      {
         var p1 = _group1?.Points.FirstOrDefault(f => f.PointId == PtNo);
         var p2 = _group2?.Points.FirstOrDefault(f => f.PointId == PtNo);
         var pointQuality1 = p1 != null && _group1.TryGetCrossValidationQuality(p1, out var result1) ? result1 : null;
         var pointQuality2 = p2 != null && _group2.TryGetCrossValidationQuality(p2, out var result2) ? result2 : null;

         // With both results, the lower Quality (the worse fit) is returned; on a tie, the second
         // slot's result wins.
         if (pointQuality1 != null && pointQuality2 != null)
            return pointQuality1.Quality < pointQuality2.Quality
               ? pointQuality1
               : pointQuality2;
         return pointQuality1 ?? pointQuality2;
      }
   }

   /// <summary>
   /// Residuals are multiplied by 1000 and signed; L shows slot one and R shows slot two. For
   /// example, Ds1 of 0.0124 prints as ds+12, and a value that rounds to zero prints as ~0.
   /// </summary>
   public override string ToString()
   {
      var sb = new StringBuilder(PtNo);
      if (HasDelta1)
         sb.AppendFormat(NumberFormatInfo.InvariantInfo, " L[ds{0:+0;-0;~0} dq{1:+0;-0;~0} dh{2:+0;-0;~0}]",
                         Ds1 * 1000.0, Dq1 * 1000.0, Dh1 * 1000.0);
      if (HasDelta2)
         sb.AppendFormat(NumberFormatInfo.InvariantInfo, " R[ds{0:+0;-0;~0} dq{1:+0;-0;~0} dh{2:+0;-0;~0}]",
                         Ds2 * 1000.0, Dq2 * 1000.0, Dh2 * 1000.0);

      return sb.ToString();
   }
}
