/*
 * Fits a model of both rail halves at a given gauge to 2D cross-section scan points with iterative
 * closest point. It runs ten coarse iterations with wider Gaussian weighting, then fine iterations
 * with narrower weighting until convergence. The last ICP instance stays in Icp, and Confidence,
 * Translation and Rotation read from it, falling back to 0 or Undefined when there is none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Brimeto.Rw.Core.PatternMatching;
using Brimeto.Rw.Core.PatternMatching.Objects;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Core.RailDetection.Search;

public class IcpDoubleRailSearch : IRailSearch
{
  /// <summary>
  /// Gaussian weighting for the coarse ICP pass, in meters.
  /// </summary>
  private static readonly System.Func<Point2D, Point2D, double> CoarseWeighting = IterativeClosestPoint2D.GaussianWeightingFunc(0.014);

  /// <summary>
  /// Gaussian weighting for the fine ICP pass, in meters.
  /// </summary>
  private static readonly System.Func<Point2D, Point2D, double> FineWeighting = IterativeClosestPoint2D.GaussianWeightingFunc(0.007);

  /// <summary>
  /// Replaced on each run that passes the point count check and cleared when ICP throws; a run that
  /// stops early keeps its partly iterated instance.
  /// </summary>
  public IterativeClosestPoint2D Icp { get; private set; }

  public int Iterations => Icp?.IterationCount ?? 0;

  public double Confidence => Icp?.Correspondence ?? 0.0;

  public Vector2D Translation => Icp?.Translation ?? Vector2D.Undefined;

  public Matrix2D Rotation => Icp?.Rotation ?? Matrix2D.Undefined;

  /// <summary>
  /// Seeds ICP with identity rotation and zero translation.
  /// </summary>
  public bool FindRails(RailGeometry railGeometry, double gauge, VisibleRailPart visibleRailPart, IList<Point2D> scanPoints)
  {
    var identityTranslation = Vector2D.Zero;
    var identityRotation = Matrix2D.Identity;
    return FindRails(railGeometry, gauge, visibleRailPart, scanPoints, identityRotation, identityTranslation);
  }

  public bool FindRails(RailGeometry railGeometry, double gauge, VisibleRailPart visibleRailPart, IList<Point2D> scanPoints,
    Matrix2D rotationEstimate, Vector2D translationEstimate)
  {
    // Fewer than ten points return false before Icp is touched, so the previous run's values stay
    // readable.
    if (scanPoints.Count < 10)
      return false;

    var rails = GetRailPoints(railGeometry, gauge, visibleRailPart);
    try
    {
      Icp = new IterativeClosestPoint2D(rails, scanPoints, rotationEstimate, translationEstimate)
      {
        WeightingFunction = CoarseWeighting
      };
      if (!Icp.IterateFixed(10))
        return false;

      // The same ICP instance refines the coarse pose with the narrower weighting, for up to 100
      // iterations with a 1E-10 convergence tolerance.
      Icp.WeightingFunction = FineWeighting;
      if (!Icp.IterateUntilConverged(100, 1E-10))
        return false;

      return true;
    }
    catch (Exception ex)
    {
      LogManager.GetLogger(typeof(IcpDoubleRailSearch)).Error("ICP failed", ex);
      Icp = null;
      return false;
    }
  }

  private static Point2D[] GetRailPoints(RailGeometry railGeometry, double gauge, VisibleRailPart visibleRailPart) =>
    railGeometry.GetBothRailsHalf(gauge, visibleRailPart).ToArray();
}
