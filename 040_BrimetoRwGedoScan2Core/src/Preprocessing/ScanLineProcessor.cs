/*
 * Filters the points of each raw scan line from one scanner device into a preprocessed line and
 * counts every dropped point by reason. The constructor fixes the distance limits. Initialize must
 * then run with the trolley data before any Process call, because Process reads the time span, the
 * merged excluded regions, the regions of interest and the timestamp-to-odometer interpolator that
 * Initialize sets. Process also keeps state between calls: the number of skipped lines, the
 * odometer of the last kept line and the last accepted point. Results therefore depend on the
 * order in which lines are passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Intervals;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.Preprocessing.Internal;
using Brimeto.Rw.IO.BinaryStreams.PreparedScans;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.Plugins.Models;

namespace Brimeto.Rw.GedoScan2.Core.Preprocessing
{
    public class ScanLineProcessor : IScanLineProcessor
    {
        #region Constants

        /// <summary>
        /// Number of leading non-empty lines that Process returns as empty; the points of the first
        /// ten lines with points land in SkippedInitialPoints.
        /// </summary>
        public const int ScanLinesToSkip = 10;

        #endregion

        #region Private fields

        private readonly TrolleyComponentFilter _trolleyComponentFilter;
        /// <summary>
        /// Limits are stored squared so the range and spacing tests compare squared lengths and
        /// need no square root.
        /// </summary>
        private readonly double _squaredMinPointDistance;
        private readonly double _squaredMaxPointDistance;
        private readonly double _squaredMinInterPointDistance;

        /// <summary>
        /// Inclusive timestamp bounds of the trolley file; points timed outside them count under
        /// TimestampWithinInvalidRegion.
        /// </summary>
        private long _trolleyFileStart;
        private long _trolleyFileEnd;

        /// <summary>
        /// Union of the scanner-off, reverse-drive, low-velocity and evac-pause intervals, merged
        /// once in Initialize.
        /// </summary>
        private LongInterval[] _filterRegions;
        /// <summary>
        /// Merged intervals in which a line is kept even if the odometer has moved less than
        /// MinInterPointDistance since the last kept line.
        /// </summary>
        private LongInterval[] _regionsOfInterest;

        private LinearInterpolation _timeOdoInterpolator;

        /// <summary>
        /// Counts the initial skips and also the lines dropped for odometer spacing; its value only
        /// matters until it reaches ScanLinesToSkip.
        /// </summary>
        private int _skippedScanLines;
        /// <summary>
        /// Odometer of the last line that passed the spacing test, seeded in Initialize.
        /// </summary>
        private double _lastOdometer;
        /// <summary>
        /// Last point accepted by any earlier Process call; each candidate is compared with it,
        /// also across line boundaries.
        /// </summary>
        private RawScanPoint _lastAcceptedPoint;

        #endregion

        #region Public properties

        public int NumberOfDevices { get; }
        public int DeviceId { get; }

        /// <summary>
        /// Includes the points of skipped lines, because it is incremented before any skip test.
        /// </summary>
        public long TotalProcessedPoints { get; private set; }
        public long SkippedInitialPoints { get; private set; }
        /// <summary>
        /// Also holds points too close to the previous accepted point and all points of lines
        /// dropped for odometer spacing.
        /// </summary>
        public long InvalidPoints { get; private set; }
        public long PointsOutOfRange { get; private set; }
        public long TimestampWithinInvalidRegion { get; private set; }
        public long PointsOnTrolleyComponents { get; private set; }

        public double MinInterPointDistance { get; }

        #endregion

        #region Constructor

        public ScanLineProcessor(int deviceId, ScanGeometry scannerGeometry,
            bool filterTrolleyComponents, double minPointDistance, double maxPointDistance,
            double maxGauge, double minInterPointDistance)
        {
            ArgumentNullException.ThrowIfNull(scannerGeometry);
            if (minPointDistance < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(minPointDistance), "negative minPointDistance");
            }
            if (maxPointDistance < minPointDistance)
            {
                throw new ArgumentOutOfRangeException(nameof(maxPointDistance), "maxPointDistance < minPointDistance");
            }

            // Null when component filtering is off; Process then skips that test through the
            // null-conditional call.
            _trolleyComponentFilter = filterTrolleyComponents ? new TrolleyComponentFilter(scannerGeometry, deviceId, maxGauge) : null;

            NumberOfDevices = scannerGeometry.NumberOfDevices;

            ScanGeometryDevice scanGeometryDevice = scannerGeometry[deviceId];
            // Total Z angle of this device: the mechanical, rotation and calibration parts are
            // summed and then passed to Math.Cos.
            double cosAngle = Math.Cos(scannerGeometry.ScannerMechanicalAngleZ
                                       + scanGeometryDevice.ScannerRotationZ
                                       + scanGeometryDevice.ScannerCalibrationZ);

            // Both range limits are scaled by 1/cos unless |cos| is 0.1 or less, where the factor
            // stays 1. For example, cos 0.5 turns limits 1 and 30 into 2 and 60. A negative cosine
            // gives a negative factor, which the squaring below cancels.
            double rangeLimitFactor = Math.Abs(cosAngle) > 0.1 ? 1.0 / cosAngle : 1.0;
            minPointDistance *= rangeLimitFactor;
            maxPointDistance *= rangeLimitFactor;

            DeviceId = deviceId;
            MinInterPointDistance = minInterPointDistance;
            // A negative value becomes -1. No squared distance is below -1, so the point-spacing
            // test is then off.
            _squaredMinInterPointDistance = minInterPointDistance < 0 ? -1 : minInterPointDistance * minInterPointDistance;
            _squaredMinPointDistance = minPointDistance * minPointDistance;
            _squaredMaxPointDistance = maxPointDistance * maxPointDistance;
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Must run before Process. A second call replaces the regions and the interpolator but
        /// keeps the skip counter, the point counters and the last accepted point.
        /// </summary>
        public void Initialize(TrolleyDataProcessor trolleyDataProcessor, TrolleyData synchronizedTrolleyData)
        {
            ArgumentNullException.ThrowIfNull(trolleyDataProcessor);

            _trolleyFileStart = trolleyDataProcessor.TrolleyFileStart;
            _trolleyFileEnd = trolleyDataProcessor.TrolleyFileEnd;

            List<LongInterval> regions = new();
            // Null region arrays count as empty.
            regions.AddRange(trolleyDataProcessor.ScannerOffRegions ?? Array.Empty<LongInterval>());
            regions.AddRange(trolleyDataProcessor.ReverseDriveRegions ?? Array.Empty<LongInterval>());
            regions.AddRange(trolleyDataProcessor.LowVelocityRegions ?? Array.Empty<LongInterval>());
            regions.AddRange(trolleyDataProcessor.EvacPauseRegions ?? Array.Empty<LongInterval>());

            _filterRegions = LongInterval.Merge(regions).ToArray();

            _regionsOfInterest = trolleyDataProcessor.RegionsOfInterest != null
                ? LongInterval.Merge(trolleyDataProcessor.RegionsOfInterest).ToArray()
                : Array.Empty<LongInterval>();

            _timeOdoInterpolator = CreateTimestampOdometerInterpolator(synchronizedTrolleyData, out double minOdometer);
            // Seeds the reference 10000 below the odometer at the earliest timestamp; e.g. an
            // odometer of 500 gives -9500, so a first line near that odometer passes the spacing
            // test.
            _lastOdometer = minOdometer - 10000;
        }

        /// <summary>
        /// Builds a linear timestamp-to-odometer map from the odometer items of the trolley data,
        /// sorted by time with one item per timestamp. minOdometer is the odometer at the earliest
        /// timestamp. With no odometer items, data[0] throws.
        /// </summary>
        private static LinearInterpolation CreateTimestampOdometerInterpolator(TrolleyData trolleyData, out double minOdometer)
        {
            List<ITrolleyOdometerItem> data = new(trolleyData.Count);
            data.AddRange(trolleyData.Items.OfType<ITrolleyOdometerItem>());

            // Sorting lets duplicate timestamps be removed by comparing neighbours; for equal
            // stamps the sort does not fix which item survives.
            data.Sort((a, b) => a.TimeStamp.CompareTo(b.TimeStamp));
            long previousTimeStamp = data[0].TimeStamp;
            for (int i = 1; i < data.Count; i++)
            {
                long t = data[i].TimeStamp;
                if (t == previousTimeStamp)
                {
                    // Stepping i back re-tests the item that moved into slot i; e.g. stamps
                    // 1,1,1,2 leave 1,2.
                    data.RemoveAt(i);
                    i--;
                }
                else
                {
                    previousTimeStamp = t;
                }
            }

            int n = data.Count;
            double[] timestamps = new double[n];
            double[] odometers = new double[n];
            for (int k = 0; k < n; k++)
            {
                timestamps[k] = data[k].TimeStamp;
                odometers[k] = data[k].Odometer;
            }

            minOdometer = odometers[0];
            return new LinearInterpolation(timestamps, odometers);
        }
        #endregion
        #region Process

        /// <summary>
        /// Returns null for null input and an empty line while skipping initial or closely spaced
        /// lines. Otherwise it returns a line holding the points that pass every filter.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ProcessedScanLine Process(RawScanLine rawScanLine)
        {
            if (rawScanLine is null)
            {
                return null;
            }

            var points = new List<PreprocessedScanPoint>();

            int uid = rawScanLine.UniqueId;
            int n = rawScanLine.ScanPoints.Length;
            TotalProcessedPoints += n;

            int numBad = 0;
            int numOutOfRange = 0;
            int numBadTime = 0;
            int numOnTrolley = 0;

            // Only lines with points count toward the initial skip; an empty line falls through
            // and yields an empty result below.
            if (_skippedScanLines < ScanLinesToSkip && n > 0)
            {
                _skippedScanLines++;
                SkippedInitialPoints += n;
                return EmptyResult(rawScanLine);
            }

            if (n > 0)
            {
                long timestampMicrosecs = rawScanLine.ScanPoints[0].Timestamp;
                // The first point's timestamp stands for the whole line in the region-of-interest
                // and odometer tests.
                bool inRegionOfInterest =_regionsOfInterest.Any(a => a.Contains(timestampMicrosecs));
                double odometer = _timeOdoInterpolator.EvaluateSingle(timestampMicrosecs);
                double distance = Math.Abs(odometer - _lastOdometer);
                // Compares odometer travel with the unsquared MinInterPointDistance. With limit
                // 0.01, last odometer 100.000 and now 100.004, the distance is 0.004, so the line
                // is dropped and its points are added to InvalidPoints. A negative limit never
                // drops a line.
                if (!inRegionOfInterest && distance < MinInterPointDistance)
                {
                    _skippedScanLines++;
                    InvalidPoints += n;
                    return EmptyResult(rawScanLine);
                }

                // Only kept lines move the reference, so several short steps add up until one
                // exceeds the limit.
                _lastOdometer = odometer;
            }

            var trolleyComponentFilter = _trolleyComponentFilter;
            // Tests run in this order and a point counts only under the first one it fails; the
            // spacing test comes last, so it only sees points that passed all others.
            foreach (var rawScanPoint in rawScanLine.ScanPoints)
            {
                if (!rawScanPoint.IsValid)
                {
                    numBad++;
                }
                else if (DistanceOutOfRange(rawScanPoint))
                {
                    numOutOfRange++;
                }
                else if (IsTimestampWithinInvalidRegion(rawScanPoint.Timestamp))
                {
                    numBadTime++;
                }
                else if (trolleyComponentFilter?.IsTrolleyComponent(rawScanPoint) == true)
                {
                    numOnTrolley++;
                }
                else if (IsTocloseToScanPoint(rawScanPoint))
                {
                    // Points too close to the last accepted point are counted as invalid.
                    numBad++;
                }
                else
                {
                    var p = new PreprocessedScanPoint(rawScanPoint.Timestamp, uid,
                        (float)rawScanPoint.X, (float)rawScanPoint.Y, (float)rawScanPoint.Z,
                        rawScanPoint.ReflectionHiRes);
                    // Each accepted point becomes the reference for the next candidate, whether in
                    // this line or the next.
                    _lastAcceptedPoint = rawScanPoint;
                    points.Add(p);
                }
            }

            // Running totals are updated once per line, after the loop.
            InvalidPoints += numBad;
            PointsOutOfRange += numOutOfRange;
            TimestampWithinInvalidRegion += numBadTime;
            PointsOnTrolleyComponents += numOnTrolley;

            return new ProcessedScanLine(rawScanLine, points);
        }

        #endregion

        #region Static helper functions

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool DistanceOutOfRange(RawScanPoint p)
        {
            // Squared distance from the scanner origin; e.g. (3,4,0) gives 25, which is dropped
            // when the squared limits are 1 and 16.
            double r2 = p.X * p.X + p.Y * p.Y + p.Z * p.Z;
            return r2 < _squaredMinPointDistance || _squaredMaxPointDistance < r2;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool IsTimestampWithinInvalidRegion(long timestamp)
        {
            // Bounds are inclusive: with start 1000 and end 2000, 2000 passes this test but 2001
            // is rejected before the region list is searched.
            if (timestamp < _trolleyFileStart || timestamp > _trolleyFileEnd)
            {
                return true;
            }

            // Linear search over the merged regions, run for every point that reaches this test.
            return _filterRegions.Any(interval => interval.ContainsExclusively(timestamp));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool IsTocloseToScanPoint(RawScanPoint rawScanPoint)
        {
            RawScanPoint rsp = _lastAcceptedPoint;
            double deltaX = rsp.X - rawScanPoint.X;
            double deltaY = rsp.Y - rawScanPoint.Y;
            double deltaZ = rsp.Z - rawScanPoint.Z;
            double d = deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ;
            return d < _squaredMinInterPointDistance;
        }

        /// <summary>
        /// Keeps the source id and raw point count, so a non-empty line gets a fill factor of 0.
        /// </summary>
        private static ProcessedScanLine EmptyResult(RawScanLine rawScanLine)
        {
            return new ProcessedScanLine(rawScanLine);
        }

        #endregion

    }
}
