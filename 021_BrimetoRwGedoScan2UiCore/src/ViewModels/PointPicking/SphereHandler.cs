/*
 * Finds a target position by fitting a sphere of the configured radius to the scan points around a
 * picked spot, then derives a track measurement from its centre. UpdateAsync checks the busy flag
 * and licence, remembers the track name and hands over to TryFitSphereAsync. That method cuts a
 * box of points out of the clouds and runs TryFitSphere, each on a worker thread. Its finally
 * block always calls UpdateMeasurement, which turns Sphere into TargetCoordinates and Measurement.
 * RefreshSettings repeats only that last step. TryFitSphereIcp is a separate static fit that also
 * computes quality figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Core.SphereFitter;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.Settings;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Brimeto.Sde;
using Brimeto.Rw.Core.PatternMatching.Shape3D;
using Brimeto.Rw.Core.PatternMatching;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.OpenGlObjects;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking
{
  /// <summary>
  /// Evaluates registered points by fitting a sphere to the undelying point cloud.
  /// </summary>
  public class SphereHandler : IHandler
  {
    #region Constructors and destructors

    /// <summary>
    ///   Constructor
    /// </summary>
    public SphereHandler(SphereMode mode)
    {
      Settings = mode;
      // State starts here and afterwards only TryFitSphereAsync changes it.
      IsBusy = false;
      State = DetectionState.DetectionNotStarted;
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Gets the first fitted sphere.
    /// </summary>
    public SphereFittingResult Sphere { get; set; }

    /// <summary>
    /// Gets the settings as defined by the user.
    /// </summary>
    public IRegisteredPointsSettingsMode Settings { get; }

    /// <summary>
    /// Gets the measurement associated with the first fitted sphere.
    /// </summary>
    public MeasurementViewModel Measurement { get; private set; }

    /// <summary>
    /// Gets the state of the evaluation process.
    /// </summary>
    public DetectionState State { get; private set; }

    /// <summary>
    /// Gets or sets the underlying point cloud data that is used for sphere detection.
    /// </summary>
    public PointCloud3DViewModel PointCloud3D { get; set; }

    /// <summary>
    /// Gets the currently used track for retrieving measurements.
    /// </summary>
    public BSplineTrack CurrentTrack { get; set; }

    /// <summary>
    /// Gets the coordinates of the target.
    /// </summary>
    public Point3D TargetCoordinates { get; private set; }

    /// <summary>
    /// An event that is fired when the value of <see cref="IsBusy" /> has changed.
    /// </summary>
    public event EventHandler IsBusyChanged = delegate { };

    /// <summary>
    /// Gets a value indicating whether this instance is busy.
    /// </summary>
    public bool IsBusy
    {
      get => _isBusy;
      set
      {
        if (_isBusy != value)
        {
          _isBusy = value;
          // Listeners receive null rather than EventArgs.Empty as event arguments.
          IsBusyChanged(this, null);
        }
      }
    }
    private bool _isBusy;

    #endregion

    #region Public methods

    /// <inheritdoc />
    public async Task<bool> UpdateAsync(PickingResultViewModel? pickingResult, MeasurementViewModel measurement)
    {
      // A busy or null call returns false and leaves Sphere and State untouched.
      if (IsBusy || pickingResult is null)
        return false;

      // Without either licence feature the sphere is dropped and true is returned;
      // TargetCoordinates and Measurement are not recomputed here.
      if (!License.AppArmor.Check(BasicRegisteredPointsEvalFeature) && !License.AppArmor.Check(AdvRegisteredPointsEvalFeature))
      {
        Sphere = null;
        return true;
      }

      // The query is lazy: the point sets are read only when ExtractBoxAroundPoint enumerates them
      // on the worker thread.
      var pointClouds = PointCloud3D.PointCloudModels.Select(s => s.SdePointSet);

      // Saved for UpdateMeasurement, which also runs from RefreshSettings without a measurement; a
      // null measurement stores null.
      _currentTrackName = measurement?.TrackName;

      // ... fit the sphere
      var sphereTolerance = 0.005; // [m]
      // The 0.005 m tolerance sets the surface band TryFitSphere uses to keep and check points.
      // Resuming on the captured context means Sphere, State and IsBusy are set on the calling
      // thread.
      await TryFitSphereAsync(pickingResult, pointClouds, sphereTolerance).ConfigureAwait(true);

      return false;
    }

    /// <inheritdoc />
    public IOpenGlObject GetGlObject()
    {
      if (Sphere is null)
        return null;

      return new SphereMarker(Sphere);
    }
    
    /// <summary>
    /// Used to fit a sphere of the configured size to point clouds around the specified 
    /// point (should be the point the user picked).
    /// </summary>
    /// <remarks>
    /// The method execution time can be improved significantly. Currently, the code loops 3 times through the scan points.
    /// This can't be improved on SDE side as the method fits over multiple point clouds at once.
    /// </remarks>
    private async Task TryFitSphereAsync(
      PickingResultViewModel? pickingResult,
      IEnumerable<IMergeablePointSet> pointSets,
      double sphereTolerance)
    {
      // This runs before the first await, so UpdateAsync's busy guard already rejects overlapping
      // picks.
      IsBusy = true;

      try
      {
        // The configured value is both the expected sphere radius and half the side of the search
        // box.
        var radius = Settings.OptionsFieldValue;
        var pickedPoint = pickingResult.Point;

        // ... select points within a box of radius around pickpoint ...
        var boxPoints = await Task.Run(() => ExtractBoxAroundPoint(pointSets, pickingResult.Point, radius)).ConfigureAwait(true);
        // Null means an empty cloud or no points near the pick; both are reported as
        // NoPointsFound.
        if (boxPoints == null)
        {
          State = DetectionState.NoPointsFound;
          Sphere = null;
          return;
        }

        // ... fit a sphere to the extracted points ...
        var sphere = await Task.Run(() => TryFitSphere(pickedPoint, boxPoints, radius, false, sphereTolerance)
        ).ConfigureAwait(true);

        // radiusIsExact is false here, so TryFitSphere searches for centre and radius, starting
        // from the configured radius.
        if (sphere is null)
        {
          State = DetectionState.FitFailed;
          Sphere = null;
          return;
        }

        State = DetectionState.Success;
        Sphere = sphere;
      }
      finally
      {
        // Each failure path sets Sphere to null first, so this clears TargetCoordinates and
        // Measurement for a failed fit.
        UpdateMeasurement();
        IsBusy = false;
      }
    }

    /// <summary>
    /// Fits the sphere by spherical iterative closest point matching from the picked point, then
    /// measures how the scan points agree with it; false means a stage failed or the agreement was
    /// too weak.
    /// </summary>
    public static bool TryFitSphereIcp(
      Point3D pickedPoint,
      Point3D[] boxPoints,
      double radius,
      bool radiusIsExact,
      double sphereTolerance,
      out SphereFittingResult result)
    {
      if (boxPoints == null)
        throw new ArgumentNullException(nameof(boxPoints));

      result = null;

      Logger.InfoFormat("1) Spherical ICP at {0} +- {1}, SDE box has {2} scan points.",
        pickedPoint,
        radius,
        boxPoints.Length);

      var icpSphere = new IterativeClosestSphere3D(boxPoints, radius, pickedPoint);
      // The schedule is 10 iterations weighted by a Gaussian as wide as the radius, 10 with width
      // 0.005, then up to 100 until the change drops below 1e-10; any failing stage returns false.
      icpSphere.WeightingFunction = IterativeClosestPoint3D.GaussianWeightingFunc(radius);

      // 10 iterations using the initial weighting function
      if (!icpSphere.IterateFixed(10))
        return false;

      // another 10 iterations using the reduced weighting function
      icpSphere.WeightingFunction = IterativeClosestPoint3D.GaussianWeightingFunc(0.005);
      if (!icpSphere.IterateFixed(10))
        return false;

      // iterate until convergence
      if (!icpSphere.IterateUntilConverged(100, 1.0e-10))
        return false;

      // Fits whose Correspondence is below 0.66 are rejected before quality figures are computed.
      if (icpSphere.Correspondence < 0.66)
        return false;

      // Calculate additional quality registers
      var sphereCenter = icpSphere.Center;
      var quality = new double[] { 0.0, 0.0, 0.0 };
      var spheresCenterToScannPointsMaxDeviation = 0.0;
      var numValidScanPoints = 0;

      foreach (var p in boxPoints)
      {
        var distPToCenter = new Vector3D(sphereCenter, p);

        var dist = distPToCenter.Length() - radius;
        // Only points within twice the tolerance of the surface count; with radius 0.1 and
        // tolerance 0.005, a point 0.107 from the centre counts and one 0.112 away does not.
        if (Math.Abs(dist) <= 2.0 * sphereTolerance)
        {
          numValidScanPoints++;
          spheresCenterToScannPointsMaxDeviation += dist * dist;
          // The nearest sphere point lies on the ray from the centre through p at exactly the
          // radius; its per-axis offset from p feeds the quality sums.
          Point3D correspondingPointOnSphere = sphereCenter + distPToCenter.ScaleToLength(radius);
          Vector3D distPtoC = new Vector3D(p, correspondingPointOnSphere);

          quality[0] += distPtoC.X * distPtoC.X;
          quality[1] += distPtoC.Y * distPtoC.Y;
          quality[2] += distPtoC.Z * distPtoC.Z;
        }
      }

      // At least half the box points must lie in the band; integer division makes 301 points need
      // 150.
      if (numValidScanPoints < (boxPoints.Length / 2))
        return false;

      // Calculate quality registers values(RMSE)
      spheresCenterToScannPointsMaxDeviation = Math.Sqrt(spheresCenterToScannPointsMaxDeviation / numValidScanPoints);
      // spheresCenterToScannPointsMaxDeviation ends up as the RMS of the radial deviations; e.g.
      // 0.003 and 0.004 give sqrt((9+16)e-6/2) ≈ 0.0035. Each quality component is the RMS of that
      // axis's offset.
      quality[0] = Math.Sqrt(quality[0] / numValidScanPoints);
      quality[1] = Math.Sqrt(quality[1] / numValidScanPoints);
      quality[2] = Math.Sqrt(quality[2] / numValidScanPoints);

      // Return results
      result = new SphereFittingResult(false,
        sphereCenter,
        new Vector3D(quality),
        radius,
        spheresCenterToScannPointsMaxDeviation);

      return true;
    }

    /// <summary>
    /// Returns every scan point in the axis-aligned cube of side 2r around center, with no
    /// spherical filter. Null is returned for an empty cloud or an empty cube, so callers never get
    /// an empty array.
    /// </summary>
    public static Point3D[] ExtractBoxAroundPoint(IEnumerable<IMergeablePointSet> pointSets, Point3D center, double radius)
    {
      using (var cloud = new Cloud(pointSets))
      {
        if (cloud.PointCount == 0)
          return null;

        // ... pick points that could belong to the sphere ...
        var origin = new[] { center.X - radius, center.Y - radius, center.Z - radius };
        var axis1 = new[] { radius + radius, 0.0, 0.0 };
        var axis2 = new[] { 0.0, radius + radius, 0.0 };
        var axis3 = new[] { 0.0, 0.0, radius + radius };
        // The filter is created only after the empty-cloud check and disposed in finally; the
        // cloud is disposed by its using block.
        var filterByBox = SdeFactory.CreateFilterByBox(origin, axis1, axis2, axis3);

        try
        {
          var boxPointList = new List<Point3D>();
          foreach (var npArray in filterByBox.EnumeratePoints3D(cloud))
          {
            boxPointList.AddRange(npArray);
          }

          if (boxPointList.Count == 0)
            return null;

          return boxPointList.ToArray();
        }
        finally
        {
          filterByBox?.Dispose();
        }
      }
    }

    /// <inheritdoc/>
    public void RefreshSettings()
    {
      // Only the measurement is rebuilt from the existing sphere. A changed radius takes effect at
      // the next pick, while a changed target height applies at once.
      UpdateMeasurement();
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Updates the public result values.
    /// </summary>
    private void UpdateMeasurement()
    {
      // Cleared first, so a missing track or failed projection leaves no measurement.
      Measurement = null;

      if (Sphere is null)
      {
        TargetCoordinates = Point3D.Undefined;
        return;
      }

      // The target sits TargetHeightFieldValue below the centre along Z; e.g. centre z = 12.30 and
      // height 0.25 give z = 12.05, and a negative height moves it up.
      TargetCoordinates = Sphere.Center - Vector3D.ZAxis*Settings.TargetHeightFieldValue;

      var track = CurrentTrack;

      // build an eventual measurement result
      if (track != null && track.TryProject(true, TargetCoordinates, true, out var projection))
      {
        // The measurement always uses Orientation mode and the track name saved by the last
        // UpdateAsync.
        Measurement = new MeasurementViewModel(_currentTrackName, projection, true, track, MeasurementMode.Orientation);
      }
    }

    /// <summary>
    /// Tries to fit a sphere
    /// </summary>
    private static SphereFittingResult TryFitSphere(
      Point3D pickedPoint,
      Point3D[] boxPoints,
      double radius,
      bool radiusIsExact,
      double sphereTolerance)
    {
      // Save the original radius
      double originalRadius = radius;

      // The fit runs in two rounds: first on all box points, then again on the points near that
      // sphere's surface, followed by a check for points inside.
      Logger.InfoFormat("1) Fit at {0} +- {1}, SDE box has {2} scan points.",
                        pickedPoint,
                        radius,
                        boxPoints.Length);

      // ... fit a sphere to the extracted points ...
      var sphereFitting = radiusIsExact
                            ? new SphereFitting(radius, boxPoints)
                            : new SphereFitting(boxPoints);

      // We need to find the center of the sphere, try RANSAC
      if (!(radiusIsExact ? sphereFitting.AdjustWithWeightReduction(out var result) : sphereFitting.AdjustByRansac(radius, out result)))
      {
        Logger.Info("Fitting failed");
        return null;
      }
      Logger.DebugFormat("   => {0}", result);

      // ... eliminate points that are too far away from the sphere surface ...
      var center = result.Center;
      // From here radius holds the first fit's radius, which the refit below uses as its starting
      // value.
      radius = result.Radius;

      // ... check for invalid fitting results
      if (radius > 2.0 * originalRadius)
      {
        // A first fit more than twice the configured radius is rejected; e.g. configured 0.1 and
        // fitted 0.21 fails.
        Logger.Info("Fitting failed");
        return null;
      }

      // ... only pick points near the sphere surface ...
      var boxPointsNearSurface = boxPoints.Where(point => Math.Abs(point.Distance(center) - radius) < sphereTolerance).ToArray();
      // Kept points lie within the tolerance of the surface; with r = 0.1 and tolerance 0.005 they
      // lie 0.095 to 0.105 from the centre. Fewer than 10 survivors ends the fit.
      if (boxPointsNearSurface.Length < 10)
      {
        Logger.Info("Fitting failed");
        return null;    // still to many outliers
      }
      Logger.DebugFormat("2) Fit at {0} +- {1}, reduced set has {2} scan points.",
                        center,
                        radius,
                        boxPointsNearSurface.Length);

      // ... and try fitting again
      sphereFitting = radiusIsExact
                        ? new SphereFitting(radius, boxPointsNearSurface)
                        : new SphereFitting(boxPointsNearSurface);
      // The refit's result replaces the first and is what gets returned.
      if (!(radiusIsExact ? sphereFitting.AdjustWithWeightReduction(out result) : sphereFitting.AdjustByRansac(radius, out result)))
      {
        Logger.Info("Fitting failed");
        return null;
      }

      radius = result.Radius;
      center = result.Center;

      // Box points more than the tolerance inside the sphere count against it; with r = 0.1 that
      // means closer than 0.095 to the centre, and more than 3 reject the fit.
      var crashCount = boxPoints.Count(c => c.Distance(center) < radius - sphereTolerance);
      if (crashCount > 3)
      {
        Logger.DebugFormat("Fitting failed ({0} points inside)", crashCount);
        return null;
      }

      Logger.InfoFormat("   => {0}", result);
      return result;
    }

    #endregion

    #region Private fields

    /// <summary>
    /// Feature ids checked in UpdateAsync; holding either one allows the evaluation.
    /// </summary>
    private const uint BasicRegisteredPointsEvalFeature = 201;
    private const uint AdvRegisteredPointsEvalFeature = 202;

    private static readonly ILog Logger = LogManager.GetLogger("SphereHandler");
    /// <summary>
    /// Written by UpdateAsync, read by UpdateMeasurement.
    /// </summary>
    private string _currentTrackName;

    #endregion
  }
}
