/*
 * Builds a surveyed trajectory from trolley IMU data. A classical fit pins the raw track to
 * stationary GNSS reference positions, and in the optimized path moving GNSS fixes then refine it.
 * The constructor merges the moving fixes with the stationary measurements in time order.
 * SynchronizeData finds time ranges where fixes jump or exceed the error limit and adds the
 * stationary points bordering them as extra fit anchors. It then splits the remaining fixes into
 * sections around those ranges, runs the fit, and synchronises each section before updating the
 * track. A single callback reports progress from 0 to 100 and cancels the work by returning true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.IMU.Processing.WithGnss
{
    public class GNSSOptimizedTrajectory
    {
        private readonly IEnumerable<TrolleyIMUDataPoint> _imuRawData;
        /// <summary>
        /// Holds moving and stationary fixes merged in time order; it is null on the standard path.
        /// </summary>
        private readonly GpsPoint[] _intermediatePoints;
        private readonly List<GnssStationaryMeasurement> _stationaryPoints;
        private readonly List<IMUMeasurementLineInfo> _measurementLines;
        private readonly CoordinateOffset3D _antennaOffset;
        private readonly double _maxGnssError;
        private readonly double _referenceGauge;
        private readonly double _baseCant;
        /// <summary>
        /// A true result requests cancellation. Every factory sets this in its object initializer
        /// before any processing runs.
        /// </summary>
        private Func<int, bool> _progressCallback; // Progress Callback
        /// <summary>
        /// This is the last reported progress percentage; the later stages compute their own
        /// offsets from it.
        /// </summary>
        private int _progress;
        private bool _cancelled;

        private GNSSOptimizedTrajectory(
            IEnumerable<TrolleyIMUDataPoint> imuData,
            IList<IMUMeasurementLineInfo> measurementLines,
            CoordinateOffset3D antennaOffset,
            IList<GpsPoint> intermediateGnssPoints,
            IList<GnssStationaryMeasurement> stationaryPoints,
            double referenceGauge,
            double baseCant,
            double maxError)
        {
            _imuRawData = imuData;
            if (intermediateGnssPoints != null)
            {
                // The stationary measurements are merged in so that UpdateReferencePoints sees
                // fixes at and after each stationary time when it walks the list.
                _intermediatePoints = intermediateGnssPoints.Concat(stationaryPoints.Select(p => p.Measurement)).OrderBy(p => p.Time).ToArray();
            }
            else
            {
                _intermediatePoints = null;
            }
            _stationaryPoints = stationaryPoints.ToList();
            _measurementLines = measurementLines.ToList();
            _antennaOffset = antennaOffset;
            _referenceGauge = referenceGauge;
            _baseCant = baseCant;
            _maxGnssError = maxError;
            _progress = 0;
        }

        public static IMUDataProcessor GetOptimizedTrajectory(
            IEnumerable<TrolleyIMUDataPoint> imuData,
            IList<IMUMeasurementLineInfo> measurementLines,
            CoordinateOffset3D antennaOffset,
            IList<GpsPoint> intermediateGnssPoints,
            IList<GnssStationaryMeasurement> stationaryPoints,
            double referenceGauge,
            double baseCant,
            double maxGnssError)
            => new GNSSOptimizedTrajectory(imuData, measurementLines, antennaOffset, intermediateGnssPoints,
                        stationaryPoints, referenceGauge, baseCant, maxGnssError) { _progressCallback = (p) => false }
                .SynchronizeData();

        public static IMUDataProcessor GetOptimizedTrajectory(
            IEnumerable<TrolleyIMUDataPoint> imuData,
            IList<IMUMeasurementLineInfo> measurementLines,
            CoordinateOffset3D antennaOffset,
            IList<GpsPoint> intermediateGnssPoints,
            IList<GnssStationaryMeasurement> stationaryPoints,
            double referenceGauge,
            double baseCant,
            Func<int, bool> progressCallback,
            double maxGnssError)
            => new GNSSOptimizedTrajectory(imuData, measurementLines, antennaOffset, intermediateGnssPoints,
                        stationaryPoints, referenceGauge, baseCant, maxGnssError) { _progressCallback = progressCallback }
                .SynchronizeData();

        public static IMUDataProcessor GetStandardTrajectory(
            IEnumerable<TrolleyIMUDataPoint> imuData,
            IList<IMUMeasurementLineInfo> measurementLines,
            CoordinateOffset3D antennaOffset,
            IList<GnssStationaryMeasurement> stationaryPoints,
            double referenceGauge,
            double baseCant,
            Func<int, bool> progressCallback)
        {
            // This path fits to all stationary points only. With no moving fixes it skips the
            // bad-region search, and the error limit of 0 is never read.
            var processor = new GNSSOptimizedTrajectory(imuData, measurementLines, antennaOffset, null,
                    stationaryPoints, referenceGauge, baseCant, 0) { _progressCallback = progressCallback };
            return processor.DoClassicalFit(processor._stationaryPoints);
        }

        private IMUDataProcessor SynchronizeData()
        {
            // Bad regions must be known before the fit because their bordering stationary points
            // become reference points. DoClassicalFit returns null when the progress callback
            // cancels.
            UpdateReferencePoints(out var usedReferencePoints, out var badRegions);
            var pointSections = GetPointSections(badRegions);

            var processor = DoClassicalFit(usedReferencePoints);
            if (processor == null)
            {
                return null;
            }

            GetGpsSynchronizedData(processor, pointSections);
            return _cancelled ? null : processor;
        }

        /// <summary>
        /// Finds the regions, where the GPS solution is not acceptable
        /// The regions are defined in IMU time so we can exclude them afterwards
        /// </summary>
        private void UpdateReferencePoints(
            out List<GnssStationaryMeasurement> usedReferencePoints,
            out List<DateTime[]> badRegions)
        {
            usedReferencePoints = new List<GnssStationaryMeasurement>();
            if (_stationaryPoints.Count > 1)
            {
                var last = GpsPoint.Undefined;
                int i = 1;
                int c = 0;
                var inBadRegion = false;
                badRegions = new List<DateTime[]>();
                foreach (var p in _intermediatePoints)
                {
                    // i is the next stationary point whose time has not been passed. Passing it
                    // during a bad region makes it the region's closing reference point. Passing
                    // the following one, outside a bad region, sets the region's end time to that
                    // closing point's time.
                    if (i < _stationaryPoints.Count && p.Time > _stationaryPoints[i].Measurement.Time)
                    {
                        if (inBadRegion)
                        {
                            usedReferencePoints.Add(_stationaryPoints[i]);
                            c = 0;
                            inBadRegion = false;
                        }
                        else if (i > 1 && usedReferencePoints.Contains(_stationaryPoints[i - 1]))
                        {
                            badRegions.Last()[1] = _stationaryPoints[i - 1].Measurement.Time;
                        }
                        i++;
                    }
                    if (!last.IsUndefined())
                    {
                        var l = new Vector3D(p.Position, last.Position).Length();
                        // A fix counts as suspicious when it is over 2 m from the previous fix
                        // (checked only outside a bad region) or when its horizontal or vertical
                        // deviation exceeds the limit. The count is reset only when a bad region
                        // closes.
                        if ((!inBadRegion && l > 2) || p.DeviationHorizontal > _maxGnssError || p.DeviationVertical > _maxGnssError)
                        {
                            c++;
                            // After 10 suspicious fixes, or at once for a jump over 10 m, a bad
                            // region opens at the last stationary point passed, which becomes a
                            // reference point. Before the second stationary point is passed, the
                            // region starts at the first fix instead.
                            if (c >= 10 || l > 10) // bad reading
                            {
                                inBadRegion = true;
                                if (!usedReferencePoints.Contains(_stationaryPoints[i - 1]))
                                {
                                    var pointInBadRegionTime = (i == 1) ? _intermediatePoints.First().Time : _stationaryPoints[i - 1].Measurement.Time;
                                    usedReferencePoints.Add(_stationaryPoints[i - 1]);
                                    badRegions.Add(new DateTime[] { pointInBadRegionTime, DateTime.MaxValue });
                                }
                            }
                        }
                    }
                    last = p;
                }
                // A region still open after the last fix ends at that fix's time.
                if (inBadRegion)
                {
                    badRegions.Last()[1] = _intermediatePoints.Last().Time;
                }

                // The first and last stationary points are always anchors, so the fit spans the
                // whole run.
                if (!usedReferencePoints.Contains(_stationaryPoints.First()))
                {
                    usedReferencePoints.Add(_stationaryPoints.First());
                }
                if (!usedReferencePoints.Contains(_stationaryPoints.Last()))
                {
                    usedReferencePoints.Add(_stationaryPoints.Last());
                }
                return;
            }
            // Fewer than two stationary points cannot anchor a fit.
            throw new InvalidDataException("There are no two stationary points for the IMU fit");
        }

        private List<List<GpsPoint>> GetPointSections(List<DateTime[]> badRegions)
        {
            var pointSections = new List<List<GpsPoint>>();
            if (!badRegions.Any())
            {
                pointSections.Add(_intermediatePoints.ToList());
                return pointSections;
            }
            pointSections.Add(new List<GpsPoint>());
            int idx = 0;
            foreach (var point in _intermediatePoints)
            {
                // Fixes before the current bad region go into the current section. The first fix
                // after the region's end opens a new section and moves on to the next region, and
                // fixes inside a region are dropped. This relies on the regions being in time
                // order, as UpdateReferencePoints adds them.
                if (idx > badRegions.Count - 1 || point.Time < badRegions[idx][0])
                {
                    pointSections.Last().Add(point);
                }
                else if (point.Time > badRegions[idx][1])
                {
                    pointSections.Add(new List<GpsPoint>());
                    pointSections.Last().Add(point);
                    idx++;
                }
            }

            // remove undersampled sections
            for (var i = 0; i < pointSections.Count; i++)
            {
                var section = pointSections[i];
                if (section.Count < 100)
                {
                    pointSections.Remove(section);
                    i--;
                }
            }

            return pointSections;
        }

        private IMUDataProcessor DoClassicalFit(List<GnssStationaryMeasurement> usedReferencePoints)
        {
            // reference points that will be used to fit the imu RAW data
            var refPoints = usedReferencePoints
                .Select(p => new IMUReferencePointInfo(_antennaOffset, p.Measurement.Position, p.TrolleyTimestampMs))
                .ToList();
            if(refPoints.Count < 2)
            {
                throw new InvalidOperationException("Cannot fit Trajectory with less than two reference points");
            }
            // process raw data
            var data = new List<TrolleyIMUDataPoint>();
            // A new list of data points is built from the raw data on every call.
            foreach (var raw_p in _imuRawData)
            {
                data.Add(new TrolleyIMUDataPoint(raw_p, Point3D.Undefined));
            }
            //Progress Bar initial update for classical fit
            _progress = 5;
            // Null signals cancellation, and SynchronizeData passes it on.
            if (_progressCallback(_progress))
            {
                return null;
            }
            int offset = _progress; // 5  - the offset for fitting
            // The processor's own progress from 0 to 100 is mapped to 5–35 overall; for example,
            // 50 becomes 5 + 15 = 20.
            var processTasklist = new ProcessingTaskList() { CancelationCallback = (p) => ProgressCallbackWrapped(offset + (int)Math.Round(0.3 * p)) };
            return new IMUDataProcessor(data, _measurementLines, refPoints,
                        processTasklist, _referenceGauge, _baseCant);
        }

        private void GetGpsSynchronizedData(IMUDataProcessor processor, List<List<GpsPoint>> pointSections)
        {
            if (!pointSections.Any())
            {
                return; // nothing to do as classical fit was done
            }
            var imuAntennaOffset = _antennaOffset;

            // The progress still left is split evenly among the sections. If the fit left progress
            // at 35, two sections get 0.325 each, so a section at 100 adds Math.Round(32.5) = 32.
            var factor = (100.0 - _progress) / (100.0 * pointSections.Count);
            foreach (var pointSection in pointSections)
            {
                // The offset is captured for each section, so each section's progress starts where
                // the previous one stopped.
                var offset = _progress;
                var sync = new GnssRoverDataSynchronization(processor, pointSection.ToArray(), imuAntennaOffset,
                    p => _cancelled |= ProgressCallbackWrapped(offset + (int)Math.Round(factor * p)));
                sync.FitGnssPoints();
                if (_cancelled)
                {
                    return;
                }
            }

            // The track is updated once, after every section has been fitted.
            processor.UpdateImuTrack();
        }

        /// <summary>
        /// The latest progress is stored so later stages can compute their offsets, then passed to
        /// the caller's callback, whose true result requests cancellation.
        /// </summary>
        internal bool ProgressCallbackWrapped(int progress)
        {
            _progress = progress;
            return _progressCallback(progress);
        }
    }
}
