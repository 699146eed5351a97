/*
 * Locates both rails at one predicted track position. The merged scan cloud is cut to a small box
 * around the predicted center, and the points are projected into the track's cross-section plane.
 * DetectRailsAt filters once and hands the 2D points to DetectRailsWithDifferentGauges. That
 * method fits from the plain prediction and from a cant-based seed, keeps the better fit, then
 * refits at four nearby gauges from it. Every fit goes through DetectRails, which turns the ICP
 * offset and angle into a new track pose and weights confidence by the gauge's distance from the
 * reference gauge.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using log4net;
using Brimeto.Rw.Core.PatternMatching.Objects;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.RailDetection.Search;
using Brimeto.Sde;
using Point3D = Brimeto.Rw.Core.VectorMath.Point3D;

namespace Brimeto.Rw.GedoScan2.Core.RailDetection;

public class RailDetector : IDisposable
{
  private static readonly ILog Logger = LogManager.GetLogger(typeof(RailDetector));
  /// <summary>
  /// Merged from all input point sets in the constructor and disposed with this detector; every
  /// detection call filters this same cloud.
  /// </summary>
  private readonly Cloud _sourceCloud;

  /// <summary>
  /// Only the last entry is read, to bound the inclination change allowed for the next detection.
  /// </summary>
  private readonly IReadOnlyList<DetectionResult> _existingTrackData;

  /// <summary>
  /// Confidence floor used whenever automatic detection is off or the caller passes
  /// ignoreThreshold.
  /// </summary>
  public const double MinimumConfidence = 0.25;

  public RailDetector(
    IMergeablePointSet[] pointClouds,
    ITrackDetectorSettings settings,
    IReadOnlyList<DetectionResult> existingTrackData)
  {
    // Merging all sets into one Cloud lets a single box filter cover every scan; an empty merge
    // throws here, so detection never runs on an empty cloud.
    _sourceCloud = new Cloud(pointClouds);
    if (_sourceCloud.PointCount <= 0)
    {
      _sourceCloud.Dispose();
      throw new ArgumentException("source cloud is empty");
    }
    Settings = settings;
    _existingTrackData = existingTrackData;
  }

  public ITrackDetectorSettings Settings { get; }

  /// <summary>
  /// Filters the cloud to a box around <paramref name="target"/>, projects the remaining
  /// points into the cross-section plane of the track and detects the rails there.
  /// Detections below the confidence threshold or with an implausible twist are
  /// reported together with the corresponding issue.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public DetectionResult DetectRailsAt(LocalTrackData target, bool ignoreThreshold = false)
  {
    var railGeo = Settings.RailGeometry;
    if (railGeo == null)
      return new DetectionResult(target, TrackDetectionIssue.NoRailGeometry);

    var visibleRailPart = Settings.VisiblePart;
    // With automatic detection on, results must reach AutomationThreshold unless ignoreThreshold
    // is set; otherwise the fixed 0.25 floor applies.
    double confidenceThreshold = Settings.AutomaticDetection && !ignoreThreshold
      ? Settings.AutomationThreshold
      : MinimumConfidence;
    var allowedTwist = GetAllowedTwistForCurrentPrediction(_existingTrackData, Settings.StepSize);

    var overallTimer = Stopwatch.StartNew();

    // Cloud filtering is the same for every gauge candidate, so we pull the filtered
    // 2D point set once up front and reuse it in all ICP stages below.
    var points2D = new List<Point2D>();
    Point3D origin = target.TrackCenter;
    CoordinateSystem3D coordinateSystem = target.CoordinateSystem;
    // Points are shifted to the track center and rotated by the inverse of the track frame, so the
    // 2D point keeps (X, Z) as (right, up), matching how DetectRails maps 2D X and Y back onto the
    // right and up axes.
    Matrix3D rotation = coordinateSystem.GetInverseRotation();
    // The box and iterator are disposed after enumeration; chunks are copied into points2D, so the
    // list outlives them.
    using (var box = CreateBox3D(target, railGeo))
    using (var filteredIterator = new FilterByBoxIterator<Point2D>(box, _sourceCloud, cfp =>
    {
      var pt = rotation * (new Point3D(cfp.X, cfp.Y, cfp.Z) - origin);
      return new Point2D(pt.X, pt.Z);
    }))
    foreach (var chunk in filteredIterator.EnumerateChunks())
      points2D.AddRange(chunk);

    // No points inside the box means no fit is attempted at all.
    if (points2D.Count == 0)
      return new DetectionResult(target, TrackDetectionIssue.NoScanPointsFound);

    // Captured after filtering so the debug line can split the total time into filtering and
    // fitting shares.
    TimeSpan filteringElapsed = overallTimer.Elapsed;

    var result = DetectRailsWithDifferentGauges(
      points2D, target, railGeo, visibleRailPart, confidenceThreshold, allowedTwist);

    overallTimer.Stop();
    TimeSpan predictionElapsed = overallTimer.Elapsed;
    Logger.Debug(
      $"c={100 * result.Confidence:F0}% t={predictionElapsed.TotalSeconds:F3}s n={points2D.Count,4} " +
      $"Filtering {100 * filteringElapsed.TotalSeconds / predictionElapsed.TotalSeconds,2:F0}% " +
      $"Predict {100 * (predictionElapsed - filteringElapsed).TotalSeconds / predictionElapsed.TotalSeconds,2:F0}%");

    return result;
  }

  public void Dispose()
  {
    _sourceCloud?.Dispose();
  }

  /// <summary>
  /// Builds an oriented box centered on the track center, given as one corner plus three edge
  /// vectors: boxWidth across, 0.1 along the track and 0.4 vertically. Example: gauge 1.435 and
  /// BoundsRight.MaxX 0.07 give a width of 1.435 + 0.14 + 0.2 = 1.775, so points up to 0.8875 to
  /// either side are kept, within 0.05 forward or back and 0.2 up or down.
  /// </summary>
  private static FilterByBox CreateBox3D(LocalTrackData localTrackData, RailGeometry railGeometry)
  {
    double boxWidth = localTrackData.Gauge + 2 * railGeometry.BoundsRight.MaxX + 0.2;
    var right = localTrackData.CoordinateSystemRight;
    var forward = localTrackData.CoordinateSystemForward;
    var up = localTrackData.CoordinateSystemUp;
    Point3D lowerLeftBack = localTrackData.TrackCenter - boxWidth / 2 * right - 0.05 * forward - 0.2 * up;
    var newRight = boxWidth * right;
    var newForward = 0.1 * forward;
    var newUp = 0.4 * up;
    return SdeFactory.CreateFilterByBox(lowerLeftBack.ToArray(), newRight.ToArray(), newForward.ToArray(), newUp.ToArray());
  }

  private AllowedRailTwist GetAllowedTwistForCurrentPrediction(IReadOnlyList<DetectionResult> existingData, double stepSize)
  {
    // Without earlier results a default AllowedRailTwist is used; otherwise the bound comes from
    // the last detected inclination and the step size.
    var last = existingData.LastOrDefault();
    return last == null ? new AllowedRailTwist() : new AllowedRailTwist(last.LocalTrackData.InclinationCw, stepSize);
  }

  /// <summary>
  /// Runs <see cref="DetectRails"/> twice: once with the original prediction
  /// (identity rotation, zero translation) and once with a cant-corrected ICP seed
  /// (<see cref="GetRotationAndTranslationEstimates"/>). The better valid of the two
  /// results provides the seed for <see cref="EvaluateAlternativeGaugeLevel"/>, which
  /// additionally tries a few gauges close to the target gauge.
  /// </summary>
  private DetectionResult DetectRailsWithDifferentGauges(
    List<Point2D> points2D,
    LocalTrackData target,
    RailGeometry railGeo,
    VisibleRailPart visibleRailPart,
    double confidenceThreshold,
    AllowedRailTwist allowedTwist)
  {
    // Prediction seed (identity rotation, zero translation).
    Matrix2D baseRotation = Matrix2D.Identity;
    Vector2D baseTranslation = Vector2D.Zero;
    // Passing by ref lets a successful fit overwrite the seed with the fitted rotation and
    // translation, which then seeds the gauge variants.
    var rBase = DetectRails(points2D, target, railGeo, visibleRailPart, confidenceThreshold, allowedTwist, ref baseRotation, ref baseTranslation);

    // Cant-corrected seed.
    GetRotationAndTranslationEstimates(points2D, target, out Matrix2D canRotation, out var canTranslation);
    // On success canRotation and canTranslation likewise hold the fitted pose, not the raw cant
    // estimate.
    var rCant = DetectRails(points2D, target, railGeo, visibleRailPart, confidenceThreshold, allowedTwist, ref canRotation, ref canTranslation);

    DetectionResult bestSeedResult;
    Matrix2D seedRotation;
    Vector2D seedTranslation;
    // Both valid: higher confidence wins, and ties go to the cant seed. Only the base valid, or
    // neither valid, falls to the base result, which then serves as the fallback for the gauge
    // variants.
    if (rBase.IsValid && rCant.IsValid)
    {
      if (rBase.Confidence > rCant.Confidence)
      {
        bestSeedResult = rBase;
        seedRotation = baseRotation;
        seedTranslation = baseTranslation;
      }
      else
      {
        bestSeedResult = rCant;
        seedRotation = canRotation;
        seedTranslation = canTranslation;
      }
    }
    else if (rCant.IsValid)
    {
      bestSeedResult = rCant;
      seedRotation = canRotation;
      seedTranslation = canTranslation;
    }
    else
    {
      bestSeedResult = rBase;
      seedRotation = baseRotation;
      seedTranslation = baseTranslation;
    }

    // Gauges around the target gauge, starting from the best seed.
    return EvaluateAlternativeGaugeLevel(points2D, target, railGeo, visibleRailPart, confidenceThreshold, allowedTwist, seedRotation, seedTranslation, bestSeedResult);
  }

  /// <summary>
  /// Runs <see cref="DetectRails"/> for each gauge offset (±1mm, ±2mm) from the given
  /// seed and returns whichever valid result of {<paramref name="defaultResult"/>,
  /// gauge-offset results} has the highest confidence, or <paramref name="defaultResult"/>
  /// if none is valid.
  /// </summary>
  private DetectionResult EvaluateAlternativeGaugeLevel(
    List<Point2D> points2D,
    LocalTrackData target,
    RailGeometry railGeo,
    VisibleRailPart visibleRailPart,
    double confidenceThreshold,
    AllowedRailTwist allowedTwist,
    Matrix2D rotation,
    Vector2D translation,
    DetectionResult defaultResult)
  {
    // The gauge used is target.Gauge - offset, so -0.002 tries a gauge 2 mm wider and 0.002 one 2
    // mm narrower.
    double[] gaugeOffsets = { -0.002, -0.001, 0.001, 0.002 };
    var results = new List<DetectionResult>(1 + gaugeOffsets.Length) { defaultResult };
    foreach (double offset in gaugeOffsets)
    {
      var gaugeLevel = new LocalTrackData(
        target.LocalChainageEstimate,
        target.CoordinateSystem,
        target.TrackCenter,
        target.Gauge - offset,
        target.CantBase);
      // update: false keeps rotation and translation at the seed, so every offset starts from the
      // same pose rather than from the previous variant's fit.
      var result = DetectRails(
        points2D, gaugeLevel, railGeo, visibleRailPart,
        confidenceThreshold, allowedTwist, ref rotation, ref translation, update: false);
      results.Add(result);
    }

    // Invalid results, including an invalid defaultResult, are dropped; with none valid MaxBy
    // yields null and defaultResult is returned.
    return results.Where(w => w.IsValid).MaxBy(o => o.Confidence) ?? defaultResult;
  }

  /// <summary>
  /// Using ICP find the ideal rail positions. <paramref name="rotation"/> and <paramref name="translation"/>
  /// provide an optional starting value (may be identity and zero) and are updated to the optimal value.
  /// </summary>
  private DetectionResult DetectRails(
    List<Point2D> points2D,
    LocalTrackData target,
    RailGeometry railGeo,
    VisibleRailPart visibleRailPart,
    double confidenceThreshold,
    AllowedRailTwist allowedTwist,
    ref Matrix2D rotation,
    ref Vector2D translation,
    bool update = true)
  {
    var finder = new IcpDoubleRailSearch();
    bool success = finder.FindRails(railGeo, target.Gauge, visibleRailPart, points2D, rotation, translation);
    // Confidence is the ICP correspondence scaled by how plausible this gauge is against the
    // reference gauge, so off-reference gauges must fit better to win.
    double probabilityOfGauge = ComputeGaugeErrorProbability(target.Gauge, Settings.ReferenceGauge);
    double newConfidence = probabilityOfGauge * finder.Confidence;

    // On failure the ref arguments stay untouched and the confidence is 0.
    if (!success)
    {
      Logger.Warn($"Detection failed (n={points2D.Count})");
      return new DetectionResult(target, TrackDetectionIssue.UnknownError, 0.0);
    }

    if (update)
    {
      translation = finder.Translation;
      rotation = finder.Rotation;
    }

    // The fitted 2D offset moves the track center along the local right and up axes, and the
    // fitted rotation angle is added to the prior inclination.
    var right = target.CoordinateSystemRight;
    var up = target.CoordinateSystemUp;
    Point3D newTip = target.TrackCenter + translation.X * right + translation.Y * up; // 2D Y is the local up axis
    var forward = target.CoordinateSystemForward;
    double newInclination = target.InclinationCw + rotation.RotationAngle();

    var newCoordinateSystem = new CoordinateSystem3D(forward, newInclination);
    var localTrackData = new LocalTrackData(target.LocalChainageEstimate, newCoordinateSystem, newTip, target.Gauge, target.CantBase);
    // A result below the threshold still carries the corrected pose, tagged ConfidenceTooLow.
    if (newConfidence < confidenceThreshold)
    {
      Logger.Warn($"Detection confidence {newConfidence:P0} too low (n={points2D.Count})");
      return new DetectionResult(localTrackData, TrackDetectionIssue.ConfidenceTooLow, newConfidence);
    }

    // Checked after the threshold, so only fits that are otherwise acceptable are rejected for
    // excessive twist.
    if (!allowedTwist.IsWithinRange(localTrackData.InclinationCw))
    {
      newConfidence = Math.Min(newConfidence, confidenceThreshold - 0.01);
      Logger.Warn($"Detected inclination {localTrackData.InclinationCw * 180 / Math.PI:F}° is invalid" +
        $" {allowedTwist} (n={points2D.Count})");
      return new DetectionResult(localTrackData, TrackDetectionIssue.UnknownError, newConfidence);
    }

    return new DetectionResult(localTrackData, newConfidence);
  }

  /// <summary>
  /// Derive ICP seed values using cant and gauge parameters. <paramref name="translationEstimate"/>
  /// corresponds to the ICP's offset from the track center, <paramref name="rotationEstimate"/>
  /// corresponds to the cant angle. 
  /// </summary>
  private static void GetRotationAndTranslationEstimates(
    List<Point2D> points2D,
    LocalTrackData target,
    out Matrix2D rotationEstimate,
    out Vector2D translationEstimate)
  {
    // A scan point counts as a candidate rail point if it lies within one rail width
    // outside of half the gauge on either side of the track center.
    double cantAxisToSensorMin = target.Gauge / 2;
    double cantAxisToSensorMax = cantAxisToSensorMin + 0.065;
    double topInner = double.NegativeInfinity;
    double topOuter = double.NegativeInfinity;
    // Keeps the highest Y in each band: points left of center set topInner, points right of center
    // set topOuter.
    foreach (var pt in points2D)
    {
      double x = pt.X;
      if (x < 0)
      {
        if (-cantAxisToSensorMax <= x && x <= -cantAxisToSensorMin && pt.Y > topInner)
          topInner = pt.Y;
      }
      else
      {
        if (cantAxisToSensorMin <= x && x <= cantAxisToSensorMax && pt.Y > topOuter)
          topOuter = pt.Y;
      }
    }

    // If either band has no points, the estimate falls back to identity and zero, making this seed
    // the same as the prediction seed.
    if (double.IsInfinity(topInner) || double.IsInfinity(topOuter))
    {
      rotationEstimate = Matrix2D.Identity;
      translationEstimate = Vector2D.Zero;
      return;
    }

    // cant angle
    double asine = Math.Asin((topOuter - topInner) / target.CantBase);
    // height of the track axis
    double centerAxisHeight = (topInner + topOuter) / 2;

    // Example: CantBase 1.5, topInner 0.00 and topOuter 0.06 give asin(0.04) ≈ 0.040 rad (about
    // 2.3°) and a translation of (0, 0.03); the lateral offset is always zero.
    rotationEstimate = Matrix2D.Rotate(asine);
    translationEstimate = new Vector2D(0, centerAxisHeight);
  }

  /// <summary>
  /// Returns the probability from a Gauss distribution: e^(-(gauge-ref)^2/A). 
  /// </summary>
  internal static double ComputeGaugeErrorProbability(double gauge, double referenceGauge)
  {
    const double aSmall = 0.0001;
    const double aLarge = 0.0009;
    double gaugeDiff = gauge - referenceGauge;
    // The width depends on the sign of the difference, so a gauge below the reference is penalized
    // more steeply. Example with reference 1.435: gauge 1.425 gives e^(-0.0001/0.0001) ≈ 0.37,
    // gauge 1.445 gives e^(-0.0001/0.0009) ≈ 0.89, and the reference itself gives 1.
    double a = gauge - referenceGauge < 0 ? aSmall : aLarge;
    return Math.Exp(-(gaugeDiff * gaugeDiff) / a);
  }
}
