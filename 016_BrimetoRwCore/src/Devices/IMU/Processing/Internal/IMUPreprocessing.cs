/*
 * Cleans one recorded trolley run in place and packages what later processing needs. Run takes the
 * IMU samples and measurement lines and derives the points of interest, pauses and levelings from
 * them once. It then passes the same sample list through a fixed sequence of in-place steps:
 * remapping height reference odometers, cutting and interpolating pauses, dropping reverse
 * driving, calibrating roll and pitch, applying leveling and pause drift rotations, moving the
 * odometer to the fixed side and integrating positions. The points of interest are relinked to the
 * shortened list by odometer. The result holds the sample rate, levelings, calibration, valid and
 * invalid points and distant reference points.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.IMU.Models;
using Brimeto.Rw.Core.IMU.Models.Config;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.IMU.Processing.Internal
{
    /// <summary>
    /// Result of preprocessing whose fields are set only in the constructors; the static methods do
    /// the work on the caller's sample list.
    /// </summary>
    internal sealed class IMUPreprocessing
    {
        /// <summary>
        /// Mutates rawData.ImuData in place and returns null as soon as cancellation is seen
        /// between steps, so callers must treat null as cancelled; progress goes from 0 to 70 here.
        /// The step order matters: pauses and points of interest are found on the untouched record,
        /// height reference remapping scans the full record before pause samples are deleted, and
        /// reverse-drive relinking searches the odometers shifted by pause removal.
        /// </summary>
        internal static IMUPreprocessing Run(IMUProcessorData rawData, IMUReferencePointInfo[] refPoints, IProgress<int> progressCallback, CancellationToken ct)
        {
            if (ct.IsCancellationRequested) return null;

            progressCallback.Report(0);

            List<TrolleyIMUDataPoint> processedData = rawData.ImuData;
            IMUMeasurementLineInfo[] lines = rawData.Lines;

            // Samples per second, taken as sample count over time span; for example, 1000 samples
            // from 5.0 s to 15.0 s give 100, since timestamps are in seconds.
            double imuDataFrequency = processedData.Count / (processedData[processedData.Count - 1].TimeStamp - processedData[0].TimeStamp);

            IMUPreprocessorPointOfInterest[] imuPoints = IMUPreprocessorPointOfInterest.Enumerate(lines, processedData).ToArray();
            // Pauses are enumerated from the points of interest, so they carry the original sample
            // objects that are used later to locate each pause by timestamp.
            var pauses = IMUEvacuationPause.EnumeratePauses(imuPoints).ToArray();

            // Levelings of all lines are merged, filtered and ordered by end time; RotateLeveling
            // relies on this order.
            LevelingData[] levels = lines.SelectMany(m => m.LevelingList)
                                         .Where(l => IsValidLeveling(l, pauses))
                                         .OrderBy(l => l.LastTimestampMs)
                                         .ToArray();
            progressCallback.Report(2);

            // remap the reference points so the height referencing point is outside a measurement line
            RemapHeightReferencePoints(processedData, imuPoints);
            progressCallback.Report(10);

            // interpolate gaps created by the employee during point measurements and remove the repeated measurements at the same position
            RemoveAndInterpolatePauseRegions(processedData, pauses);
            progressCallback.Report(12);

            // remove the reverse drive regions
            RemoveReverseDriveRegions(processedData, imuPoints);
            if (ct.IsCancellationRequested) return null;
            progressCallback.Report(20);

            // correct the absolute roll/pitch measurements using the calibration data.
            IMUCalibration calibration = CalibrateRollPitch(processedData, lines);
            if (ct.IsCancellationRequested) return null;
            progressCallback.Report(30);

            // rotate leveling
            RotateLeveling(levels, processedData);
            if (ct.IsCancellationRequested) return null;
            progressCallback.Report(40);

            // correct for yaw drift in the constant yaw segments of the trajectory.
            // this is done by computing an update rotation at the end of the constant yaw segment
            //  and updating all subsequent IMU measurements by applying this rotation to them.
            CompensatePauseDrift(pauses, processedData);
            if (ct.IsCancellationRequested) return null;
            progressCallback.Report(50);

            // transform odometer readings to the fixed side of the trolley
            TransformOdometerToFixedSide(processedData);
            if (ct.IsCancellationRequested) return null;
            progressCallback.Report(60);

            // integrate the trajectory from roll/pitch/yaw
            IMUTrajectory.LinearForwardTrajectory(processedData);
            if (ct.IsCancellationRequested) return null;
            progressCallback.Report(70);

            // store original measurements that are of interest
            DistantReferencePoint[] distantRefPoints = refPoints != null ? ConstructReferencePoints(imuPoints, refPoints) : Array.Empty<DistantReferencePoint>();
            // Points marked invalid, including height reference points invalidated during
            // remapping, are reported only as point info.
            MeasuredImuPoint[] validPoints = imuPoints.Where(w => w.IsValid).Select(s => s.ToMeasuredImuPoint()).ToArray();
            IMUPointInfo[] invalidPoints = imuPoints.Where(w => !w.IsValid).Select(s => s.GetPointInfo()).ToArray();

            return new IMUPreprocessing(imuDataFrequency, levels, calibration, validPoints, invalidPoints, distantRefPoints);
        }

        /// <summary>
        /// A leveling outside every pause is always accepted, and a null leveling is rejected. A
        /// leveling taken during a pause is kept only when both its roll and pitch magnitudes stay
        /// below the processor's pause leveling limit.
        /// </summary>
        private static bool IsValidLeveling(LevelingData leveling, IMUEvacuationPause[] evacuationPauses)
        {
            if (leveling == null)
                return false;

            bool isEvacuation = evacuationPauses.Any(a => a.Contains(leveling));
            if (!isEvacuation)
                return true;

            double maxLevelingRoll = IMUDataProcessor.MaxPauseLevelingAngle;
            return Math.Abs(leveling.Roll) < maxLevelingRoll && Math.Abs(leveling.Pitch) < maxLevelingRoll;
        }

        #region Preprocessing

        /// <summary>
        /// Old firmwares flag the Height Reference Point (HRP) of a measurement line
        /// prematurely, before the actual start of the line.
        /// Such height reference points get the lowest odometer recorded after them,
        /// and height reference points whose odometer exceeds that of the next one are invalidated.
        /// </summary>
        /// <param name="data">The IMU records</param>
        /// <param name="points">The points of interest found in the records</param>
        private static void RemapHeightReferencePoints(List<TrolleyIMUDataPoint> data, IMUPreprocessorPointOfInterest[] points)
        {
            // Positions in the points array of the valid height reference points, in time order;
            // this list drives both the remap loop and the validity pass.
            var refHrpIndexes = points
                .Where(p => p.IsValid && p.IsHeightReference)
                .OrderBy(p => p.TimestampMs)
                .Select(p => Array.IndexOf(points, p)).ToList();
            if (!refHrpIndexes.Any())
                return;

            int index = 0;
            // Next timestamp at which the loop closes the interval of the previous height
            // reference point.
            double nextHrpTs = points[refHrpIndexes[0]].TimestampSeconds;
            var curData = data[0];

            // Timestamp of the final point of interest; after the last height reference point the
            // scan continues to it, so the last one also gets the lowest odometer seen after it.
            double lastHrp = points[points.Length - 1].TimestampSeconds;
            for (var i = 0; i < data.Count; i++)
            {
                var point = data[i];

                // Reaching the next height reference time closes the previous interval. curData
                // then holds the sample with the lowest unmodified odometer since the previous
                // reference point's time, and that point takes it if its own odometer is higher.
                // For example, a reference at 10.50 m followed by a drop to 10.20 m before the
                // next one is given the 10.20 m sample.
                if (point.TimeStamp >= nextHrpTs)
                {
                    if (index > 0 && points[refHrpIndexes[index - 1]].OriginalData.UnmodifiedOdometer > curData.UnmodifiedOdometer)
                    {
                        //Early firmwares flag HRP prematurely. Keep odometer from measurement start.
                        points[refHrpIndexes[index - 1]].SetHeightReferenceOdometer(curData);
                    }

                    curData = point;
                    index++;

                    if (index >= refHrpIndexes.Count)
                    {
                        // When the last height reference time equals the final point time there is
                        // nothing left to scan. Otherwise one more stop is set at the final point
                        // time, after which the loop ends here.
                        if (Math.Abs(nextHrpTs - lastHrp) < 0.00001)
                            break;
                        else
                            nextHrpTs = lastHrp;

                    }
                    else
                    {
                        nextHrpTs = points[refHrpIndexes[index]].TimestampSeconds;
                    }
                }

                // Tracks the running minimum only after the first height reference time has been
                // passed.
                if (index != 0)
                {
                    if (point.UnmodifiedOdometer < curData.UnmodifiedOdometer)
                    {
                        curData = point;
                    }
                }
            }

            // Second pass: a point whose possibly remapped odometer exceeds its successor's is
            // invalidated and dropped from the list. The i-- keeps i in place, so the successor,
            // now at i, is compared with the one after it.
            for (int i = 0; i < refHrpIndexes.Count - 1; i++)
            {
                int s1Idx = refHrpIndexes[i];
                int s2Idx = refHrpIndexes[i + 1];
                var s1 = points[s1Idx];
                var s2 = points[s2Idx];

                var d1 = s1.OdometerBasedData ?? s1.OriginalData;
                var d2 = s2.OdometerBasedData ?? s2.OriginalData;
                if (d1.UnmodifiedOdometer > d2.UnmodifiedOdometer)
                {
                    s1.IsValid = false;
                    refHrpIndexes.Remove(s1Idx);
                    i--;
                }
            }
        }

        #region Remove and interpolate moving pauses caused by the evacuation process
        /// <summary>
        /// Remove and interpolate pause regions.
        /// Pause regions occur when the emploee is measuring distant points.
        /// </summary>
        private static void RemoveAndInterpolatePauseRegions(List<TrolleyIMUDataPoint> data, IMUEvacuationPause[] evacuationPauses)
        {
            foreach (var pause in evacuationPauses)
            {
                // Both ends must match a sample timestamp exactly; otherwise the pause is rejected
                // as inconsistent with the data.
                var startIndex = data.BinarySearch(pause.Start.OriginalData.TimeStamp, s => s.TimeStamp);
                var endIndex = data.BinarySearch(pause.End.OriginalData.TimeStamp, s => s.TimeStamp);
                if (startIndex < 0 || endIndex <= startIndex)
                    throw new InvalidDataException(pause.ToString());

                // Offset unmodifed odometer data after the pause.
                // This is needed for the reference point remapping.
                double odoOffset = pause.UserDefinedOdometerOffset - pause.ActualOdometerOffset;
                // Keeps the start and end samples and removes only those between them, so
                // startIndex + 1 is now the former end sample.
                data.RemoveRange(startIndex + 1, endIndex - startIndex - 1);
                for (int i = startIndex + 1; i < data.Count; i++)
                {
                    data[i].UnmodifiedOdometer += odoOffset;
                    data[i].ModifiedOdometer = data[i].UnmodifiedOdometer;
                    // Positions after the cut are cleared because they are integrated again later.
                    data[i].Position = Point3D.Undefined;
                }

                // Pauses below 0.1 m are left as a plain cut and are handled by
                // CompensatePauseDrift instead.
                if (pause.UserDefinedOdometerOffset >= 0.100)
                {
                    //interpolate pause only if user has added a measurement distance of at least 10cm
                    var interpolationRegion = InterpolatePauseRegion(data[startIndex], data[startIndex + 1]).ToList();
                    pause.PauseWasInterpolated = true;
                    data.InsertRange(startIndex + 1, interpolationRegion);
                }
            }
        }

        private static IEnumerable<TrolleyIMUDataPoint> InterpolatePauseRegion(TrolleyIMUDataPoint start, TrolleyIMUDataPoint end)
        {
            // Both yaws are brought into [-π, π]. If they lie on opposite sides of the ±π seam,
            // one is lifted by 2π so interpolation takes the short way; for example, -3.1 and 3.1
            // become 3.183 and 3.1 rather than sweeping through zero.
            double yawStart = Angle.Normalize(Angle.FromRad(start.Yaw), -Math.PI, Math.PI).Rad;
            double yawEnd = Angle.Normalize(Angle.FromRad(end.Yaw), -Math.PI, Math.PI).Rad;
            if (yawStart < -0.5 * Math.PI && yawEnd > 0.5 * Math.PI)
                yawStart += 2 * Math.PI;
            else if (yawEnd < -0.5 * Math.PI && yawStart > 0.5 * Math.PI)
                yawEnd += 2 * Math.PI;

            // Time, roll, pitch, yaw and gauge are interpolated linearly against unmodified
            // odometer, so inserted samples also get timestamps between the two ends.
            double[] x = new double[] { start.UnmodifiedOdometer, end.UnmodifiedOdometer };
            double[,] y = new double[,]
            {
                {start.TimeStamp, start.Roll, start.Pitch, yawStart, start.Gauge },
                {end.TimeStamp,   end.Roll,   end.Pitch,   yawEnd,   end.Gauge }
            };
            LinearInterpolation interpolation = new Brimeto.Rw.Core.Interpolation.Functions.LinearInterpolation(x, y);

            const double StepSizeM = 0.010;

            // The loop stops before the end odometer, so neither end sample is duplicated; the
            // same odometer is stored as both unmodified and modified.
            for (double odo = start.UnmodifiedOdometer + StepSizeM; odo < end.UnmodifiedOdometer; odo += StepSizeM)
            {
                double[] d = interpolation.Evaluate(odo);

                double ts = d[0];
                double r = d[1];
                double p = d[2];
                // Renormalised because the lifted yaw may exceed π.
                double yaw = Angle.Normalize(Angle.FromRad(d[3]), -Math.PI, Math.PI).Rad;
                double g = d[4];

                yield return new TrolleyIMUDataPoint(ts, odo, odo, g, r, p, yaw);
            }
        }
        #endregion

        #region Remove the data collected during backward driving
        /// <summary>
        /// Remove points recorded during reverse driving.
        /// Uses the odometer of each point of interest
        /// to link the points to the remaining data.
        /// </summary>
        private static void RemoveReverseDriveRegions(List<TrolleyIMUDataPoint> data, IMUPreprocessorPointOfInterest[] points)
        {
            // don't search outside the odometer range for the start/stop of the measurement (bug fix)
            double odoMax = points[points.Length - 1].OriginalData.UnmodifiedOdometer;

            // Despite its name, this holds one unmodified odometer per point of interest, taken
            // from the odometer-based match when present and capped at odoMax.
            var refHrpIndexes = points.Select(s => Math.Min((s.OdometerBasedData ?? s.OriginalData).UnmodifiedOdometer, odoMax)).ToArray();

            // Reverse drive samples are removed from the list in place, and the point odometers
            // are then looked up again in the remaining data.
            IMUTrajectory.RemoveReverseDriveRegions(data);

            // Each point must find neighbours within 2.5 cm, or the search throws and
            // preprocessing fails.
            TrolleyIMUDataPoint[] odoUnchanged = BinarySearchByOdometerAndInterpolate(data, refHrpIndexes, 0.025).ToArray();
            IMUPreprocessorPointOfInterest.LinkOdometerBasedMatchesAfterDataRemoval(points, odoUnchanged);
        }
        #endregion

        #region Correct absolute roll/pitch/yaw measurements to a 2-dimensional curved space
        private static IMUCalibration CalibrateRollPitch(IList<TrolleyIMUDataPoint> data, IList<IMUMeasurementLineInfo> lines)
        {
            // All lines are calibrated with the first line's calibration, which must exist and be
            // completed.
            var calibrationData = lines[0].CalibrationData;
            if (calibrationData == null || calibrationData.Status != CalibrationStatus.Valid)
                throw new ArgumentException("invalid calibration data");

            // Lines count as sharing a calibration when their side 1 roll agrees within 1e-5.
            if (lines.Any(line => Math.Abs(line.CalibrationData.Side1.Roll - calibrationData.Side1.Roll) > 0.00001))
                throw new InvalidOperationException("Cannot process lines with multiple Calibration objects together");

            IMUCalibration calibration = IMUCalibration.CalibrateRollPitch(calibrationData);
            // Corrections are applied to the samples in place after pause and reverse drive
            // removal, so inserted samples are corrected too.
            calibration.ApplyCorrections(data);
            return calibration;
        }
        #endregion

        #region Remove rotated drift from levelings
        private static void RotateLeveling(LevelingData[] levelingList, List<TrolleyIMUDataPoint> data)
        {
            if (levelingList == null || levelingList.Length == 0)
                return;
            // Starts with a boundary of minus infinity, so the first sample always selects
            // leveling 0.
            int levelingIndex = -1;
            double nextLevelingTimestamp = double.NegativeInfinity;
            Quaternion curCorrection = Quaternion.Identity;
            foreach (var point in data)
            {
                // Advances to the last leveling whose start time, converted from milliseconds to
                // seconds, is at or before this sample; the while loop skips any levelings that
                // start before the next sample. Samples before leveling 1 starts, including those
                // before leveling 0, use leveling 0, and after the last leveling the boundary is
                // infinity.
                while (point.TimeStamp >= nextLevelingTimestamp)
                {
                    levelingIndex++;
                    nextLevelingTimestamp = levelingList.Length > levelingIndex + 1
                        ? levelingList[levelingIndex + 1].FirstTimestampMs / 1000.0
                        : double.PositiveInfinity;
                    curCorrection = levelingList[levelingIndex].GetDriftCorrectionWorldFrame();
                }
                point.RotateCoordinateSystem(curCorrection);
            }
        }
        #endregion

        #region Compensation for Pause Drift
        /// <summary>
        /// Compensate yaw drift in the constant yaw segments of the trajectory by
        /// computing an update rotation for the measurements to be constant again.
        /// </summary>
        /// <param name="pauses">The pauses detected</param>
        /// <param name="data">The measurements</param>
        private static void CompensatePauseDrift(IMUEvacuationPause[] pauses, List<TrolleyIMUDataPoint> data)
        {
            // the index where the search for the next pause starts
            int startIndex = 0;
            // Only pauses that were cut without interpolation are compensated. They are taken in
            // time order because the search start only moves forward.
            foreach (var pause in pauses.Where(p => !p.PauseWasInterpolated && p.UserDefinedOdometerOffset < 0.100))
            {
                double endPointTimestamp = pause.Start.TimestampSeconds;
                // First sample after the pause start, which after the cut is the former pause end
                // sample. A result of -1 means none was found and 0 leaves no predecessor, so both
                // are skipped.
                int endIndex = data.FindIndex(startIndex, p => p.TimeStamp > endPointTimestamp);
                if (endIndex > 0)
                {
                    startIndex = endIndex;
                    // Rotation built from the forward vectors on both sides of the cut and applied
                    // to every later sample so the heading across the cut matches; later pauses
                    // add their rotation on top.
                    Quaternion curDrift = new Quaternion(data[endIndex].Forward, data[endIndex - 1].Forward);
                    for (int i = endIndex; i < data.Count; i++)
                    {
                        data[i].RotateCoordinateSystem(curDrift);
                    }
                }
            }
        }
        #endregion

        private static void TransformOdometerToFixedSide(List<TrolleyIMUDataPoint> data)
        {
            IMUTrajectory.TransformOdometerToFixedSide(data, 0.036);
        }

        #region Measured points
        private static DistantReferencePoint[] ConstructReferencePoints(IMUPreprocessorPointOfInterest[] imuPoints, IMUReferencePointInfo[] refPoints)
        {
            var measurements = new DistantReferencePoint[refPoints.Length];

            int i = 0;
            // Reference points are processed in time order, so the result is ordered by timestamp
            // rather than by input order.
            foreach (var refPoint in refPoints.OrderBy(o => o.TimeStampMs))
            {
                int ts = refPoint.TimeStampMs;
                // Matched by exact millisecond timestamp to a reference point of interest; a
                // missing match means the info does not belong to this record.
                IMUPreprocessorPointOfInterest imuPoint = imuPoints.FirstOrDefault(f => f.IsReferencePoint && f.TimestampMs == ts);
                if (imuPoint == null)
                    throw new InvalidDataException("The given reference point timestamps are not in agreement with the given measurements.");

                // A reference point without an odometer-based match after relinking cannot be
                // placed, and it aborts the construction.
                var data = imuPoint.OdometerBasedData ?? throw new ApplicationException();
                measurements[i++] = new DistantReferencePoint(imuPoint.PointNo, data,
                    refPoint.Offset.Lateral, refPoint.Offset.Station, refPoint.Offset.Height,
                    refPoint.Coordinate, imuPoint.Inclination);
            }
            return measurements;
        }
        #endregion

        /// <summary>
        /// Returns, for each timestamp, the nearest sample within maxDeltaTime and throws if none
        /// is close enough. The search resumes at the last index, so timestamps must be ascending;
        /// on a tie the later sample wins.
        /// </summary>
        internal static IEnumerable<TrolleyIMUDataPoint> BinarySearchByTime(List<TrolleyIMUDataPoint> data, IEnumerable<double> timestamps, double maxDeltaTime)
        {
            int index = 0;
            int lastIndex = data.Count - 1;
            foreach (var t in timestamps)
            {
                index = data.BinarySearch(t, s => s.TimeStamp, index, lastIndex);
                if (index >= 0)
                {
                    yield return data[index];
                }
                else
                {
                    // The complement gives the insertion point: 0 means before the first sample,
                    // and beyond lastIndex means after the last.
                    index = ~index;
                    if (index == 0)
                    {
                        var point = data[index];
                        if (Math.Abs(point.TimeStamp - t) > maxDeltaTime)
                            throw new ArgumentOutOfRangeException(string.Format(NumberFormatInfo.InvariantInfo,
                                "Failed to find t={0:R} ±{1:R} index={2}", t, maxDeltaTime, index));
                        yield return point;
                    }
                    else if (index > lastIndex)
                    {
                        var point = data[lastIndex];
                        if (Math.Abs(point.TimeStamp - t) > maxDeltaTime)
                            throw new ArgumentOutOfRangeException(string.Format(NumberFormatInfo.InvariantInfo,
                                "Failed to find t={0:R} ±{1:R} index={2}", t, maxDeltaTime, index));
                        yield return point;
                        // Clamped so the next search range stays valid.
                        index = lastIndex;
                    }
                    else
                    {
                        var before = data[index - 1];
                        var after = data[index];
                        double deltaBefore = Math.Abs(before.TimeStamp - t);
                        double deltaAfter = Math.Abs(after.TimeStamp - t);
                        if (deltaBefore < deltaAfter)
                        {
                            if (deltaBefore > maxDeltaTime)
                                throw new ArgumentOutOfRangeException(string.Format(NumberFormatInfo.InvariantInfo,
                                    "Failed to find t={0:R} ±{1:R} index={2}", t, maxDeltaTime, index));
                            yield return before;
                        }
                        else
                        {
                            if (deltaAfter > maxDeltaTime)
                                throw new ArgumentOutOfRangeException(string.Format(NumberFormatInfo.InvariantInfo,
                                    "Failed to find t={0:R} ±{1:R} index={2}", t, maxDeltaTime, index));
                            yield return after;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like BinarySearchByTime but by unmodified odometer, and builds a sample from the
        /// two neighbours when there is no exact match. Both neighbours must be within maxDeltaOdo;
        /// for example, target 12.340 with neighbours 12.330 and 12.352 passes at 0.025. A gap
        /// wider than twice the tolerance therefore fails even if one side is close.
        /// </summary>
        private static IEnumerable<TrolleyIMUDataPoint> BinarySearchByOdometerAndInterpolate(List<TrolleyIMUDataPoint> data, IEnumerable<double> unmodifiedOdometers, double maxDeltaOdo)
        {
            int index = 0;
            int lastIndex = data.Count - 1;
            foreach (var unmodifiedOdo in unmodifiedOdometers)
            {
                // The range starts at the previous result, so the odometers must be ascending and
                // the data ordered by unmodified odometer.
                index = data.BinarySearch(unmodifiedOdo, s => s.UnmodifiedOdometer, index, lastIndex);
                if (index >= 0)
                {
                    yield return data[index];
                }
                else
                {
                    TrolleyIMUDataPointInterpolation.GetPairFromNegativeBinarySearchIndex(data, index, out TrolleyIMUDataPoint before, out TrolleyIMUDataPoint after);
                    double deltaBefore = before.UnmodifiedOdometer;
                    double deltaAfter = after.UnmodifiedOdometer;
                    if (Math.Abs(deltaBefore - unmodifiedOdo) > maxDeltaOdo || Math.Abs(deltaAfter - unmodifiedOdo) > maxDeltaOdo)
                        throw new ArgumentOutOfRangeException(string.Format(NumberFormatInfo.InvariantInfo,
                            "Failed to find odo={0:R} ±{1:R} index={2}", unmodifiedOdo, maxDeltaOdo, index));

                    yield return TrolleyIMUDataPointInterpolation.Interpolate(unmodifiedOdo, before, after);
                    // Resumes from the insertion point, clamped to the last sample.
                    index = ~index;
                    if (index > lastIndex)
                        index = lastIndex;
                }
            }
        }

        /// <summary>
        /// Null arrays are replaced by empty ones, so the fields are never null when built here.
        /// </summary>
        internal IMUPreprocessing(double imuDataFrequency, LevelingData[] levelings,
            IMUCalibration calibration, MeasuredImuPoint[] validPoints, 
            IMUPointInfo[] invalidPoints, DistantReferencePoint[] distantReferencePoints)
        {
            ImuDataFrequency = imuDataFrequency;
            Levelings = levelings ?? Array.Empty<LevelingData>();
            Calibration = calibration;
            ValidPoints = validPoints ?? Array.Empty<MeasuredImuPoint>();
            InvalidPoints = invalidPoints ?? Array.Empty<IMUPointInfo>();
            DistantReferencePoints = distantReferencePoints ?? Array.Empty<DistantReferencePoint>();
        }

        /// <summary>
        /// Adds distant reference points to a result that has none; an empty list, or a result that
        /// already has some, is rejected. The other arrays are shared with existing, while the list
        /// is copied.
        /// </summary>
        internal IMUPreprocessing(IMUPreprocessing existing, IList<DistantReferencePoint> distantReferencePoints)
        {
            if (existing == null) throw new ArgumentNullException(nameof(existing));
            if (distantReferencePoints == null) throw new ArgumentNullException(nameof(distantReferencePoints));
            if (distantReferencePoints.Count == 0) throw new ArgumentException(distantReferencePoints.ToString(), nameof(distantReferencePoints));

            if (existing.DistantReferencePoints.Length != 0)
                throw new InvalidOperationException();
            ImuDataFrequency = existing.ImuDataFrequency;
            Levelings = existing.Levelings;
            Calibration = existing.Calibration;
            ValidPoints = existing.ValidPoints;
            InvalidPoints = existing.InvalidPoints;
            DistantReferencePoints = distantReferencePoints.ToArray();
        }

        /// <summary>
        /// Copy that shares all arrays with clone.
        /// </summary>
        internal IMUPreprocessing(IMUPreprocessing clone)
        {
            if (clone == null) throw new ArgumentNullException(nameof(clone));
            ImuDataFrequency = clone.ImuDataFrequency;
            Levelings = clone.Levelings;
            Calibration = clone.Calibration;
            ValidPoints = clone.ValidPoints;
            InvalidPoints = clone.InvalidPoints;
            DistantReferencePoints = clone.DistantReferencePoints;
        }

        /// <summary>
        /// Samples per second of the raw record, measured before any samples were removed or
        /// inserted.
        /// </summary>
        internal readonly double ImuDataFrequency;
        /// <summary>
        /// Filtered levelings, ordered by end timestamp.
        /// </summary>
        internal readonly LevelingData[] Levelings;
        internal readonly IMUCalibration Calibration;
        internal readonly MeasuredImuPoint[] ValidPoints;
        internal readonly IMUPointInfo[] InvalidPoints;
        internal readonly DistantReferencePoint[] DistantReferencePoints;

        #endregion
    }
}
