/*
 * Finds a target position by fitting a plane to the scan points around a picked spot. When a track
 * is set, it also turns that position into a track measurement. UpdateAsync checks the busy flag
 * and licence, runs FitPlane on a worker thread, then re-anchors the plane where the mouse ray
 * meets it. Its finally block either clears the results or calls UpdateResults. Plane, State,
 * TargetCoordinates and Measurement are the shared results that GetGlObject and callers read
 * afterwards. PointCloud3D must be set before UpdateAsync runs, and CurrentTrack must be set
 * before a measurement can be built.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.Settings;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Brimeto.Sde;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.OpenGlObjects;
using Brimeto.Rw.Wpf.SdeViewer;
using Plane = Brimeto.Rw.Core.VectorMath.Geometry.Plane3D;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking
{
  /// <summary>
  /// Evaluates registered points by fitting a plane to the undelying point cloud.
  /// </summary>
  public class PlaneHandler : IHandler
  {
    #region Constructors and destructors

    /// <summary>
    ///   Constructor
    /// </summary>
    public PlaneHandler(PlaneMode mode)
    {
      // The mode object itself is kept, so FitPlane and GetGlObject read the current radius from
      // it on every call rather than a value fixed here.
      Settings = mode;
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Gets the parameters of the evaluation.
    /// </summary>
    public IRegisteredPointsSettingsMode Settings { get; }

    /// <summary>
    /// Gets the currently used track for retrieving measurements.
    /// </summary>
    public BSplineTrack CurrentTrack { get; set; }

    /// <summary>
    /// Gets the plane that has been fit onto the picked point and the available point cloud data.
    /// </summary>
    public Plane Plane { get; private set; }

    /// <summary>
    /// Gets the state of the evaluation process.
    /// </summary>
    public DetectionState State { get; private set; }

    /// <summary>
    /// Gets or sets the underlying point cloud data that is used for plane detection and determination of the coordinates.
    /// </summary>
    public PointCloud3DViewModel PointCloud3D { get; set; }

    /// <summary>
    /// Gets the measurement associated with the fitted plane.
    /// </summary>
    public MeasurementViewModel Measurement { get; private set; }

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
        // Only a real change raises IsBusyChanged, so setting the same value twice notifies
        // listeners once.
        if (_isBusy != value)
        {
          _isBusy = value;
          IsBusyChanged(this, EventArgs.Empty);
        }
      }
    }
    private bool _isBusy;

    #endregion

    #region Public methods

    /// <inheritdoc />
    public void RefreshSettings()
    {
      // Re-evaluates on a thread pool task that is not awaited. The last target coordinates serve
      // as the picked point and default values fill the other two arguments, and the task's result
      // is discarded.
      Task.Run(async () => await UpdateAsync(new PickingResultViewModel(TargetCoordinates, default, default), Measurement));
    }

    /// <inheritdoc />
    public async Task<bool> UpdateAsync(PickingResultViewModel? pickingResult, MeasurementViewModel measurement)
    {
      // State is reset before the guards, so a call rejected as busy or unlicensed still leaves
      // State at DetectionNotStarted.
      State = DetectionState.DetectionNotStarted;

      // IsBusy is set before the first await, so a call arriving while a fit runs returns false
      // here instead of starting a second evaluation.
      if (IsBusy || pickingResult is null)
        return false;

      // Holding either feature passes; with neither, the call returns false and earlier results
      // stay in place.
      if (!License.AppArmor.Check(BasicRegisteredPointsEvalFeature) && !License.AppArmor.Check(AdvRegisteredPointsEvalFeature))
        return false;

      IsBusy = true;

      try
      {
        // fit a plane at around the picked point ...
        var pointClouds = PointCloud3D.PointCloudModels.Select(s => s.SdePointSet).ToArray();

        // The worker lambda writes its out state into this local, which is copied to State once
        // the task has finished.
        var state = DetectionState.DetectionNotStarted;
        var plane = await Task.Run(() => FitPlane(pickingResult.Point, pointClouds, out state));
        State = state;

        // calculate the intersection of the plane with the mouse ray ...
        var mouseRay = pickingResult.MouseRay;
        // With a usable plane and ray, the plane keeps its fitted normal but is anchored at the
        // ray's hit point, which becomes the target.
        if (plane != null && !plane.IsUndefined && !mouseRay.IsUndefined)
        {
          var intersectionPoint = plane.Intersect(mouseRay);
          Plane = new Plane(intersectionPoint, plane.NormalVector);
          return false;
        }

        // ... or use the unchanged plane
        Plane = plane;
        // Without a usable ray the plane stays anchored at the pick's foot point; true is returned
        // only when no plane was fitted.
        return plane == null;
      }
      finally
      {
        // This runs on every path after IsBusy was set, so an unsuccessful fit always clears
        // TargetCoordinates and Measurement and the busy flag is always released.
        if (State != DetectionState.Success)
        {
          TargetCoordinates = Point3D.Undefined;
          Measurement = null;
        }
        else
        {
          UpdateResults(measurement);
        }
        IsBusy = false;
      }
    }

    /// <inheritdoc />
    public IOpenGlObject GetGlObject()
    {
      // The plane is drawn with the current search radius as its size argument.
      return Plane is null
               ? null
               : new PlaneOpenGl(Plane, Settings.OptionsFieldValue, 20);
    }

    /// <summary>
    /// Fits a plane within a searching radius (<see cref="IRegisteredPointsSettingsMode.OptionsFieldValue" />) onto the clouds of points.
    /// </summary>
    public Plane FitPlane(Point3D pickedPoint, IMergeablePointSet[] allPointClouds, out DetectionState state)
    {
      // construct search box ...
      var searchRadius = Settings.OptionsFieldValue;
      // The search box is an axis-aligned cube of side 2r centred on the pick; e.g. r = 0.1 at (5,
      // 2, 1) gives corner (4.9, 1.9, 0.9) and edges of 0.2.
      var origin = new[] { pickedPoint.X - searchRadius, pickedPoint.Y - searchRadius, pickedPoint.Z - searchRadius };
      var axis1 = new[] { 2 * searchRadius, 0.0, 0.0 };
      var axis2 = new[] { 0.0, 2 * searchRadius, 0.0 };
      var axis3 = new[] { 0.0, 0.0, 2 * searchRadius };

      using (var cloud = new Cloud(allPointClouds))
      using (var filterByBox = SdeFactory.CreateFilterByBox(origin, axis1, axis2, axis3))
      {
        var squaredSearchRadius = searchRadius * searchRadius;

        // The box is only a prefilter: the squared-distance test trims it to a ball, so with r =
        // 0.1 a corner point 0.17 away is dropped, and no square root is needed per point.
        var pointsInBox = filterByBox
                          .EnumeratePoints3D(cloud)
                          .SelectMany(s => s)
                          .Where(w => pickedPoint.SquaredDistance(w) <= squaredSearchRadius)
                          .ToList();

        if (pointsInBox.Count < 10)
        {
          state = DetectionState.NoPointsFound;
          return null;
        }

        // Large neighbourhoods are cut to 1000 randomly chosen points, e.g. 2500 points lose 1500.
        // The generator is unseeded, so repeated fits of the same pick can differ slightly.
        if (pointsInBox.Count > 1000)
        {
          // draw uniformly without replacement
          var rnd = new Random();
          while (pointsInBox.Count > 1000)
          {
            pointsInBox.RemoveAt(rnd.Next(pointsInBox.Count));
          }
        }

        // fit a plane to points, adjust the plane position to picked point and determine the correspondance
        if (!Plane.TryFitPlaneTo3DPoints(pointsInBox, out var plane))
        {
          state = DetectionState.FitFailed;
          return null;
        }

        // Moving the pick back along the normal by its signed distance gives its foot point on the
        // plane; that becomes the anchor, so Plane.Point later serves as the target.
        var signedDist = plane.SignedDistance(pickedPoint);
        plane = new Plane(pickedPoint - signedDist*plane.NormalVector, plane.NormalVector);

        state = DetectionState.Success;
        return plane;
      }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Updates the local and public results.
    /// </summary>
    private void UpdateResults(MeasurementViewModel measurement)
    {
      TargetCoordinates = Plane?.Point ?? Point3D.Undefined;

      var track = CurrentTrack;
      // A missing template measurement or track yields no measurement, while TargetCoordinates
      // stays set.
      if (measurement is null || track is null)
      {
        Measurement = null;
        return;
      }
      
      // build measurement
      if (track.TryProject(true, TargetCoordinates, true, out var projection))
      {
        // Track name and mode come from the passed measurement, the position from projecting the
        // target onto the current track; if projection fails the previous Measurement is kept.
        Measurement = new MeasurementViewModel(measurement.TrackName, projection, true, track, measurement.MeasurementMode);
      }
    }

    #endregion

    #region Private fields

    private const uint BasicRegisteredPointsEvalFeature = 201;
    private const uint AdvRegisteredPointsEvalFeature = 202;

    #endregion
  }
}
