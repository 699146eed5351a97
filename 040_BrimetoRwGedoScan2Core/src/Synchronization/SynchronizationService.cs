/*
 * Turns per-device scanner points into world coordinates along a B-spline track, using trolley
 * odometer, inclination and gauge readings tied to the track through synchronization points. The
 * constructor checks the inputs and picks the ordered synchronization points. It builds the
 * OdometerCorrection from them, and both the region-of-interest filter and TransformToWorld depend
 * on that object. TransformToWorld streams points and rebuilds the rail-to-world transform once
 * per scan line. It then applies a per-point along-track odometer offset and the filter to each
 * point. GetRelevantTrackSectionWithUpdatedSensorValues returns the track, with measured
 * inclination and gauge swapped in for modes that use the trolley data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Filter;
using Brimeto.Rw.Core.Interpolation.Parametric;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.IO.BinaryStreams.PreparedScans;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using Brimeto.Rw.IO.Trolley;
using log4net;

namespace Brimeto.Rw.GedoScan2.Core.Synchronization
{
    public class SynchronizationService
    {
        private static readonly ILog Logger = LogManager.GetLogger("SynchronizationService");

        /// <summary>
        /// Keyed by device ID and filled from ScanGeometry.InverseTransform(false, id);
        /// TransformToWorld applies it first, before the along-track offset and the world
        /// transform.
        /// </summary>
        private readonly IReadOnlyDictionary<int, AffineTransform3D> _transformScannerToLeftRailInnerEdge;
        private readonly IReadOnlyDictionary<int, TrolleyData> _trolleyData;
        /// <summary>
        /// One interpolator per trolley data entry, keyed like the trolley data, so
        /// TransformToWorld only accepts device IDs present in the trolley data.
        /// </summary>
        private readonly IReadOnlyDictionary<int, TrolleyDataInterpolator> _trolleyDataInterpolator;
        private readonly SynchronizationMode _mode;
        private readonly BSplineTrackWithSyncPoints _track;
        /// <summary>
        /// Spline parameter range in which scan lines are kept; scan lines that map outside [_tMin,
        /// _tMax] are dropped whole.
        /// </summary>
        private readonly double _tMin;
        private readonly double _tMax;
        private readonly RegionOfInterestScanPointFilter _filterFactory;


        /// <summary>
        /// Checks run in order, so a null trolleyData fails before the duplicate check. An empty
        /// trolleyData makes Enumerable.First throw InvalidOperationException further down.
        /// </summary>
        public SynchronizationService(ScanGeometry scanGeometry, SynchronizationMode mode, IReadOnlyDictionary<int, TrolleyData> trolleyData, BSplineTrackWithSyncPoints track, double maxSweepRegionLength, bool fillPauseRegions)
        {
            if (trolleyData == null)
            {
                throw new ArgumentNullException("trolleyData");
            }

            // Duplicates are rejected here for every trolley data set, even though only the first
            // set takes part in matching below.
            if (trolleyData.Values.Any(data => data.SynchronizationItems.Any(a => a.IsDuplicate)))
            {
                throw new ArgumentException("trolley data contains duplicate sync points");
            }

            if (track == null)
            {
                throw new ArgumentNullException("track");
            }

            if (track.SynchronizationPointCount == 0)
            {
                throw new ArgumentException("Track does not contain any synchronization points");
            }

            ScanGeometry = scanGeometry ?? throw new ArgumentNullException("scanGeometry");

            Dictionary<int, AffineTransform3D> transformScannerToTrackReference = new Dictionary<int, AffineTransform3D>(scanGeometry.NumberOfDevices);

            foreach (int idx in scanGeometry.Devices.Select(s => s.DeviceId))
            {
                // Compute scanner transformation to track reference
                transformScannerToTrackReference[idx] = ScanGeometry.InverseTransform(false, idx);
            }
            _transformScannerToLeftRailInnerEdge = transformScannerToTrackReference;

            _mode = mode;
            _trolleyData = trolleyData;
            _trolleyDataInterpolator = trolleyData.ToDictionary(kvp => kvp.Key, kvp => new TrolleyDataInterpolator(kvp.Value));

            _track = track;

            // The two track-based modes take the track's own synchronization points; every other
            // mode matches the first trolley data set against the track.
            bool useTrackSynchronizationPoints = track.Mode == SynchronizationMode.TrackBasedSynchronizationTrack
                                                 || track.Mode == SynchronizationMode.TrackBasedSynchronizationGeomDataAndTrolley;
            // Only the first entry, in dictionary enumeration order, drives synchronization and
            // the region-of-interest filter; other devices reuse that correction.
            TrolleyData trolleyDataForSynchronization = trolleyData.Values.First();
            // NOTE: The synchronization points need to be ordered to work correctly
            var trackSyncPoints = (useTrackSynchronizationPoints ? track.SynchronizationPoints : FindCommonSyncPoints(trolleyDataForSynchronization, track)).OrderBy(o => o.Odometer).ToList();
            // Only neighbours are compared, hence the sort. When two points lie within 0.001 in
            // odometer, the earlier one is removed and i steps back, so the next point is compared
            // with the kept one. Example: 10.0, 10.0005, 12.0 leaves 10.0005 and 12.0, then 12.0
            // is checked against 10.0005.
            for (var i = 1; i < trackSyncPoints.Count; i++)
            {
                var deltaOdo = Math.Abs(trackSyncPoints[i].Odometer - trackSyncPoints[i-1].Odometer);
                if (deltaOdo < 0.001)
                {
                    var msg = String.Format(CultureInfo.InvariantCulture, "Synchronization points {0} and {1} are too close to each other, delta odo={2}", trackSyncPoints[i - 1], trackSyncPoints[i], deltaOdo);
                    Logger.Warn(msg);
                    trackSyncPoints.RemoveAt(i-1);
                    i--;
                }
            }

            SynchronizationPoints = trackSyncPoints.ToArray();

            // Built from the filtered, sorted points, so removed near-duplicates never affect the
            // odometer-to-parameter mapping.
            OdometerCorrection = new OdometerCorrection(SynchronizationPoints, track);

            _filterFactory = new RegionOfInterestScanPointFilter(_track.Track.LocalTrack, ScanGeometry, trolleyDataForSynchronization, OdometerCorrection, maxSweepRegionLength, fillPauseRegions);

            // In TrolleyData mode the range spans the track's synchronization points, not the
            // filtered list. Example: points at t = 0.2, 0.5 and 0.8 keep only lines mapped to 0.2
            // through 0.8. Other modes accept the whole spline from 0 to 1.
            if (mode == SynchronizationMode.TrolleyData)
            {
                double[] parametricLocations = track.SynchronizationPoints.Select(track.GetParametricLocation).ToArray();
                _tMin = parametricLocations.Min();
                _tMax = parametricLocations.Max();
            }
            else
            {
                _tMin = 0;
                _tMax = 1;
            }
        }

        public ScanGeometry ScanGeometry { get; }

        public SynchronizationPoint[] SynchronizationPoints { get; }

        public OdometerCorrection OdometerCorrection { get; }

        public bool IsTrackReversed => OdometerCorrection.IsTrackReversed;

        /// <summary>
        /// In mode None, returns the track points unchanged. Otherwise it keeps translated trolley
        /// points that SynchronizationPoint equality finds on the track, in trolley order. A repeat
        /// is only detected once its first occurrence has already matched.
        /// </summary>
        private static SynchronizationPoint[] FindCommonSyncPoints(TrolleyData trolleyData, BSplineTrackWithSyncPoints track)
        {
            SynchronizationPoint[] sp = track.SynchronizationPoints;
            if (track.Mode == SynchronizationMode.None)
            {
                return sp;
            }

            SynchronizationPoint[] trolleySp = track.TranslateTrolleySyncItems(trolleyData.SynchronizationItems).Select(s => new SynchronizationPoint(s)).ToArray();

            List<SynchronizationPoint> commonSp = new List<SynchronizationPoint>();
            foreach (SynchronizationPoint o in trolleySp)
            {
                if (commonSp.Contains(o))
                {
                    throw new ArgumentException("Duplicate sync points: " + o);
                }
                if (sp.Contains(o))
                {
                    commonSp.Add(o);
                }
            }

            var trackSpLen = commonSp.Count;
            // No match means no odometer correction can be built, so the error lists both
            // identifier sets for diagnosis.
            if (trackSpLen == 0)
            {
                var trolleyIds = String.Join(" ", trolleySp.Select(s => s.Identifier));
                var trackIds = String.Join(" ", sp.Select(s => s.Identifier));
                throw new ArgumentException($"Found {trackSpLen} matching synchronization points in trolley / geometric file.\n" + $"Trolley[{trolleyIds}]\n" + $"Track[{trackIds}]");
            }

            return commonSp.ToArray();
        }

        /// <summary>
        /// Converts the scan points to world coordinates. Acts on the given uncorrected scan points..
        /// </summary>
        /// <param name="scanPoints">The scan points.</param>
        /// <param name="deviceId">The device ID.</param>
        /// <returns>The transformed 3D points.</returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        public IEnumerable<ScanPoint3D> TransformToWorld(IEnumerable<PreprocessedScanPoint> scanPoints, int deviceId)
        {
            // Because the method is an iterator, this check and the device lookups below run only
            // when enumeration starts, not at the call.
            if (scanPoints == null)
            {
                throw new ArgumentNullException();
            }

            // Starts at -1 so the first point triggers the per-line setup unless its own ScanLine
            // is -1.
            int currentScanLine = -1;
            TrolleyDataInterpolator interpolator = _trolleyDataInterpolator[deviceId];
            var transformSensorToDevice = _transformScannerToLeftRailInnerEdge[deviceId];

            AffineTransform3D currentRailAxisToWorldTransformation = AffineTransform3D.Undefined;
            double trolleyOdometer = double.NaN;
            bool currentTrackSectionValid = false;
            BSpline spline = _track.Track.LocalTrack.ReferenceSpline;
            DualPlaneScanPointFilter scanPointFilter = null;
            foreach (PreprocessedScanPoint preScanPoint in scanPoints)
            {
                double pointOdometer;
                // Points are expected grouped by scan line; a line number that returns after
                // another line is set up again.
                if (preScanPoint.ScanLine != currentScanLine)
                {
                    // scan-line has changed: interpolate trolley data
                    currentScanLine = preScanPoint.ScanLine;

                    interpolator.Interpolate(preScanPoint.Timestamp, out trolleyOdometer, out double currentInclination, out double currentGauge);

                    double referenceParametricPosition = OdometerCorrection.Trolley2Parametric(trolleyOdometer);
                    // An out-of-range line stops here. Its later points take the else branch below
                    // and are discarded by the validity check.
                    if (referenceParametricPosition < _tMin || referenceParametricPosition > _tMax)
                    {
                        currentTrackSectionValid = false;
                        continue;
                    }
                    else
                    {
                        currentTrackSectionValid = true;
                    }

                    Vector3D tangentRailAxis = default;
                    var xl = spline.EvaluateAtParametric(referenceParametricPosition, out tangentRailAxis);
                    // With a reversed track the tangent is flipped so the rail frame faces the
                    // trolley's direction of travel.
                    tangentRailAxis = IsTrackReversed ? -tangentRailAxis.Normalize() : +tangentRailAxis.Normalize();

                    // compute the full transformation from left-rail-inner-edge space to world space
                    currentRailAxisToWorldTransformation = ComputeLeftRailToWorldTransform(currentInclination, currentGauge, tangentRailAxis, xl);

                    // The first point of a line uses the line odometer; later points use their own
                    // timestamps, so the offset below reflects motion during the line.
                    pointOdometer = trolleyOdometer;

                    // Without a filter for this timestamp, every point of the line is accepted.
                    if (!_filterFactory.TryGetRegionOfInterestFilter(preScanPoint.Timestamp, out scanPointFilter))
                    {
                        scanPointFilter = null;
                    }
                }
                else
                {
                    // same scan-line as preceding point: skip trolley data interpolation
                    interpolator.Interpolate(preScanPoint.Timestamp, out pointOdometer);
                }

                if (!currentTrackSectionValid)
                {
                    continue;
                }

                // transform from laser-space to left-rail-inner-edge-space
                var railAxis = transformSensorToDevice * preScanPoint.Point;

                // odometer correction for the current device (if applicable, only for odometer differences)
                var diff = OdometerCorrection.RelativeSplineDifference(trolleyOdometer, pointOdometer);
                // The offset goes on Y, which ComputeLeftRailToWorldTransform turns along the
                // track tangent.
                railAxis = new Point3D(railAxis.X, railAxis.Y + diff, railAxis.Z);

                // transform full transformation from left-rail-inner-edge space to world space
                Point3D worldPos = currentRailAxisToWorldTransformation * railAxis;

                // filter valid region of interest
                if (scanPointFilter != null && !scanPointFilter.Accept(worldPos))
                {
                    continue;
                }

                yield return new ScanPoint3D(worldPos, preScanPoint.Reflection);
            }
        }

        /// <summary>
        /// Applied right to left: first shift x by -gauge/2, for example -0.7175 for gauge 1.435.
        /// Then rotate about Y by the inclination, and pitch about X by the tangent's vertical
        /// angle. Finally turn about Z by the negated horizontal angle and move onto the spline
        /// point.
        /// </summary>
        public AffineTransform3D ComputeLeftRailToWorldTransform(double inclination, double gauge, Vector3D tangent, Point3D world)
        {
            // translate to left rail space
            AffineTransform3D translation = new AffineTransform3D(new Vector3D(-gauge / 2, 0, 0));

            // compute the rail inclination rotation
            AffineTransform3D inclination_rotation = new AffineTransform3D(Matrix3D.Rotate(Vector3D.YAxis, inclination));

            // alignment of S^y to the tangent vector
            Matrix3D R_inclination = Matrix3D.Rotate(Vector3D.XAxis, tangent.VerticalAngle());
            Matrix3D R_azimuth = Matrix3D.Rotate(Vector3D.ZAxis, -tangent.HorizontalAngle());

            // translation to track reference position
            AffineTransform3D T_track_reference = new AffineTransform3D(R_azimuth * R_inclination, (Vector3D)world);
            return T_track_reference * inclination_rotation * translation;
        }

        /// <summary>
        /// Modes None and TrackBasedSynchronizationTrack return the stored track unchanged. All
        /// other modes replace inclination and gauge with the first trolley data set, aligned
        /// through OdometerCorrection.
        /// </summary>
        public BSplineTrack GetRelevantTrackSectionWithUpdatedSensorValues()
        {
            BSplineTrack result = _track.Track;

            //Usage of synchronization points is not necessary
            if (_mode == SynchronizationMode.None || _mode == SynchronizationMode.TrackBasedSynchronizationTrack)
                return result;

            TrolleyData trolleyData = _trolleyData.Values.First();

            //Exchange track array with measured sensor data for inclination and gauge
            result = SynchronizationTrackService.GetSectionWithMeasuredTrolleyData(result, trolleyData, this.OdometerCorrection);
            return result;
        }
    }
}
