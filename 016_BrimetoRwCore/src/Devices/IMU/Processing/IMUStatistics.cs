/*
 * Summarizes one processed IMU measurement run for quality display. The constructor validates the
 * trajectory and derives the sample count, duration and odometer lengths from its first and last
 * samples. It also copies the mechanical calibration offsets and levelling figures, samples
 * velocities, and counts pause regions among the valid points. Start and end points are the first
 * and last valid points. Reference rotations and odometer scale come from the last line statistics
 * entry. The static GetPropertyErrorState maps a value to AllFine, Warning or Error using fixed
 * thresholds, and PropertyHasWarnings and PropertyHasErrors build on it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.Utils;

namespace Brimeto.Rw.Core.Devices.IMU.Processing
{
    /// <summary>
    /// The debugger text reads StartPoint and EndPoint, which throw when MeasuredPoints is empty.
    /// </summary>
    [DebuggerDisplay("Count={NumImuPoints}: t0={StartPoint.TimestampMs} - t1={EndPoint.TimestampMs}")]
    public class IMUStatistics
    {
        public IMUStatistics(IList<TrolleyIMUDataPoint> imuData, 
                             double dataFrequency, 
                             IMUCalibration mechanicalCalibration, 
                             LevelingData leveling,
                             IMULineStatistics lineStatistics,
                             IList<IMUPointInfo> removedPoIs,
                             IEnumerable<MeasuredImuPoint> validPoIs)
        {
            // A null trajectory throws ArgumentNullException. An empty trajectory, or one whose
            // first sample has no position, throws ArgumentException. Only the first sample's
            // position is checked.
            if (imuData == null)
            {
                throw new ArgumentNullException();
            }

            if (imuData.Count == 0 || imuData[0].Position.IsUndefined)
            {
                throw new ArgumentException("imu data undefined");
            }

            NumImuPoints = imuData.Count;
            DataFrequency = dataFrequency;
            RemovedMeasurementPoints = removedPoIs;
            // validPoIs is turned into a list here, before the levelling and pause steps below
            // read StartPoint and EndPoint from it.
            MeasuredPoints = validPoIs.ToList();

            // Without a mechanical calibration both offsets are 0, which GetPropertyErrorState
            // rates AllFine.
            if (mechanicalCalibration != null)
            {
                MechanicalRollOffset = mechanicalCalibration.MechanicalRollOffset;
                MechanicalPitchOffset = mechanicalCalibration.MechanicalPitchOffset;
            }
            else
            {
                MechanicalRollOffset = 0d;
                MechanicalPitchOffset = 0d;
            }

            //trajectory quality
            LineStatistics = new List<IMULineStatistics>();
            // At most one line statistics entry is stored here. The reference rotation and scale
            // properties read the last entry or fall back to 0.
            if (lineStatistics != null)
            {
                LineStatistics.Add(lineStatistics);
            }

            var first = imuData[0];
            var last = imuData[imuData.Count - 1];
            // Lengths use only the first and last samples, as absolute differences. The duration
            // below is signed and in the units of TimeStamp.
            OdometerUnmodifiedLength = System.Math.Abs(first.UnmodifiedOdometer - last.UnmodifiedOdometer);
            FixedSideOdometerLength = System.Math.Abs(first.ModifiedOdometer - last.ModifiedOdometer);

            DurationSeconds = last.TimeStamp - first.TimeStamp;

            //leveling
            if (leveling != null)
            {
                LevelingGyroStdX = leveling.StdGyroX;
                LevelingGyroStdY = leveling.StdGyroY;
                LevelingGyroStdZ = leveling.StdGyroZ;
                // RefPointLevelingRotation is set only here. Without levelling it keeps 0, while
                // the other levelling values become NaN.
                RefPointLevelingRotation = leveling.EstimateDriftAngle().Rad;
                // Age is the gap from the levelling's last timestamp to the first valid point,
                // converted from milliseconds. For example, a start at 125000 ms and a levelling
                // end at 5000 ms give 120 s. A levelling that ends after the start clamps to 0.
                // This line needs at least one valid point.
                double ageSec = (StartPoint.TimestampMs - leveling.LastTimestampMs) / 1000d;
                LevelingAgeSeconds = ageSec < 0d ? 0 : ageSec;
            }
            else
            {
                LevelingGyroStdX = LevelingGyroStdY = LevelingGyroStdZ = LevelingAgeSeconds = double.NaN;
            }

            //velocity stats
            GetVelocityStats(imuData);

            //some point stats
            GetRegionNumbers(MeasuredPoints);
        }

        public int NumImuPoints { get; private set; }

        public double DurationSeconds { get; private set; }

        /// <summary>
        /// time in [s] between automatic leveling and measuring first point. If there has been no levelling between
        /// the start of the measurement and the last levelling run preceding the <see cref="StartPoint"/>, 
        /// then <see cref="LevelingAgeSeconds"/> is NaN and <see cref="LevelingGyroStdX"/>, 
        /// <see cref="LevelingGyroStdY"/> and <see cref="LevelingGyroStdZ"/> are NaN
        /// </summary>
        public double LevelingAgeSeconds { get; private set; }

        public double DataFrequency { get; private set; }

        /// <summary>
        /// length of the trajectory according to the unmodifed odometer distance [m]
        /// </summary>
        public double OdometerUnmodifiedLength { get; private set; }

        /// <summary>
        /// length of the trajectory according to the odometer distance modified by the fixed-side convention [m]
        /// </summary>
        public double FixedSideOdometerLength { get; private set; }

        public double MechanicalRollOffset { get; private set; }

        public double MechanicalPitchOffset { get; private set; }

        public int NumPauseRegions { get; private set; }

        public double AvgVelocity { get; private set; }

        public double MaxVelocity { get; private set; }

        /// <summary>
        /// Measurement points of interest (POIs) that were removed during calibration (see
        /// <see cref="IMUCalibrationParameters.RemoveInvalidPois"/>)
        /// </summary>
        public IList<IMUPointInfo> RemovedMeasurementPoints { get; private set; }

        /// <summary>
        /// List of our relevant measurement points of interest (POIs) in the valid interval of the
        /// trajectory (<see cref="StartPoint"/> and <see cref="EndPoint"/>)
        /// </summary>
        public IList<MeasuredImuPoint> MeasuredPoints { get; private set; }

        /// <summary>
        /// Throws InvalidOperationException when there are no valid points; EndPoint behaves the
        /// same.
        /// </summary>
        public MeasuredImuPoint StartPoint
        {
            get
            {
                return MeasuredPoints.First();
            }
        }

        public MeasuredImuPoint EndPoint
        {
            get
            {
                return MeasuredPoints.Last();
            }
        }

        public IList<IMULineStatistics> LineStatistics { get; private set; }

        public double RefPointHorizontalRotation
        {
            get
            {
                // Falls back to 0 when there are no line statistics; otherwise the most recently
                // added entry is used.
                if (LineStatistics == null || !LineStatistics.Any())
                {
                    return 0d;
                }

                return LineStatistics.Last().RefPointHorizontalRotation;
            }
        }

        public double RefPointVerticalRotation
        {
            get
            {
                // Uses the same fallback and last-entry rule as the horizontal rotation.
                if (LineStatistics == null || !LineStatistics.Any())
                {
                    return 0d;
                }

                return LineStatistics.Last().RefPointVerticalRotation;
            }
        }

        /// <summary>
        /// yaw angle of the reference point in [rad] derived from leveling drifts of the 3D gyro sensor
        /// </summary>
        public double RefPointLevelingRotation { get; private set; }

        public double RefPointOdometerScale
        {
            get
            {
                // Uses the same fallback and last-entry rule as the rotations.
                if (LineStatistics == null || !LineStatistics.Any())
                {
                    return 0d;
                }

                return LineStatistics.Last().RefPointOdometerScale;
            }
        }

        /// <summary>
        /// standard deviation of the drifts of the x-component of 3D gyro while levelling preceded the beginning
        /// of the measurement in [deg/s]
        /// </summary>
        public double LevelingGyroStdX { get; private set; }

        /// <summary>
        /// standard deviation of the drifts of the y-component of 3D gyro while levelling preceded the beginning
        /// of the measurement in [deg/s]
        /// </summary>
        public double LevelingGyroStdY { get; private set; }

        /// <summary>
        /// standard deviation of the drifts of the z-component of 3D gyro while levelling preceded the beginning
        /// of the measurement in [deg/s]
        /// </summary>
        public double LevelingGyroStdZ { get; private set; }

        /// <summary>
        /// Get information about excluded points for a <see cref="MeasurementPointType"/>
        /// points (or point pairs in the case of LOCHOLD, PROBE region types)
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public RemovedPointOfInterestInfo GetPointExlusionInfo(MeasurementPointType type)
        {
            // The valid count is all measured points of the type minus the removed points of that
            // type. For example, 5 measured and 2 removed give 3 valid.
            int allCount = this.MeasuredPoints.Count(p => p.Type == type);
            int remCount = this.RemovedMeasurementPoints.Count(p => p.Type == type);
            int validCount = allCount - remCount;

            return new RemovedPointOfInterestInfo(type, remCount, validCount);
        }

        /// <summary>
        /// Source of truth for color codes (green, yellow, red) in Statistics view
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public static bool PropertyHasWarnings(double value, IMUStatisticProperty property)
        {
            // Compares by enum order, so every state ordered at or above Warning returns true.
            if (GetPropertyErrorState(value, property) >= StatisticsPropertyErrorState.Warning)
            {
                return true;
            }
            return false;
        }

        public static bool PropertyHasErrors(double value, IMUStatisticProperty property)
        {
            // Only the Error state counts here.
            if (GetPropertyErrorState(value, property) == StatisticsPropertyErrorState.Error)
            {
                return true;
            }
            return false;
        }

        public static StatisticsPropertyErrorState GetPropertyErrorState(double propertyValue, IMUStatisticProperty property)
        {
            // NOTE don't change original property value (no side effects)

            switch (property)
            {
                case IMUStatisticProperty.MechanicalRollOffset:
                case IMUStatisticProperty.MechanicalPitchOffset:
                    // Offsets within ±0.1 are fine and those beyond ±0.6 are errors; for example,
                    // 0.3 gives Warning.
                    return EvaluateErrorStateSymmetric(propertyValue, 0d, 0.1, 0.6);
                case IMUStatisticProperty.LevelingAgeSeconds:
                    // Above 600 s is a warning and above 1800 s an error. NaN fails every
                    // comparison and so rates AllFine.
                    return EvaluateErrorState(propertyValue, 600, 1800);
                case IMUStatisticProperty.AvgVelocity:
                    // Centred on 1.2: values from 0.4 to 2.0 are fine and 2.2 gives Warning.
                    // Anything above 2.4 or below 0 is an Error.
                    return EvaluateErrorStateSymmetric(propertyValue, 1.2, 0.8, 1.2);
                case IMUStatisticProperty.NumSwitchRegions:
                    // Above 2 warns and above 3 errors, so exactly 3 is only a warning.
                    return EvaluateErrorState(propertyValue, 2, 3);
                case IMUStatisticProperty.RefPointOdometerScale:
                    // A scale of 1.03 deviates by 0.03, which is past 0.01 but within 0.05, so it
                    // gives Warning.
                    return EvaluateErrorStateSymmetric(propertyValue, 1.0, 0.01, 0.05);
                case IMUStatisticProperty.NumTotalImuPoints:
                    // Negating turns the "too few points" test into a "greater than" test. 500
                    // points become -500 > -1000, a Warning; 50 points become -50 > -100, an
                    // Error; 2000 points are fine.
                    return EvaluateErrorState(-propertyValue, -1000, -100);
                default:
                    return StatisticsPropertyErrorState.AllFine;
            }
        }

        private static StatisticsPropertyErrorState EvaluateErrorState(double value, double warning, double error)
        {
            // Both thresholds are strict, so a value equal to a limit stays in the lower state.
            if (value > error) return StatisticsPropertyErrorState.Error;
            else if (value > warning) return StatisticsPropertyErrorState.Warning;
            return StatisticsPropertyErrorState.AllFine;
        }

        private static StatisticsPropertyErrorState EvaluateErrorStateSymmetric(double value, double expected, double warning, double error)
        {
            // The bounds are expected ± error, then expected ± warning, and both are exclusive.
            if (value > expected + error || value < expected - error) return StatisticsPropertyErrorState.Error;
            else if (value > expected + warning || value < expected - warning) return StatisticsPropertyErrorState.Warning;
            return StatisticsPropertyErrorState.AllFine;
        }

        private void GetVelocityStats(IList<TrolleyIMUDataPoint> imuData)
        {
            // Samples velocity with a minimum spacing of 1 in TimeStamp units.
            GetVelocityStats(imuData, 1d);
        }

        /// <summary>
        /// [m/s] Average velocity, computed by odometer difference over time difference
        /// </summary>
        /// <param name="imuData"></param>
        /// <param name="deltaTime"></param>
        private void GetVelocityStats(IList<TrolleyIMUDataPoint> imuData, double deltaTime)
        {
            Func<TrolleyIMUDataPoint, TrolleyIMUDataPoint, double> velocity =
                delegate (TrolleyIMUDataPoint current, TrolleyIMUDataPoint last)
                {
                    // Velocity is the change in unmodified odometer divided by the change in time
                    // between the two samples.
                    return (current.UnmodifiedOdometer - last.UnmodifiedOdometer) / (current.TimeStamp - last.TimeStamp);
                };

            var stats = new OnlineStatistics();
            TrolleyIMUDataPoint last_v = imuData.First();
            // Each sample is compared with the last accepted one. The first iteration compares the
            // first sample with itself; its spacing is zero, so it is skipped and no division by
            // zero occurs. For example, a base at 0.0 and a sample at 1.02 with 1.3 travelled give
            // 1.27, and 1.02 becomes the new base.
            foreach (TrolleyIMUDataPoint cur_v in imuData)
            {
                if (cur_v.TimeStamp - last_v.TimeStamp >= deltaTime)
                {
                    stats.AddData(new double[] { System.Math.Abs(velocity(cur_v, last_v)) });
                    last_v = cur_v;
                }
            }

            // If no two samples are far enough apart, a single absolute value over the whole span,
            // first to last, is used instead.
            if (stats.Count == 0 && imuData.Count >= 2)
            {
                stats.AddData(new double[] { System.Math.Abs(velocity(imuData.Last(), imuData.First())), });
            }

            // The mean and maximum of the collected velocity values.
            AvgVelocity = stats.Mean[0];
            MaxVelocity = stats.Max[0];
        }

        /// <summary>
        /// adds a number of regions (between start and stoppoint ) pause section e.g. a
        /// </summary>
        /// <param name="allPois"></param>
        private void GetRegionNumbers(IList<MeasuredImuPoint> allPois)
        {
            // Only points strictly between the start and end timestamps count, so the interval's
            // own boundary points are excluded.
            var pointsInInterval = allPois != null ? allPois.Where(p => p.TimestampMs > this.StartPoint.TimestampMs && p.TimestampMs < this.EndPoint.TimestampMs).ToList() : null;
            if (allPois == null || !pointsInInterval.Any())
            {
                NumPauseRegions = 0;
                return;
            }

            // Pause regions are counted by their start markers.
            NumPauseRegions = GetNumberOfPoints(pointsInInterval, MeasurementPointType.MeasurementPauseStart);
        }

        private static int GetNumberOfPoints(List<MeasuredImuPoint> relevantPoints, MeasurementPointType type)
        {
            int startCount = relevantPoints.Count(p => p.Type == type);
            // The matching end marker is taken to be the enum value directly after the start type.
            // Two starts and two ends give 2. Two starts and one end throw InvalidDataException,
            // which also aborts the constructor.
            int endCount = relevantPoints.Count(p => p.Type == type + 1);
            if (startCount == endCount)
            {
                return startCount;
            }
            throw new System.IO.InvalidDataException("There are not as many region start as stop points");
        }
    }
}
