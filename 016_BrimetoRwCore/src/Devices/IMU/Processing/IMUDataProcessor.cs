/*
 * Turns raw trolley IMU samples into a corrected trajectory. The public constructors copy the
 * samples into Data and run IMUPreprocessor to find measurement points, reference points and
 * levelings. CreateMainOutput then runs IMUMainProcessor, builds IMUTrack and fills one
 * IMUStatistics per gap between reference points. The multi-line PreviewTrajectory processes each
 * line on its own first, then merges their points and corrected data into one shared preprocessing
 * result and runs the main step again over the whole recording. UpdateTrajectory later adds
 * reference points to that shared preprocessing state and reprocesses. RemoveInvalidTriggerSignals
 * checks trigger timestamps against the recording span, pause intervals and sampling gaps in Data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Devices.IMU.Legacy;
using Brimeto.Rw.Core.Devices.IMU.Legacy.Internal;
using Brimeto.Rw.Core.Devices.IMU.Merge;
using Brimeto.Rw.Core.Intervals;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.IMU.Processing
{
    public class IMUDataProcessor : IImuProcessingResult
    {
        #region Static members

        // Minimim distance in meters between to plotted IMU poins
        public static double IMUTrackPointMinDistance { get; set; }
        public static double MaxPauseLevelingAngle { get; set; }

        static IMUDataProcessor()
        {
            // Passed to IMUTrack.Create as the minimum point spacing on every track build in this
            // class.
            IMUTrackPointMinDistance = 1;
            MaxPauseLevelingAngle = 0.3141592653589793;
        }

        /// <summary>
        /// Joins all sample sequences in list order into one list and processes it in one pass with
        /// a default task list, so only CallibrateYaw is on.
        /// </summary>
        public static IMUDataProcessor CreateWithCombinedData(IList<IEnumerable<TrolleyIMUDataPoint>> data,
            IList<IMUMeasurementLineInfo> measurements, List<IMUReferencePointInfo> usedReferencePoints,
            double referenceGauge, double cantBase)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            var combinedList = new List<TrolleyIMUDataPoint>();

            foreach (var list in data)
            {
                combinedList.AddRange(list);
            }

            return new IMUDataProcessor(combinedList, measurements, usedReferencePoints, new ProcessingTaskList(),
                referenceGauge, cantBase);
        }

        /// <summary>
        /// Processes a single line with rotation and odometer scaling on and no reference points,
        /// so FixpointsNeeded returns false for its task list.
        /// </summary>
        public static IMUDataProcessor PreviewTrajectory(IEnumerable<TrolleyIMUDataPoint> rawIMUData,
            IMUMeasurementLineInfo measurement, double referenceGauge, double baseCant)
        {
            var taskList = new ProcessingTaskList {RotateTrajectory = true, ScaleOdometer = true};
            return new IMUDataProcessor(rawIMUData, new List<IMUMeasurementLineInfo> {measurement}, null, taskList,
                referenceGauge, baseCant);
        }

        /// <summary>
        /// Pairs rawIMUData[i] with measurements[i], so rawIMUData needs at least as many entries
        /// as measurements or the indexer throws.
        /// </summary>
        public static IMUDataProcessor PreviewTrajectory(IList<IEnumerable<TrolleyIMUDataPoint>> rawIMUData,
            IList<IMUMeasurementLineInfo> measurements, double referenceGauge, double baseCant)
        {
            if (rawIMUData == null)
            {
                throw new ArgumentNullException(nameof(rawIMUData));
            }

            if (measurements == null)
            {
                throw new ArgumentNullException(nameof(measurements));
            }

            var imuDataProcessors = new List<IMUDataProcessor>();

            for (int i = 0; i < measurements.Count; i++)
            {
                // Each line gets its own task list, so progress, cancel state and flags set while
                // processing one line do not carry over to the next.
                var taskList = new ProcessingTaskList {RotateTrajectory = true, ScaleOdometer = true};
                imuDataProcessors.Add(
                    new IMUDataProcessor(rawIMUData[i], new List<IMUMeasurementLineInfo> {measurements[i]}, null,
                        taskList, referenceGauge, baseCant));
            }

            var points = imuDataProcessors.SelectMany(p => p.MeasuredPoints).ToList();
            var removedPoints = imuDataProcessors.SelectMany(p => p._preprocessingInfo.PointsRemoved).ToList();
            // Built from the measured points of all lines and then applied to the per-line Data
            // lists, which are flattened below as the input of the combined pass.
            var relativeTrajectory = new RelativeTrajectory(points);
            var preprocessedData = imuDataProcessors.Select(p => p.Data).ToList();
            relativeTrajectory.ApplyCorrections(preprocessedData);
            var levelings = imuDataProcessors.SelectMany(p => p._preprocessingInfo.LevelingList).ToArray();
            // Plain mean of the per-line rates; two lines at 100 Hz and 200 Hz give 150.
            var frequency = imuDataProcessors.Sum(p => p._preprocessingInfo.DataFrequency) / imuDataProcessors.Count;
            // The reference point list starts empty, so CreateMainOutput adds only the
            // whole-recording statistics at index -1. LineInfo.Count can never equal -1, so no
            // per-line statistics follow.
            var preprocessingInfo =
                new IMUPreprocessingInfo(points, removedPoints, null, levelings, frequency,
                    new List<DistantReferencePoint>());
            var taskList2 = new ProcessingTaskList
            {
                AccelerometerPreprocessing = true,
                CallibrateRollPitch = true,
                CallibrateYaw = true,
                RemoveReverseDirveRegions = true,
                RotateTrajectory = true,
                TransformOdometer = true,
                ScaleOdometer = true
            };
            // The private constructor does not run any processing, so CreateMainOutput has to be
            // called on the next line.
            var imuData =
                new IMUDataProcessor(preprocessedData.SelectMany(p => p), preprocessingInfo, taskList2, referenceGauge,
                    baseCant);
            imuData.CreateMainOutput();

            return imuData;
        }

        #endregion Static members

        #region Fields

        private readonly double _refGauge;
        private readonly double _baseCant;

        /// <summary>
        /// Shared mutable state: UpdateTrajectory adds to its ValidMeasurementPoints and
        /// ReferencePoints lists, and every later processing run reads them.
        /// </summary>
        private readonly IMUPreprocessingInfo _preprocessingInfo;
        /// <summary>
        /// Replaced on each processing run. GetLinearTransformation and UpdateTrajectory read the
        /// latest one.
        /// </summary>
        private IMUMainProcessingInfo _mainProcessingInfo;

        #endregion Fields

        #region Properties

        public List<TrolleyIMUDataPoint> Data { get; }
        public IMUTrack IMUTrack { get; private set; }

        /// <summary>
        /// Read from the current IMUTrack, so the array changes whenever the track is rebuilt.
        /// </summary>
        public MeasuredImuPoint[] MeasuredPoints => IMUTrack.MeasuredPoints;

        public IList<IMUStatistics> Statistics { get; private set; }

        /// <inheritdoc />
        public List<DistantReferencePoint> ReferencePoints => _preprocessingInfo.ReferencePoints;

        public ProcessingTaskList TaskList { get; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Used once a preprocessing result already exists. It skips the sample count check and all
        /// processing, and it leaves _mainProcessingInfo and IMUTrack unset until CreateMainOutput
        /// runs.
        /// </summary>
        private IMUDataProcessor(IEnumerable<TrolleyIMUDataPoint> rawIMUData,
            IMUPreprocessingInfo preprocessingInfo, ProcessingTaskList taskList, double referenceGauge, double baseCant)
        {
            if (rawIMUData == null)
            {
                throw new ArgumentNullException(nameof(rawIMUData));
            }

            _preprocessingInfo = preprocessingInfo;
            Data = rawIMUData.ToList();
            TaskList = taskList ?? new ProcessingTaskList();
            _refGauge = referenceGauge;
            _baseCant = baseCant;
            Statistics = new List<IMUStatistics>();
        }

        public IMUDataProcessor(IEnumerable<TrolleyIMUDataPoint> rawIMUData, IMUMeasurementLineInfo measurement,
            IList<IMUReferencePointInfo> referencePoints, double referenceGauge, double baseCant)
            : this(rawIMUData, new List<IMUMeasurementLineInfo> {measurement}, referencePoints, null, referenceGauge,
                baseCant)
        {
        }

        public IMUDataProcessor(IEnumerable<TrolleyIMUDataPoint> rawIMUData, IList<IMUMeasurementLineInfo> measurements,
            IList<IMUReferencePointInfo> referencePoints, ProcessingTaskList taskList, double referenceGauge,
            double baseCant)
        {
            if (rawIMUData == null)
            {
                throw new ArgumentNullException(nameof(rawIMUData));
            }

            // An empty list is rejected the same way as null.
            if (measurements == null || !measurements.Any())
            {
                throw new ArgumentNullException(nameof(measurements));
            }

            TaskList = taskList ?? new ProcessingTaskList();
            _refGauge = referenceGauge;
            _baseCant = baseCant;
            Data = rawIMUData.ToList();
            Statistics = new List<IMUStatistics>();

            // Checked on the copied list, so a lazy sequence is enumerated only once.
            if (Data.Count < 2)
            {
                throw new ArgumentException("not enough imu data");
            }

            // Preprocessing has to come first, because CreateMainOutput reads _preprocessingInfo.
            _preprocessingInfo = IMUPreprocessor.PreprocessData(Data, measurements, referencePoints, TaskList);
            CreateMainOutput();
            // A new Progress value runs the cancel callback, which may still set WasCanceled after
            // processing has ended.
            TaskList.Progress = 100;
        }

        #endregion Constructors

        public override string ToString()
        {
            // Needs at least one measured point; otherwise indexing throws.
            var beginStation = MeasuredPoints[0].PointNo;
            var endStation = MeasuredPoints[MeasuredPoints.Length - 1].PointNo;
            return "'" + beginStation + "' -> '" + endStation + "'";
        }

        public void UpdateTrajectory(List<DistantReferencePoint> refPoints)
        {
            if ((refPoints == null) || (refPoints.Count == 0))
            {
                return;
            }

            // Sorted on a copy, so the caller's list keeps its order.
            refPoints = refPoints.OrderBy(p => p.IMUData.TimeStamp).ToList();

            var pois = new List<MeasuredImuPoint>();

            // we need to handle user defined fix points in a special way
            foreach (var refPoint in refPoints)
            {
                // Seconds to milliseconds with truncation: 12.3456 s becomes 12345 ms.
                var timestamp = (int) (refPoint.IMUData.TimeStamp * 1000);
                // Each reference point becomes two measured points at the same timestamp: a pause
                // start and a fix point.
                var poi = new MeasuredImuPoint(MeasurementPointType.MeasurementPauseStart, refPoint.Id, timestamp, 0,
                    refPoint.IMUData);
                var poi2 = new MeasuredImuPoint(MeasurementPointType.FixPoint, refPoint.Id, timestamp, 0,
                    refPoint.IMUData);
                pois.Add(poi);
                pois.Add(poi2);
            }

            _preprocessingInfo.ValidMeasurementPoints.AddRange(pois);
            _preprocessingInfo.ValidMeasurementPoints.Sort((p1, p2) => p1.IMUData.TimeStamp.CompareTo(p2.IMUData.TimeStamp));
            ReferencePoints.AddRange(refPoints);
            ReferencePoints.Sort((p1, p2) => p1.IMUData.TimeStamp.CompareTo(p2.IMUData.TimeStamp));

            // Where two adjacent entries share the same sample object, the earlier one is removed.
            for (var i = 0; i < ReferencePoints.Count - 1; ++i)
            {
                if (ReferencePoints[i].IMUData == ReferencePoints[i + 1].IMUData)
                {
                    ReferencePoints.RemoveAt(i);
                }
            }

            // Clearing both flags makes FixpointsNeeded return true for this task list before
            // reprocessing with the distant reference points.
            TaskList.RotateTrajectory = false;
            TaskList.ScaleOdometer = false;
            _mainProcessingInfo = IMUMainProcessor.ProcessDataWithDistantRefPoints(Data,
                _preprocessingInfo, TaskList);
            IMUTrack = Devices.IMU.IMUTrack.Create(Data, _preprocessingInfo.ValidMeasurementPoints.ToArray(),
                IMUTrackPointMinDistance, _refGauge, _baseCant);

            // Uses the last statistics entry that starts at or before the earliest new point.
            // Last throws if none does. Its line list is then replaced by the line infos lying
            // fully between the first and last new points.
            var stat = Statistics.Last(p => p.StartPoint.TimestampMs <= pois[0].TimestampMs);
            stat.LineStatistics.Clear();

            foreach (var ls in _mainProcessingInfo.LineInfo.Where(
                w => w.StartPoint.TimestampMs >= pois[0].TimestampMs && w.EndPoint.TimestampMs <= pois.Last().TimestampMs))
            {
                stat.LineStatistics.Add(ls);
            }
        }

        [Obsolete]
        public Func<Point3D, Point3D> GetLinearTransformation(bool reverse)
        {
            Matrix3D rotation = Matrix3D.Identity;
            var odoScale = 1.0;

            foreach (IMULineStatistics ss in _mainProcessingInfo.LineInfo)
            {
                rotation = rotation * ss.Rotation;
                odoScale *= ss.RefPointOdometerScale;
            }

            if (!reverse)
            {
                return (Point3D p) =>
                {
                    return odoScale * rotation * p + _mainProcessingInfo.Translation;
                };
            }
            else
            {
                return (Point3D p) =>
                {
                    return (1.0 / odoScale) * rotation.Transpose() * (p - _mainProcessingInfo.Translation);
                };
            }
        }

        /// <summary>
        /// Builds an IMUTrack from the current data
        /// </summary>
        public void UpdateImuTrack()
        {
            // Positions are filled in by LinearForwardTrajectory only when at least one sample has
            // an undefined position. The track is then rebuilt from the current MeasuredPoints.
            if (Data.Exists(p => p.Position.IsUndefined))
            {
                IMUTrajectory.LinearForwardTrajectory(Data);
            }

            IMUTrack = Devices.IMU.IMUTrack.Create(Data, MeasuredPoints, IMUTrackPointMinDistance, _refGauge, _baseCant);
        }

        /// <summary>
        /// Runs as an iterator, so Data, the pause list and the gap list are read only when the
        /// result is enumerated, and again on each enumeration. Null input yields nothing.
        /// </summary>
        public IEnumerable<IMUTriggerSignal> RemoveInvalidTriggerSignals(
            IEnumerable<IMUTriggerSignal> triggerSignals, bool removeReverseDriveTrigger)
        {
            if (triggerSignals == null)
            {
                yield break;
            }

            // The lower bound is truncated and the upper bound is rounded up; a last sample at
            // 9.0005 s allows triggers up to 9001 ms.
            var min = (long) (Data[0].TimeStamp * 1000.0);
            var max = (long) Math.Ceiling(Data[Data.Count - 1].TimeStamp * 1000.0);
            var invalidIntervals = EnumerateEvacuationPauseIntervals().ToList();

            if (removeReverseDriveTrigger)
            {
                invalidIntervals.AddRange(EnumerateRemovedIntervals());
            }

            foreach (var triggerSignal in triggerSignals)
            {
                var timestamp = triggerSignal.TriggerTimestampMs;

                if ((timestamp < min) || (timestamp > max))
                {
                    continue;
                }

                if (invalidIntervals.Exists(interval => interval.Contains(timestamp)))
                {
                    continue;
                }

                yield return triggerSignal;
            }
        }

        #region Private

        /// <summary>
        /// Rebuilds the main result, the track and the statistics from _preprocessingInfo, clearing
        /// any earlier statistics.
        /// </summary>
        private void CreateMainOutput()
        {
            _mainProcessingInfo = IMUMainProcessor
                .ProcessDataWithLegacyFixPointGrid(Data, _preprocessingInfo, TaskList);
            IMUTrack = Devices.IMU.IMUTrack.Create(Data, _preprocessingInfo.ValidMeasurementPoints.ToArray(),
                IMUTrackPointMinDistance, _refGauge, _baseCant);
            Statistics.Clear();

            // With no reference points, or after a cancel, one statistics entry covering the whole
            // recording is added.
            if (!_preprocessingInfo.ReferencePoints.Any() || TaskList.WasCanceled)
            {
                Statistics.Add(CreateStatistics(-1));
            }

            // Per-line statistics need exactly one LineInfo per gap between reference points; 4
            // reference points need 3 lines. A cancelled run whose counts match gets both the
            // whole-recording entry and the per-line entries.
            if (_mainProcessingInfo.LineInfo.Count != _preprocessingInfo.ReferencePoints.Count - 1)
            {
                return;
            }

            for (int i = 0; i < _preprocessingInfo.ReferencePoints.Count - 1; i++)
            {
                Statistics.Add(CreateStatistics(i));
            }
        }

        /// <summary>
        /// Index -1 gives whole-recording statistics with identity rotation and scale 1. Any other
        /// index covers the samples from reference point index to index + 1.
        /// </summary>
        private IMUStatistics CreateStatistics(int index)
        {
            if (index < 0)
            {
                var interval = new IMULineStatistics(Matrix3D.Identity,
                    1, _preprocessingInfo.ValidMeasurementPoints);
                // Array.Find returns the first leveling ending at or before the first sample, or
                // null if none does.
                var initialLeveling =
                    Array.Find(_preprocessingInfo.LevelingList,
                        f => f.LastTimestampMs <= Data[0].TimeStamp * 1000.0);

                return new IMUStatistics(Data, _preprocessingInfo.DataFrequency,
                    _preprocessingInfo.MechanicalCalibration, initialLeveling, interval,
                    _preprocessingInfo.PointsRemoved, _preprocessingInfo.ValidMeasurementPoints);
            }

            // If a middle reference point's sample is not in Data, IndexOf gives -1 and GetRange
            // throws.
            var startIndex = GetStartIndexOfLine(_preprocessingInfo.ReferencePoints[index]);
            var endIndex = GetStartIndexOfLine(_preprocessingInfo.ReferencePoints[index + 1]);
            var data = Data.GetRange(startIndex, endIndex + 1 - startIndex);
            var valPoints = _preprocessingInfo.ValidMeasurementPoints;
            Matrix3D rotation = Matrix3D.Identity;
            var odoScale = 1.0;

            // Rotation and scale build up over all lines up to and including this one; scales 1.01
            // and 0.99 at index 1 give 0.9999.
            for (var i = 0; i < index + 1; i++)
            {
                rotation *= _mainProcessingInfo.LineInfo[i].Rotation;
                odoScale *= _mainProcessingInfo.LineInfo[i].RefPointOdometerScale;
            }

            var points = new[] {_mainProcessingInfo.LineInfo[index].StartPoint, _mainProcessingInfo.LineInfo[index].EndPoint};
            var interval2 = new IMULineStatistics(rotation, odoScale, points.ToList());
            // The last leveling ending at or before the line's start point, or null.
            var initialLeveling2 =
                _preprocessingInfo.LevelingList.LastOrDefault(l => l.LastTimestampMs <= points[0].TimestampMs);

            return new IMUStatistics(data, _preprocessingInfo.DataFrequency,
                _preprocessingInfo.MechanicalCalibration, initialLeveling2, interval2,
                _preprocessingInfo.PointsRemoved, valPoints);
        }

        /// <summary>
        /// Compares by reference: the first reference point maps to sample 0 and the last to the
        /// final sample, whatever samples they hold.
        /// </summary>
        private int GetStartIndexOfLine(DistantReferencePoint point)
        {
            if (point == ReferencePoints.First())
            {
                return 0;
            }

            if (point == ReferencePoints.Last())
            {
                return Data.Count - 1;
            }

            return Data.IndexOf(point.IMUData);
        }

        /// <summary>
        /// -1 marks that no pause is open. A start is paired with the next end, further starts
        /// before that end are ignored, and a start with no end yields nothing.
        /// </summary>
        private IEnumerable<LongInterval> EnumerateEvacuationPauseIntervals()
        {
            long fromTimestamp = -1;

            foreach (var point in MeasuredPoints)
            {
                if (point.Type == MeasurementPointType.MeasurementPauseStart && fromTimestamp == -1L)
                {
                    fromTimestamp = point.TimestampMs;
                }
                else if (point.Type == MeasurementPointType.MeasurementPauseEnd && fromTimestamp != -1L)
                {
                    yield return new LongInterval(fromTimestamp, point.TimestampMs);
                    fromTimestamp = -1L;
                }
            }
        }

        private IEnumerable<LongInterval> EnumerateRemovedIntervals()
        {
            // A gap is any step longer than two sample periods: 0.02 s at 100 Hz. A DataFrequency
            // of 0 gives an infinite threshold, so no intervals are found.
            var thresholdSeconds = 2.0 / _preprocessingInfo.DataFrequency;

            var fromTimestamp = -1L;
            var previousTimestampSeconds = Data[0].TimeStamp;

            foreach (var timestampSeconds in Data.Select(s => s.TimeStamp))
            {
                var distanceSeconds = timestampSeconds - previousTimestampSeconds;

                if (fromTimestamp == -1L)
                {
                    if (distanceSeconds > thresholdSeconds)
                    {
                        // The interval opens at the truncated time of the sample before the gap.
                        fromTimestamp = (long) (previousTimestampSeconds * 1000.0);
                    }
                }
                else if (distanceSeconds <= thresholdSeconds)
                {
                    // Closes at the first sample whose step is normal again. For samples at 1.00,
                    // 1.01, 1.50 and 1.51 s at 100 Hz, this gives 1000 to 1510 ms. A gap still
                    // open at the end of Data yields nothing.
                    var timestampMilliseconds = (long) Math.Ceiling(timestampSeconds * 1000.0);
                    yield return new LongInterval(fromTimestamp, timestampMilliseconds);
                    fromTimestamp = -1L;
                }

                previousTimestampSeconds = timestampSeconds;
            }
        }

        #endregion
    }
}
