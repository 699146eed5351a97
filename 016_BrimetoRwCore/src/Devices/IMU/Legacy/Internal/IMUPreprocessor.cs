/*
 * Turns one combined stream of trolley IMU samples into data ready for trajectory computation,
 * editing the sample list in place. PreprocessData runs a fixed sequence: markers and pauses are
 * collected first, then height references are remapped, pause stretches are cut and bridged,
 * reverse-drive stretches are removed, reference points are built, roll/pitch is calibrated,
 * leveling rotations are applied and heading drift after pauses is removed. Several steps check
 * and then set flags on the shared ProcessingTaskList and raise its Progress, so a step already
 * marked done is skipped on a later call. Points of interest hold references to sample objects,
 * and later steps find or relink samples through them.
 */
namespace Brimeto.Rw.Core.Devices.IMU.Legacy.Internal {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Rw.Core.IMU.Models.Measurements;
    using Rw.Core.VectorMath;
    using Core.Devices.IMU.Processing;
    using Interpolation.Functions;
    using Processing.Internal;

    /// <summary>
    /// Class to perform all the necessary pre processing before preparing the imu data for SAON, which includes:
    ///     - remapping height references to the new odometer values
    ///     - removal of the pause regions
    ///     - removal of the reverse drive regions
    ///     - calibration of roll \ pitch measurements
    ///     - leveling transformations
    ///     - pause drift compensation
    ///     - offsets creation for the reference points and gauge check points
    /// </summary>
    internal static class IMUPreprocessor {
        /// <summary>
        /// Combined implementation to preprocess raw data from an IMU, or with the half finished processing results from a classic IMU.
        /// </summary>
        /// <param name="data">the given and processed datalist.</param>
        /// <param name="measurements">the measurement lines info in case of a classic imu dataset otherwise null.</param>
        /// <param name="referencePoints">the measured reference points in case of a classic imu dataset otherwise null.</param>
        /// <param name="taskList">the task list which defines which task to perform.</param>
        /// <returns>a preprocessing info which contained the processing results.</returns>
        internal static IMUPreprocessingInfo PreprocessData(this List<TrolleyIMUDataPoint> data, IList<IMUMeasurementLineInfo> measurements, IList<IMUReferencePointInfo> referencePoints, ProcessingTaskList taskList) {
            //first step is to extract in the given and processed data\measurements all the data which state somekinde of marker type like HeightReferencePoint, StartPoint or StopPoint
            //all this information are needed afterwards to calculate and used to remove the introduced shifts.
            IMUPreprocessorPointOfInterest[] pois = IMUPreprocessorPointOfInterest.Enumerate(measurements, data).ToArray();
            //the pause info list are needed to remove contained pause points and moving the odometer values to be consinstent over the whole time line.
            IMUEvacuationPause[] evacuationPauses = IMUEvacuationPause.EnumeratePauses(pois).ToArray();

            //now lets calculate the measurement data frequency which hold true even if there is a gap during a track evacuation.
            double dataFrequency = data.Count / (data[data.Count - 1].TimeStamp - data[0].TimeStamp);
            //in the next steps we are locating all valid leveling data sets
            //and ordering the list by their end timestamp, to be in accordance with the measurement data
            List<LevelingData> levelingList = measurements.SelectMany(m => m.LevelingList).Where(l => IsValidLeveling(l, evacuationPauses)).OrderBy(l => l.LastTimestampMs).ToList();

            //now we did the first step and collected all the necessary data in the poi list.
            //so its time to map the final height references from the odometer values of the following points to the last of the point timestamp location.
            RemapHeightReferencePoints(data, pois);

            //both pauses mode: removing the data in the regions between the start and stop pauses are done in the second step
            //and we interpolate the transition region, between the pause and the drive, afterwards.
            RemoveAndInterpolatePauseRegions(data, evacuationPauses);

            //next step is removing the reverse drive regions
            RemoveReverseDriveRegions(data, taskList, pois);

            //referencepoints are need for height and gauge checks to prepare them for SAON we need to construct distant reference points
            List<DistantReferencePoint> referencePointList = taskList.FixpointsNeeded()
                ? ConstructReferencePoints(pois, referencePoints)
                : new List<DistantReferencePoint>();

            //lets calibrate the roll & pitch values, to eliminate the determined (white noise) angular error from the measurements
            IMUCalibration calibration = CalibrateRollPitch(data, measurements, taskList);

            //now we are correcting the measured accelerometer\gyroscope values with the given leveling offsets.
            LevelingData[] levelingTable = levelingList.ToArray();
            // RotateLeveling walks the table in order and switches at each entry's
            // FirstTimestampMs, so the table must be in time order. It runs after all sample
            // removal and insertion, so interpolated pause samples are rotated too.
            RotateLeveling(levelingTable, data, taskList);

            //removing any directional drifts introduced by the IMU in the pause regions.
            CompensatePauseDrift(evacuationPauses, data);

            //now we should have calculated the following output data to safe all calculation costs a new data class will be constructed and returned.
            //the significant timestamp\odometer measures and in the output stored,
            //the trajectory points as result of the imu-processing
            //the measured points from the old classic dataset
            //the calibration object which holds all the roll-pitch error determination.
            //the first leveling to give a total overview of the alignment
            List<MeasuredImuPoint> trajectoryPoints = pois.Where(w => w.IsValid).Select(s => s.ToMeasuredImuPoint()).ToList();
            // Points of interest invalidated along the way, such as height references dropped by
            // RemapHeightReferencePoints, are returned as measured point info instead of
            // trajectory points.
            List<IMUPointInfo> measuredPoints = pois.Where(w => !w.IsValid).Select(s => s.GetPointInfo()).ToList();
            // dataFrequency was taken before any samples were cut or added, so it is the raw
            // sample count over the raw time span, e.g. 12000 samples over 120 s give 100.
            return new IMUPreprocessingInfo(trajectoryPoints, measuredPoints, calibration, levelingTable, dataFrequency, referencePointList);
        }

        ///<summary>
        /// check if a leveling is still valid and not contained in a pause region or disturbed by extrem shifts.
        ///</summary>
        ///<param name="leveling">the leveling to validate.</param>
        ///<param name="evacuationPauses">the list of all pause regions.</param>
        /// <returns>true if is is still valid otherwise false.</returns>
        private static bool IsValidLeveling(LevelingData leveling, IMUEvacuationPause[] evacuationPauses) {
            // Null levelings are dropped.
            if (leveling == null)
                return false;
            // A leveling outside every pause region is always kept.
            if (!evacuationPauses.Any(a => a.Contains(leveling)))
                return true;
            double maxpauseLevelingAngle = IMUDataProcessor.MaxPauseLevelingAngle;
            // Inside a pause, the leveling is kept only when both the roll and pitch magnitudes
            // are strictly below the shared limit.
            return Math.Abs(leveling.Roll) < maxpauseLevelingAngle && Math.Abs(leveling.Pitch) < maxpauseLevelingAngle;
        }

        /// <summary>
        /// check both marker sets for height checks, select the height referencepoints and map them to the end of their previous region.
        /// </summary>
        /// <param name="data">the given imu data</param>
        /// <param name="pois">the marker set form the given imu-data</param>
        private static void RemapHeightReferencePoints(List<TrolleyIMUDataPoint> data, IMUPreprocessorPointOfInterest[] pois) {
            // Positions in pois of the valid height references, in time order; they are used to
            // read and invalidate entries later in this method.
            List<int> referencePoints = pois.Where(p => p.IsValid && p.IsHeightReference).OrderBy(p => p.TimestampMs).Select(p => Array.IndexOf(pois, p)).ToList();
            if (!referencePoints.Any())
                return;

            // nextReference counts the references already passed. After the first reference,
            // nextReferenceData is the sample with the lowest unmodified odometer seen since the
            // latest reference time.
            int nextReference = 0;
            double nextTimestamp = pois[referencePoints[0]].TimestampSeconds;
            TrolleyIMUDataPoint nextReferenceData = data[0];

            // After the last reference, the scan continues to the last point of interest so the
            // final reference also gets a region.
            double lastTimestamp = pois[pois.Length - 1].TimestampSeconds;

            foreach (TrolleyIMUDataPoint d in data) {
                if (d.TimeStamp >= nextTimestamp) {
                    // When the next reference time (or the end) is reached, the previous reference
                    // is moved onto the lowest-odometer sample of its region if that sample lies
                    // behind it. For example, a reference recorded at 52.3 whose trolley was later
                    // pushed back to 51.8 is remapped to the 51.8 sample.
                    if (nextReference > 0 && pois[referencePoints[nextReference - 1]].OriginalData.UnmodifiedOdometer > nextReferenceData.UnmodifiedOdometer)
                        pois[referencePoints[nextReference - 1]].SetHeightReferenceOdometer(nextReferenceData);

                    // The sample at the reference time starts the new region's minimum search.
                    nextReferenceData = d;
                    nextReference++;
                    if (nextReference >= referencePoints.Count) {
                        // 10E-6 equals 1e-5 seconds; if the last reference already sits at the
                        // last point-of-interest time, no tail region remains and the scan ends.
                        if (Math.Abs(nextTimestamp - lastTimestamp) < 10E-6) //only continue if the previous timestamp value is different from the last timestamp value
                            break;
                        nextTimestamp = lastTimestamp;
                        continue;
                    }
                    nextTimestamp = pois[referencePoints[nextReference]].TimestampSeconds;
                }

                // Before the first reference no minimum is tracked; afterwards, any sample with a
                // lower odometer replaces the candidate.
                if (nextReference == 0 || d.UnmodifiedOdometer >= nextReferenceData.UnmodifiedOdometer)
                    continue;
                nextReferenceData = d;
            }

            // This second pass enforces non-decreasing odometers along the time-ordered
            // references, using the remapped sample where one was set.
            for (int i = 0; i < referencePoints.Count - 1; i++) {
                int first = referencePoints[i];
                int second = referencePoints[i + 1];
                IMUPreprocessorPointOfInterest firstReference = pois[first];
                IMUPreprocessorPointOfInterest secondReference = pois[second];

                TrolleyIMUDataPoint firstData = firstReference.OdometerBasedData ?? firstReference.OriginalData;
                TrolleyIMUDataPoint secondData = secondReference.OdometerBasedData ?? secondReference.OriginalData;

                // A reference ahead of its successor is invalidated and removed, and the loop
                // stays at the same index so the successor is next compared with the following
                // reference. For example, with odometers 10, 5, 20 the 10 is dropped and 5 is then
                // compared with 20.
                if (firstData.UnmodifiedOdometer > secondData.UnmodifiedOdometer) {
                    firstReference.IsValid = false;
                    referencePoints.Remove(first);
                    i--;
                }
            }
        }

        /// <summary>
        /// check the data list for pause regions, remove the containing data and interpolate the transition region between the pause end and the following point.
        /// </summary>
        /// <param name="data">the given imu data set.</param>
        /// <param name="evacuationPauses">the marker set contained all start\stop pauses in the compined dataset.</param>
        private static void RemoveAndInterpolatePauseRegions(List<TrolleyIMUDataPoint> data, IMUEvacuationPause[] evacuationPauses) {
            foreach (IMUEvacuationPause pause in evacuationPauses) {
                // Markers are found by object identity, and the end is searched from the start
                // index so it lies after the start.
                int startIndex = data.IndexOf(pause.Start.OriginalData);
                int endIndex = data.IndexOf(pause.End.OriginalData, startIndex);

                // Everything after the pause is shifted by the user-stated pause distance minus
                // the distance the odometer recorded, e.g. stated 5.0 and recorded 3.2 add 1.8 to
                // every later odometer.
                double compensation = pause.UserDefinedOdometerOffset - pause.ActualOdometerOffset;

                //remove the data within a pause and its markers.
                data.RemoveRange(startIndex + 1, endIndex - startIndex - 1);

                //adjust odometer values
                for (int i = startIndex + 1; i < data.Count; i++) {
                    // Every later sample takes the shifted unmodified odometer as its modified
                    // odometer and loses its position.
                    data[i].UnmodifiedOdometer += compensation;
                    data[i].ModifiedOdometer = data[i].UnmodifiedOdometer;
                    data[i].Position = Point3D.Undefined;
                }

                //interpolate the new pause boarders
                if (pause.UserDefinedOdometerOffset >= 0.1) {
                    // Both markers are kept by the removal, so data[startIndex + 1] is now the end
                    // marker. Samples are filled in between the two when the stated gap is at
                    // least 0.1, and the flag makes CompensatePauseDrift skip this pause.
                    List<TrolleyIMUDataPoint> interpolation = InterpolatePauseRegion(data[startIndex], data[startIndex + 1]).ToList();
                    pause.PauseWasInterpolated = true;
                    data.InsertRange(startIndex + 1, interpolation);
                }
            }
        }

        /// <summary>
        /// interpolate the pause transition region
        /// </summary>
        /// <param name="start">the data point were the interpolation should start</param>
        /// <param name="end">the data point were the interpolation should end</param>
        /// <returns>the interpolated data stream</returns>
        private static IEnumerable<TrolleyIMUDataPoint> InterpolatePauseRegion(TrolleyIMUDataPoint start, TrolleyIMUDataPoint end) {
            // Both yaws are brought into [-π, π]. When they sit on opposite sides of the ±π seam,
            // the negative one is lifted by 2π so interpolation takes the short way round, e.g.
            // 3.1 and -3.1 become 3.1 and about 3.18, and midpoints lie near π rather than near 0.
            double a1 = Core.Units.Angle.Normalize(Core.Units.Angle.FromRad(start.Yaw), -Math.PI, Math.PI).Rad;
            double a2 = Core.Units.Angle.Normalize(Core.Units.Angle.FromRad(end.Yaw), -Math.PI, Math.PI).Rad;
            if (a1 < -Math.PI / 2 && a2 > Math.PI / 2) a1 += 2 * Math.PI;
            if (a2 < -Math.PI / 2 && a1 > Math.PI / 2) a2 += 2 * Math.PI;

            //we interpolate following values for compasation:
            double[] values = { start.UnmodifiedOdometer, end.UnmodifiedOdometer };
            // Odometer is the interpolation key; timestamp, roll, pitch, yaw and gauge each vary
            // linearly between the two end samples.
            double[,] dimensions = {
                { start.TimeStamp, start.Roll, start.Pitch, a1, start.Gauge },
                { end.TimeStamp, end.Roll, end.Pitch, a2, end.Gauge }
            };

            var interpolation = new LinearInterpolation(values, dimensions);

            const double odoStep = 0.01;
            // One sample is made per 0.01 of odometer, strictly between the two ends, so the
            // existing boundary samples are not duplicated.
            for (double odo = start.UnmodifiedOdometer + odoStep; odo < end.UnmodifiedOdometer; odo += odoStep) {
                double[] inter = interpolation.Evaluate(odo);

                //timestamp, roll, pitch, yaw and gauge
                double t = inter[0];
                double r = inter[1];
                double p = inter[2];
                // The interpolated yaw can exceed π after the unwrap, so it is normalised back
                // into [-π, π].
                double y = Core.Units.Angle.Normalize(Core.Units.Angle.FromRad(inter[3]), -Math.PI, Math.PI).Rad;
                double g = inter[4];

                // Both odometers of a filled sample are set to the same key value.
                yield return new TrolleyIMUDataPoint(t, odo, odo, g, r, p, y);
            }
        }

        /// <summary>
        /// check the data for reverse drive regions and remove if necessary.
        /// </summary>
        /// <param name="data">the given data set.</param>
        /// <param name="taskList">the processing list object to determin if there are post processing actions requested.</param>
        /// <param name="pois">the marker set to adjust the odometer values after finalisation.</param>
        private static void RemoveReverseDriveRegions(List<TrolleyIMUDataPoint> data, ProcessingTaskList taskList, IMUPreprocessorPointOfInterest[] pois) {
            // If the task list says reverse regions were already removed, only the forward
            // trajectory is rebuilt.
            if (taskList.RemoveReverseDirveRegions) {
                IMUTrajectory.LinearForwardTrajectory(data);
                return;
            }
            // Odometers of all points of interest are read before removal, using the remapped
            // sample where one exists and capped at the odometer of the last point of interest.
            double odoMax = pois[pois.Length - 1].OriginalData.UnmodifiedOdometer;
            double[] odoValues = pois.Select(s => Math.Min((s.OdometerBasedData ?? s.OriginalData).UnmodifiedOdometer, odoMax)).ToArray();

            IMUTrajectory.RemoveReverseDriveRegions(data);

            // After removal, points of interest are relinked to the samples found at those
            // odometer values; ConstructReferencePoints later reads these links as
            // OdometerBasedData.
            TrolleyIMUDataPoint[] referencePoints = IMUTrajectory.GetPointsOfInterestByOdometer(data, odoValues);
            IMUPreprocessorPointOfInterest.LinkOdometerBasedMatchesAfterDataRemoval(pois, referencePoints);

            // The flag is set so that a second call takes the short path above.
            taskList.RemoveReverseDirveRegions = true;
            IMUTrajectory.LinearForwardTrajectory(data);
            taskList.Progress = 20;
        }

        /// <summary>
        /// construct distance reference points if needed from the given imu data set and reference points info.
        /// </summary>
        /// <param name="pois"> the marker set to map the locations and attaching position to the refence points.</param>
        /// <param name="references">the reference point info.</param>
        /// <returns>a list of distance reference points.</returns>
        private static List<DistantReferencePoint> ConstructReferencePoints(IMUPreprocessorPointOfInterest[] pois, IList<IMUReferencePointInfo> references) {
            var referencePointList = new List<DistantReferencePoint>();
            // Reference infos are handled in time order. Each must match a reference-point marker
            // with exactly the same millisecond timestamp, otherwise the input is rejected.
            foreach (var reference in references.OrderBy(o => o.TimeStampMs)) {
                int ts = reference.TimeStampMs;
                IMUPreprocessorPointOfInterest point = pois.FirstOrDefault(f => f.IsReferencePoint && f.TimestampMs == ts);

                if (point == null)
                    throw new System.IO.InvalidDataException("The given reference point timestamps are not in agreement with the given measurements.");

                // The marker must already be linked to a sample by odometer; an unlinked marker
                // throws.
                TrolleyIMUDataPoint linked = point.OdometerBasedData;
                if (linked == null)
                    throw new ApplicationException();

                referencePointList.Add(new DistantReferencePoint(point.PointNo, linked, reference.Offset.Lateral, reference.Offset.Station, reference.Offset.Height, reference.Coordinate, point.Inclination));
            }
            return referencePointList;
        }

        /// <summary>
        /// perform roll & pitch calibration if indicated by the task list, otherwise return null.
        /// </summary>
        /// <param name="data">the given imu data set.</param>
        /// <param name="lines">the measurement lines info.</param>
        /// <param name="taskList">the processing task list to determin if the roll & pitch calibration should be performed or not.</param>
        /// <returns>the calibration data object, or null if no roll_pitch calibration was performed.</returns>
        private static IMUCalibration CalibrateRollPitch(IList<TrolleyIMUDataPoint> data, IList<IMUMeasurementLineInfo> lines, ProcessingTaskList taskList) {

            // Returns null when calibration is already marked done on the task list or there are
            // no measurement lines.
            if (taskList.CallibrateRollPitch || lines == null || !lines.Any())
                return null;

            //take the calibration of the first measurement line
            Rw.Core.IMU.Models.Config.CalibrationData lastFoundCalibration = lines[0].CalibrationData;
            //we should not have different calibration files for one leveled measurement!
            if (lines.Any(l => l.CalibrationData == null))
                throw new ArgumentException("invalid calibration data");
            foreach (IMUMeasurementLineInfo i in lines)
                if (Math.Abs(i.CalibrationData.Side1.Roll - lastFoundCalibration.Side1.Roll) > 10E-6)
                    throw new InvalidOperationException("Cannot process lines with multiple Calibration objects together");

            // Only a calibration with Valid status is accepted; the loop above has already
            // required every line to match it on Side1 roll within 1e-5.
            if (lastFoundCalibration == null || lastFoundCalibration.Status != Rw.Core.IMU.Models.Config.CalibrationStatus.Valid)
                throw new ArgumentException("invalid calibration data");

            IMUCalibration calibration = IMUCalibration.CalibrateRollPitch(lastFoundCalibration);
            // Corrections are applied to the samples in place.
            calibration.ApplyCorrections(data);

            // Progress is set to a fixed 40 here, while RotateLeveling adds 10 to whatever value
            // is current.
            taskList.CallibrateRollPitch = true;
            taskList.Progress = 40;
            return calibration;
        }

        /// <summary>
        /// apply the given leveling offsets to the accelerometer and gyroscope values.
        /// </summary>
        /// <param name="levelingList">the list of the considered measurement level.</param>
        /// <param name="data">the imu data to align.</param>
        /// <param name="taskList">the task list to determin if the levelings should applied or not.</param>
        public static void RotateLeveling(LevelingData[] levelingList, List<TrolleyIMUDataPoint> data, ProcessingTaskList taskList) {
            // Skipped when leveling is already marked done, when either input is null or when the
            // table is empty.
            if (taskList.AccelerometerPreprocessing || levelingList == null || data == null)
                return;
            if (levelingList.Length == 0)
                return;

            // Starting at -1 with a threshold of negative infinity forces the first sample to load
            // leveling 0, which then also covers any samples before its own start.
            int currentLeveling = -1;
            double nextTimestamp = Double.NegativeInfinity;
            Quaternion rotation = Quaternion.Identity;
            foreach (TrolleyIMUDataPoint d in data) {
                // A loop rather than a single check lets several levelings be passed at once. For
                // example, a sample at 30 s with levelings starting at 0, 10 and 20 s advances
                // straight to the 20 s one. The last leveling gets an infinite threshold and
                // covers all remaining samples.
                while (d.TimeStamp >= nextTimestamp) {
                    currentLeveling++;
                    nextTimestamp = levelingList.Length > currentLeveling + 1 ? ((double)levelingList[currentLeveling + 1].FirstTimestampMs) / 1000 : Double.PositiveInfinity;
                    rotation = levelingList[currentLeveling].GetDriftCorrectionWorldFrame();
                }
                d.RotateCoordinateSystem(rotation);
            }

            taskList.Progress += 10;
            taskList.AccelerometerPreprocessing = true;
        }

        /// <summary>
        /// estimate and remove any positioning drifts in the identified pause regions.
        /// </summary>
        /// <param name="pauses">the pause object list to identify actual pause regions.</param>
        /// <param name="data">the considered data set.</param>
        private static void CompensatePauseDrift(IMUEvacuationPause[] pauses, List<TrolleyIMUDataPoint> data) {
            // startIndex carries over, so each search continues after the previous pause; this
            // relies on the pauses being in time order.
            int startIndex = 0;
            // Only pauses not bridged by interpolation are handled, namely those whose stated
            // odometer gap is below 0.1.
            foreach (IMUEvacuationPause pause in pauses.Where(p => !p.PauseWasInterpolated && p.UserDefinedOdometerOffset < 0.1)) {
                double startTimestamp = pause.Start.TimestampSeconds;
                // continueIndex is the first sample after the pause start. A value of -1 (no such
                // sample) or 0 (no preceding sample) skips the pause.
                int continueIndex = data.FindIndex(startIndex, p => p.TimeStamp > startTimestamp);
                if (continueIndex <= 0)
                    continue;
                startIndex = continueIndex;

                // The rotation is built from the forward directions of the first sample after the
                // pause and the last one before it. It is applied to all remaining samples, so
                // later pause corrections add on top of earlier ones.
                Quaternion compensationRotation = new Quaternion(data[continueIndex].Forward, data[continueIndex - 1].Forward);
                for (int j = continueIndex; j < data.Count; j++)
                    data[j].RotateCoordinateSystem(compensationRotation);
            }
        }
    }
}
