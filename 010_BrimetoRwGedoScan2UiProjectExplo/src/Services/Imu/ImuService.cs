/*
 * Fits a trolley IMU trajectory to surveyed fix points and keeps the fitted track and the raw
 * "primal" track side by side. Each change to the set of local reference coordinates (preview,
 * add, remove, replace, node change) rebuilds a fresh processor from the raw IMU data in
 * LoadTrajectory. That path projects the points onto the track, checks their spacing and their
 * match with the fix-point node, inserts interpolated IMU samples at their odometers, and fits. A
 * failed fit leaves the previous processor and Track in place. Preview keeps one tentative point
 * plus a backup processor until SaveCurrent or RemovePreview resolves it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using log4net;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Devices.IMU;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Exceptions;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.FixPoints;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.LocalPoint;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.SettingsAndInfoPanel;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.IO.Trolley;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services.Imu
{
    internal class ImuService
    {
        #region Public Static Membes
        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        public const double MaxImuTrolleyOdometerDifference = 0.015;
        /// <summary>
        /// Minimum spacing between reference points, measured along local station. It is also
        /// passed as the distance argument to the projection calls in the transform methods and in
        /// EnumerateTooCloseReferencePoints.
        /// </summary>
        public const double MinRefPointLocalStationDistance = 10.0;
        #endregion
        #region Private Static Members

        private static readonly ILog Logger = LogManager.GetLogger("ImuService");

        #endregion
        /// <summary>
        /// Holds the processor whose track and reference points are currently exposed. It is
        /// replaced only when a fit succeeds or when no usable coordinates exist.
        /// </summary>
        private IMUDataProcessor _processor;
        /// <summary>
        /// Holds the processor from before a preview began, so that RemovePreview can restore it.
        /// </summary>
        private IMUDataProcessor _backupProcessor;

        private readonly ImportedRawData _rawData;
        /// <summary>
        /// Maps each point id to its local coordinate and target offset. It is the input to every
        /// refit.
        /// </summary>
        private Dictionary<string, LocalPointWithTarget> _relativeCoordinates;
        private FixPointsNodeViewModel _inputReferencePoints;

        /// <summary>
        /// Holds the imported start chainage, which is reapplied to every new processor's chainage
        /// line.
        /// </summary>
        private readonly double _startStation;

        /// <summary>
        /// Holds the id of the point added tentatively by Preview. It is null when no preview is
        /// pending.
        /// </summary>
        private string _previewPoint;

        private readonly bool _useScanGeometry;

        

        /// <summary>
        /// Holds the unfitted track built once in the constructor from the raw IMU data. It is the
        /// local frame that fitted positions are mapped to and from.
        /// </summary>
        public readonly IMUTrack PrimalTrack;

        /// <summary>
        /// Maps a point from the fitted (global) track to the primal (local) track. The point is
        /// projected onto Track, and its lateral and height offset from the centre is measured. The
        /// same offset is then applied at the same parametric spline location on PrimalTrack. Any
        /// failure or exception yields false and a default point.
        /// </summary>
        public bool TryTransformToLocal(Point3D globalPoint, out Point3D localPoint)
        {
            try
            {
                var primalTrack = PrimalTrack;
                if (!Track.TryProjectAndExtrapolate(true, globalPoint, true, MinRefPointLocalStationDistance,
                    out var projection))
                {
                    localPoint = default(Point3D);
                    return false;
                }

                var offset = projection.MeasureOffsetToCenter(true, true);
                var trackPt = primalTrack.ExtrapolateAtParametric(projection.ParametricSplineLocation);
                localPoint = trackPt.TransformPointFromCenter(offset.Lateral, offset.Height, true, true);
                return true;
            }
            catch
            {
                localPoint = default(Point3D);
                return false;
            }
        }
        /// <summary>
        /// Mirrors TryTransformToLocal. The point is projected onto PrimalTrack, and its centre
        /// offset is reapplied at the same parametric location on the fitted Track. Because both
        /// tracks share parametric locations, a local-to-global-to-local round trip lands at the
        /// same spline parameter.
        /// </summary>
        public bool TryTransformToGlobal(Point3D localPoint, out Point3D globalPoint)
        {
            try
            {
                var primalTrack = PrimalTrack;
                var track = Track;
                if (!primalTrack.TryProjectAndExtrapolate(true, localPoint, true, MinRefPointLocalStationDistance,
                    out var projection))
                {
                    globalPoint = default(Point3D);
                    return false;
                }

                var offset = projection.MeasureOffsetToCenter(true, true);
                var trackPt = track.ExtrapolateAtParametric(projection.ParametricSplineLocation);
                globalPoint = trackPt.TransformPointFromCenter(offset.Lateral, offset.Height, true, true);
                return true;
            }
            catch
            {
                globalPoint = default(Point3D);
                return false;
            }
        }

        /// <summary>
        /// Both properties are null before any processor exists. Statistics takes only the first
        /// entry of the processor's statistics, or null if there are none.
        /// </summary>
        public List<DistantReferencePoint> ReferencePoints => _processor?.ReferencePoints;
        public IMUStatistics Statistics => _processor?.Statistics.FirstOrDefault();

        /// <summary>
        /// No need to create an IMU Track more than once. Inside an <see cref="ImuService"/> the track is constant. Only the ChainageZero will change.
        /// </summary>
        public IMUTrack Track { get; private set; }
        public MeasuredImuPoint[] PointsOfInterest => _processor?.MeasuredPoints;

        /// <summary>
        /// The setter assigns only when the value differs by Equals, so assigning an equal node
        /// keeps the existing instance.
        /// </summary>
        public FixPointsNodeViewModel InputReferencePointList
        {
            get { return _inputReferencePoints; }
            private set
            {
                if (_inputReferencePoints == null || !_inputReferencePoints.Equals(value))
                {
                    _inputReferencePoints = value;
                }
            }
        }
        /// <summary>
        /// Returns a new dictionary, so callers can add or remove entries without changing the
        /// service's point set.
        /// </summary>
        public Dictionary<string, LocalPointWithTarget> GetRelativeCoordinates()
        {
            return new Dictionary<string, LocalPointWithTarget>(_relativeCoordinates);
        }
        /// <summary>
        /// Builds an unfitted trajectory from the raw IMU samples; no positions are attached
        /// (Point3D.Undefined). The chainage start comes straight from the raw data, so this method
        /// does not depend on _startStation being set.
        /// </summary>
        public IMUTrack GetPrimalTrack()
        {
            List<TrolleyIMUDataPoint> dataPoints = new List<TrolleyIMUDataPoint>();
            foreach (var imuDataPt in _rawData.IMUData.ImuData)
            {
                dataPoints.Add(new TrolleyIMUDataPoint(imuDataPt, Point3D.Undefined));
            }

            // A static setting shared by every IMUDataProcessor. It is written from app settings
            // before each PreviewTrajectory call so the track point spacing follows the current
            // configuration.
            IMUDataProcessor.IMUTrackPointMinDistance = AppSettings.Default.TrackMinDistanceIms;
            IMUDataProcessor processor =
                IMUDataProcessor.PreviewTrajectory(dataPoints, _rawData.IMUData.MLine, _rawData.IMUData.ReferenceGauge, _rawData.IMUData.BaseCant);
            processor.IMUTrack.ChainageLine.SetStartChainage(_rawData.IMUData.Chainage);
            return processor.IMUTrack;
        }
        public string CurrentPoint => _previewPoint;

        #region Instance CRUD
        /// <summary>
        /// Shared instance that is replaced wholesale by Initialize. Any previous service and its
        /// preview state are dropped.
        /// </summary>
        public static ImuService Instance;
        public static void Initialize(FixPointsNodeViewModel fixPoints, ImportedRawData prepData, Dictionary<string, LocalPointWithTarget> localCoordinates, bool useScanGeometry = true)
        {
            // The caller's local coordinates are copied into a new dictionary, so later edits
            // inside the service do not reach the caller's dictionary. A null argument gives an
            // empty set.
            var storage = new Dictionary<string, LocalPointWithTarget>();

            if (localCoordinates != null)
            {
                foreach (var lpnp in localCoordinates)
                {
                    storage.Add(lpnp.Key, lpnp.Value);
                }
            }
            Instance = new ImuService(fixPoints, prepData, storage, useScanGeometry);
        }
        #endregion
        /// <summary>
        /// Order matters here. _rawData and _startStation must be set before GetPrimalTrack and
        /// LoadTrajectory run. _useScanGeometry must be assigned before LoadTrajectory, which picks
        /// the projection method from it. A null prepData throws when Chainage is read.
        /// </summary>
        public ImuService(FixPointsNodeViewModel fixPoints, ImportedRawData prepData, Dictionary<string, LocalPointWithTarget> relativeCoordinates, bool useScanGeometry = true)
        {
            InputReferencePointList = fixPoints;

            _rawData = prepData;
            _relativeCoordinates = relativeCoordinates ?? new Dictionary<string, LocalPointWithTarget>();
            _startStation = prepData.IMUData.Chainage;
            

            PrimalTrack = GetPrimalTrack();
            _useScanGeometry = useScanGeometry;

            LoadTrajectory();
        }
        
        #region Preview Mode
        /// <summary>
        /// Adds pointId tentatively and refits. On the first preview the current processor is saved
        /// as the backup. On later previews the previous tentative point is removed first, and the
        /// old backup is kept, so RemovePreview always returns to the state before previewing
        /// began.
        /// </summary>
        public PointSelectionStatus Preview(string pointId, LocalPointWithTarget coordinate)
        {
            if (!string.IsNullOrEmpty(_previewPoint))
            {
                _relativeCoordinates.Remove(_previewPoint);
            }
            else
            {
                _backupProcessor = _processor;
            }

            // An id that is already a committed point is rejected without a refit, and no preview
            // stays pending.
            if (_relativeCoordinates.ContainsKey(pointId))
            {
                _previewPoint = null;
                RestoreBackupProcessor();
                return PointSelectionStatus.PointAlreadyInList;
            }

            _previewPoint = pointId;
            ImuFitStatus status = AddPoint(pointId, coordinate);
            // With fewer than two coordinates any fit status counts as valid. For example, the
            // first point ever added returns ValidPoint even if the fit did not succeed, and it
            // stays in the dictionary as the preview.
            if (status == ImuFitStatus.Successful || _relativeCoordinates.Count < 2)
            {
                return PointSelectionStatus.ValidPoint;
            }

            // A rejected point is taken out again, and the processor from before previewing began
            // is restored.
            _relativeCoordinates.Remove(pointId);
            _previewPoint = null;
            RestoreBackupProcessor();
            if (status == ImuFitStatus.PointsToClose)
            {
                return PointSelectionStatus.PointsToClose;
            }

            return PointSelectionStatus.FitFailed;
        }
        /// <summary>
        /// Replaces the whole coordinate set with the caller's dictionary instance, not a copy, and
        /// refits. On any non-successful status both the dictionary and the processor are put back.
        /// </summary>
        public bool TryFitPointList(Dictionary<string, LocalPointWithTarget> points)
        {
            var backupProcessor = _processor;
            var backupTrack = Track;
            Dictionary<string, LocalPointWithTarget> backup = _relativeCoordinates;
            _relativeCoordinates = points;
            ImuFitStatus status = LoadTrajectory();
            if (status == ImuFitStatus.Successful)
            {
                return true;
            }

            _processor = backupProcessor;
            Track = backupTrack;
            _relativeCoordinates = backup;
            return false;
        }
        /// <summary>
        /// Does nothing unless both a preview id and a backup exist. It removes the tentative point
        /// and restores the backup processor and its track.
        /// </summary>
        public void RemovePreview()
        {
            if (_previewPoint is null || _backupProcessor is null)
            {
                return;
            }
            _relativeCoordinates.Remove(_previewPoint);
            RestoreBackupProcessor();
        }

        private void RestoreBackupProcessor()
        {
            if (_backupProcessor is null)
            {
                return;
            }
            _processor = _backupProcessor;
            Track = _processor.IMUTrack;
            _backupProcessor = null;
        }
        /// <summary>
        /// Commits the pending preview by forgetting its id and the backup, so the tentative point
        /// stays in the set.
        /// </summary>
        public void SaveCurrent()
        {
            _previewPoint = null;
            _backupProcessor = null;
        }
        #endregion
        #region Add - Remove Points
        /// <summary>
        /// The fit status is ignored. If the id was being previewed, it becomes a committed point.
        /// </summary>
        public void Add(string pointId, LocalPointWithTarget coordinate)
        {
            AddPoint(pointId, coordinate);
            if (_previewPoint == pointId)
            {
                _previewPoint = null;
            }
        }

        /// <summary>
        /// Stops early once the set is empty. The refit then takes the no-coordinates path and
        /// exposes an unfitted track.
        /// </summary>
        public void Remove(IEnumerable<string> pointIds)
        {
            foreach (var key in pointIds)
            {
                _relativeCoordinates.Remove(key);
                if (_relativeCoordinates.Count == 0)
                {
                    break;
                }
            }
            LoadTrajectory();
        }
        /// <summary>
        /// Removing first lets an existing id be overwritten; Dictionary.Add alone would throw on a
        /// duplicate key.
        /// </summary>
        private ImuFitStatus AddPoint(string pointId, LocalPointWithTarget coordinate)
        {
            _relativeCoordinates.Remove(pointId);
            _relativeCoordinates.Add(pointId, coordinate);
            return LoadTrajectory();
        }
        /// <summary>
        /// Drops all points and exposes a freshly built, unfitted processor and track.
        /// </summary>
        public void Clear()
        {
            _relativeCoordinates.Clear();
            _processor = GetNewImuDataProcessor();
            Track = _processor.IMUTrack;
        }

        #endregion

        /// <summary>
        /// The preview is dropped before the key check, so a pending tentative point cannot cause
        /// the new node to be rejected. Every committed id must exist in the new node; otherwise
        /// the method throws and the old node stays.
        /// </summary>
        public ImuFitStatus ChangeFixPointNode(FixPointsNodeViewModel newNode)
        {
            if (newNode is null)
            {
                return ImuFitStatus.NoData;
            }
            
            this.RemovePreview();

            if (_relativeCoordinates.Keys.Any(key => !newNode.ReferencePoints.ContainsKey(key)))
            {
                throw new InvalidOperationException(
                    "The given fix point node does not have all the keys currently within the reference point list");
            }
            InputReferencePointList = newNode;
            if (ReferencePoints.Count == 0)
            {
                return ImuFitStatus.NoData;
            }
            
            return LoadTrajectory();
        }
        /// <summary>
        /// Rebuilds a processor from raw data, turns the current points into reference points with
        /// or without scanner geometry, and fits. Only a successful fit, or the no-coordinates
        /// case, replaces _processor and Track. Every other status leaves the previous fit exposed.
        /// </summary>
        private ImuFitStatus LoadTrajectory()
        {
            if (_rawData?.IMUData == null)
            {
                return ImuFitStatus.NoData;
            }

            var newProcessor = GetNewImuDataProcessor();
            if(newProcessor == null)
            {
                Logger.Error($"Unable to create preview trajectory. Some IMU data may be missing.");
                Dialogs.Show(Localizer.Get("SynchronizationSettingsDialog/IMUDataMissingError"), Localizer.Get("SynchronizationSettingsDialog/IMUDataMissingErrorHeader"), System.Windows.MessageBoxImage.Error, null);
                return ImuFitStatus.NoData;
            }
            

            // A single undefined coordinate makes the whole set unusable. The track is still
            // exposed without reference matching.
            if (_relativeCoordinates == null || _relativeCoordinates.Count == 0 || _relativeCoordinates.Any(r => r.Value.IsUndefined))
            {
                //set Processor to the new processor containing the track but not the reference matching. (the NoCoordinates signals this)
                _processor = newProcessor;
                Track = newProcessor.IMUTrack;
                return ImuFitStatus.NoCoordinates;
            }

            Logger.Info($"Updating Trajectory with {_relativeCoordinates.Count} reference points");

            ImuFitStatus status;
            List<DistantReferencePoint> referencePoints;
            if(_useScanGeometry)
            {
                // The reference points are built on newProcessor, whose IMU data
                // GetMatchingIMUData extends with interpolated samples before UpdateTrajectory
                // runs.
                status = CreateReferencePointsWithScannerGeometry(newProcessor, out referencePoints);
            }
            else
            {
                status = CreateReferencePointsWithoutScannerGeometry(newProcessor, out referencePoints);
            }
            if (status != ImuFitStatus.Successful)
            {
                return status;
            }

            try
            {
                newProcessor.UpdateTrajectory(referencePoints);
            }
            catch (InvalidPointException ie)
            {

                Logger.Error($"Invalid Point exception: {ie.Message}");
                return ImuFitStatus.Failed;
            }
            catch (Exception e)
            {
                Logger.Error($"{e.GetType().Name}: {e.Message}");
                return ImuFitStatus.Failed;
            }

            // Set again after the fit so that the track that becomes Track starts at the imported
            // station, as the unfitted track from GetNewImuDataProcessor does.
            newProcessor.IMUTrack.ChainageLine.SetStartChainage(_startStation);
            _processor = newProcessor;
            this.Track = _processor.IMUTrack;

            foreach (var refPoint in referencePoints)
            {
                var leftRailBase = refPoint.GetWorldLeftRailInnerEdge();
                // Invariant formatting keeps the decimal separator a dot in the log regardless of
                // the UI culture.
                Logger.InfoFormat(NumberFormatInfo.InvariantInfo, "{0} leftRailBase {1:F3};{2:F3};{3:F3}", refPoint, leftRailBase.X, leftRailBase.Y, leftRailBase.Z);
            }
            Logger.Info("Finished");
            return ImuFitStatus.Successful;
        }

        /// <summary>
        /// Projects each local coordinate onto the unfitted IMU track and then applies the spacing
        /// and id/station checks. Each reference point gets the target's lateral and height offset,
        /// a zero station offset, and the world point from the fix-point node with the same id.
        /// </summary>
        private ImuFitStatus CreateReferencePointsWithoutScannerGeometry(IMUDataProcessor newProcessor, out List<DistantReferencePoint> referencePoints)
        {
            referencePoints = null;
            Dictionary<string, ILocalTrackInfo> trackProjections = _relativeCoordinates.ToDictionary(l => l.Key, l => (ILocalTrackInfo)newProcessor.IMUTrack.Project(true, l.Value.Coordinate, true)); 

            if(!VerifyFixPointDistance(trackProjections))
            {
                return ImuFitStatus.PointsToClose;
            }
            if (!CompareDictionaries(trackProjections, InputReferencePointList.ReferencePoints))
            {
                return ImuFitStatus.GlobalLocalMismatch;
            }
            var matchedTrolleyIMUData = GetMatchingIMUData(trackProjections, newProcessor);

            referencePoints = new List<DistantReferencePoint>();
            foreach (var (pointId, relativeCoordinates) in _relativeCoordinates)
            {
                var worldRefPoint = InputReferencePointList.ReferencePoints[pointId];
                referencePoints.Add(new DistantReferencePoint(pointId, matchedTrolleyIMUData[pointId], relativeCoordinates.TargetOffset.Lateral, 0d, relativeCoordinates.TargetOffset.Height, worldRefPoint));
            }
            return ImuFitStatus.Successful;
        }
        /// <summary>
        /// Same flow as the variant without scanner geometry, but projection uses the scanner's
        /// local track plane, and offsets come from the projection result. Any point that fails to
        /// project aborts with Failed before the spacing check.
        /// </summary>
        private ImuFitStatus CreateReferencePointsWithScannerGeometry(IMUDataProcessor newProcessor, out List<DistantReferencePoint> referencePoints)
        {
            referencePoints = null;
            var projectionSuccess = TryProjectLocalRefPoints(newProcessor, _relativeCoordinates, out var refPointsProjected);
            if (!projectionSuccess)
            {
                return ImuFitStatus.Failed;
            }
            if (!VerifyFixPointDistance(refPointsProjected))
            {
                return ImuFitStatus.PointsToClose;
            }
            referencePoints = ConstructDistantRefPoint(refPointsProjected, InputReferencePointList.ReferencePoints, newProcessor);
            if (referencePoints == null)
            {
                return ImuFitStatus.GlobalLocalMismatch;
            }
            return ImuFitStatus.Successful;
        }
        /// <summary>
        /// Builds a fresh processor from raw IMU data, anchored at _startStation, for each refit.
        /// </summary>
        private IMUDataProcessor GetNewImuDataProcessor()
        {
            var dataPoints = new List<TrolleyIMUDataPoint>();
            foreach (var imuDataPt in _rawData.IMUData.ImuData)
            {
                dataPoints.Add(new TrolleyIMUDataPoint(imuDataPt, Point3D.Undefined));
            }

            IMUDataProcessor.IMUTrackPointMinDistance = AppSettings.Default.TrackMinDistanceIms;
            IMUDataProcessor processor =
                IMUDataProcessor.PreviewTrajectory(dataPoints, _rawData.IMUData.MLine, _rawData.IMUData.ReferenceGauge, _rawData.IMUData.BaseCant);
            processor.IMUTrack.ChainageLine.SetStartChainage(_startStation);
            return processor;
        }

        /// <summary>
        /// Uses the scanner device with the lowest id as the reference for the local track plane.
        /// It stops at the first point that cannot be projected, so refPointsProjected may then
        /// hold only some of the points.
        /// </summary>
        private bool TryProjectLocalRefPoints(IMUDataProcessor processor, Dictionary<string, LocalPointWithTarget> relativeCoordinates, out Dictionary<string, ILocalTrackPlaneProjectionResult> refPointsProjected)
        {
            var track = processor.IMUTrack;
            var scanner = _rawData.Scanner;
            var trackSide = track.FixedSide;
            var firstDeviceId = scanner.Devices.Select(s => s.DeviceId).Min();
            var projection = new Brimeto.Rw.Core.Track.Projections.LocalTrackPlaneProjection(track.LocalTrack, scanner, trackSide, firstDeviceId);
            refPointsProjected = new Dictionary<string, ILocalTrackPlaneProjectionResult>();
            foreach (var (ptId, reference) in relativeCoordinates)
            {
                var refPointInner = reference.Coordinate;
                if (!projection.TryProject(refPointInner, out var refPointProjected))
                {
                    Logger.Warn($"Failed to project point {ptId} onto local track");
                    return false;
                }

                refPointsProjected.Add(ptId, refPointProjected);
                Logger.InfoFormat(NumberFormatInfo.InvariantInfo, "{0,-10} ScanPoint {1} ImuLRIE {2} t={3:F6}", ptId, refPointInner, refPointProjected.LeftRailAtInnerEdge, refPointProjected.ParametricSplineLocation);
            }
            return true;
        }

        /// <summary>
        /// Returns null, which callers read as a global/local mismatch, when an id is missing from
        /// the fix points or two points share a station. Otherwise each point gets lateral, station
        /// and height offsets measured for the track's fixed side.
        /// </summary>
        private static List<DistantReferencePoint> ConstructDistantRefPoint(Dictionary<string, ILocalTrackPlaneProjectionResult> trackProjections, Dictionary<string, Point3D> refPoints, IMUDataProcessor processor)
        {
            var projections = trackProjections.ToDictionary(t => t.Key, t => (ILocalTrackInfo)t.Value);
            if (!CompareDictionaries(projections, refPoints))
            {
                return null;
            }
            var imuDataPtsOfInterest = GetMatchingIMUData(projections, processor);

            var distantRefPoints = new List<DistantReferencePoint>();

            foreach (var (ptId, imuDataPoi) in imuDataPtsOfInterest)
            {
                var coords = trackProjections[ptId].MeasureOffsetForImuDataProcessor(processor.IMUTrack.FixedSide);
                var refPoint = refPoints[ptId];
                var distantRefPoint = new DistantReferencePoint(ptId, imuDataPoi, coords.Lateral,
                    coords.Station, coords.Height, refPoint);
                distantRefPoints.Add(distantRefPoint);
            };
            return distantRefPoints;
        }
        /// <summary>
        /// Finds, for each projected point, an IMU sample interpolated at the point's odometer, and
        /// inserts it into the list returned by processor.Data. Points are handled in order of
        /// parametric location, and the list index is looked up again after every insertion.
        /// LinearForwardTrajectory is run once on the list after all insertions.
        /// </summary>
        private static Dictionary<string, TrolleyIMUDataPoint>
            GetMatchingIMUData(Dictionary<string, ILocalTrackInfo> trackProjections, IMUDataProcessor processor)
        {
            var imuData = processor.Data;
            
            // +1 when the odometer grows from first to last sample, and -1 when it shrinks. It is
            // used to decide on which side of the returned sample the target lies.
            var sign = Math.Sign(imuData[^1].UnmodifiedOdometer - imuData[0].UnmodifiedOdometer);
            var count = trackProjections.Count;
            var odo = new List<double>(count);
            var pids = new List<string>(count);
            foreach (var (ptId, projection) in trackProjections.OrderBy(o => o.Value.ParametricSplineLocation))
            {
                double t = projection.ParametricSplineLocation;
                double imuOdometer = processor.IMUTrack.ConvertParametricLocationToOdometer(t);
                Logger.DebugFormat("{0,10} Convert parametric t={1:F6} to imu odometer={2:F3}m", ptId, t, imuOdometer);
                pids.Add(ptId);
                odo.Add(imuOdometer);
            }
            var points = IMUTrajectory.GetPointsOfInterestByOdometer(imuData, odo.ToArray());
            var result = new Dictionary<string, TrolleyIMUDataPoint>();
            for (int i = 0; i < points.Length; i++)
            {
                var projection = trackProjections[pids[i]];
                var ind = imuData.IndexOf(points[i]);
                var desiredOdometer = odo[i];
                // With sign +1, take a target at 45.3 and a returned sample at 45.0. Since 45.0 <
                // 45.3, ind moves one up, and the pair becomes the 45.0 sample and the one after
                // it.
                if (sign * points[i].UnmodifiedOdometer < sign * desiredOdometer)
                {
                    //target point is further along the odometer direction than the corresponding imu data point
                    ind += 1;
                }

                var insertIndex = ind;
                // A target past the last sample would index one beyond the list, so it is clamped
                // to the last sample.
                if (ind == imuData.Count)
                {
                    //Edge case where the reference point is located beyond the end of the measured IMU data points.
                    ind -= 1;
                }
                // At ind 0 the first two samples are used, so the interpolation below also
                // extrapolates for targets before the start.
                var leftMatchedPoint = ind > 0 ? imuData[ind - 1] : imuData[0];
                var rightMatchedPoint = ind > 0 ? imuData[ind] : imuData[1];

                // Modified odometer and timestamp are interpolated linearly on the unmodified
                // odometer. For example, with neighbours at 45.0 and 45.5 (times 10 and 11), a
                // target at 45.3 gets time 10.6. The direction vectors come from the track
                // projection, not from the IMU samples.
                var interpolatedModifiedOdometer = Brimeto.Rw.Core.Interpolation.Functions.LinearInterpolation.Interpolate(desiredOdometer,
                    leftMatchedPoint.UnmodifiedOdometer, rightMatchedPoint.UnmodifiedOdometer,
                    leftMatchedPoint.ModifiedOdometer, rightMatchedPoint.ModifiedOdometer);
                var interpolatedTimestamp = Brimeto.Rw.Core.Interpolation.Functions.LinearInterpolation.Interpolate(desiredOdometer,
                    leftMatchedPoint.UnmodifiedOdometer, rightMatchedPoint.UnmodifiedOdometer,
                    leftMatchedPoint.TimeStamp, rightMatchedPoint.TimeStamp);

                var intpoldData = new TrolleyIMUDataPoint(interpolatedTimestamp, desiredOdometer, interpolatedModifiedOdometer,
                    points[i].Gauge, projection.DirectionForward, projection.DirectionRight, projection.DirectionUpwards,
                    Point3D.Undefined);

                result.Add(pids[i], intpoldData);
                imuData.Insert(insertIndex, intpoldData);
            }
            IMUTrajectory.LinearForwardTrajectory(imuData);
            return result;
        }
        /// <summary>
        /// Returns false if any id has no absolute coordinate, or if two points lie within 0.001 of
        /// the same local station. Stations 12.0004 and 12.0009, for example, count as the same.
        /// Each point is compared with all others.
        /// </summary>
        private static bool CompareDictionaries(Dictionary<string, ILocalTrackInfo> relativeCoordinates, Dictionary<string, Point3D> absoluteCoordinates)
        {
            foreach (var (ptNo, imuInfo) in relativeCoordinates)
            {
                if (!absoluteCoordinates.ContainsKey(ptNo))
                {
                    return false;
                }
                var localStation = imuInfo.LocalStation;
                var otherPointsWithSameStation = relativeCoordinates.Where(w => w.Key != ptNo).Select(s => s.Value)
                    .Where(c => Math.Abs(c.LocalStation - localStation) < 0.001).Count();
                if (otherPointsWithSameStation > 0)
                {
                    return false;
                }
            }

            return true;
        }
        private static bool VerifyFixPointDistance(Dictionary<string, ILocalTrackPlaneProjectionResult> projectedPoints)
        {
            return VerifyFixPointDistance(projectedPoints.Select(s => new KeyValuePair<string, ILocalTrackInfo>(s.Key, s.Value)));
        }
        /// <summary>
        /// Sorts by local station and requires each gap between neighbours to be at least
        /// MinRefPointLocalStationDistance. Starting from double.MinValue lets the first point
        /// pass. Stations 5, 14 and 30 fail at the 9-unit gap between 5 and 14, and an empty or
        /// single-point set passes.
        /// </summary>
        private static bool VerifyFixPointDistance(IEnumerable<KeyValuePair<string, ILocalTrackInfo>> projectedPoints)
        {
            string prevPt = null;
            double prevStation = double.MinValue;

            foreach (var (ptId, projection) in projectedPoints.OrderBy(o => o.Value.LocalStation))
            {
                if (projection.LocalStation - prevStation < MinRefPointLocalStationDistance)
                {
                    Logger.Error($"Points are to close to each other to reconstruct meaningful trajectory. Points are {prevPt}, {ptId}");
                    return false;
                }
                prevPt = ptId;
                prevStation = projection.LocalStation;
            }
            return true;
        }

        /// <summary>
        /// Lazily yields ids of current points whose local station lies within
        /// MinRefPointLocalStationDistance of x, inclusive. A gap of exactly 10 is listed here
        /// although VerifyFixPointDistance accepts it. Being an iterator, the
        /// InvalidOperationException without scan geometry is raised only when enumeration starts.
        /// Points or an x that cannot be projected are skipped.
        /// </summary>
        public IEnumerable<string> EnumerateTooCloseReferencePoints(Brimeto.Rw.Core.Track.Projections.LocalTrackPlaneProjection ltpProjection, Point3D x)
        {
            if (this.PrimalTrack is null)
            {
                yield break;
            }

            if (!this._useScanGeometry)
            {
                throw new InvalidOperationException();
            }

            if (!ltpProjection.TryProject(x, out var xProjection))
            {
                yield break;
            }

            foreach (var (key, value) in _relativeCoordinates)
            {
                var coordinate = value.Coordinate;
                if (!ltpProjection.TryProject(coordinate, out var projection))
                {
                    continue;
                }

                if (Math.Abs(xProjection.LocalStation - projection.LocalStation) <= MinRefPointLocalStationDistance)
                {
                    yield return key;
                }
            }
        }

        /// <summary>
        /// A pending preview point is discarded and the trajectory refitted before merging, so only
        /// committed points shape the result. The primal track with synchronization points is
        /// always built. It is returned as-is when no reference points exist; otherwise it is
        /// combined with the current processor's fit.
        /// </summary>
        public BSplineTrackWithSyncPoints MergeImuTrackWithSyncPoints(TrolleyData trolleyData)
        {
            if (this._previewPoint is not null)
            {
                this._relativeCoordinates.Remove(this._previewPoint);
                this._previewPoint = null;
                this.LoadTrajectory();
            }
            BSplineTrackWithSyncPoints primalTrackWithSyncPoints = ImuSynchronizationUtilities.ConstructPrimitiveTrackWithSyncPoints(PrimalTrack, trolleyData);

            if (this.ReferencePoints == null || this.ReferencePoints.Count == 0)
            {
                return primalTrackWithSyncPoints;
            }
            return ImuSynchronizationUtilities.CreateBSplineTrackWithReferencePoints(primalTrackWithSyncPoints, PrimalTrack,
                this._processor);
        }
    }
}
