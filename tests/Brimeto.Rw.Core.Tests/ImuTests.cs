/*
 * Runs IMU processing on synthetic data. A 20 s straight northward run from StraightRun, with
 * calibration sides from Calibration, goes through both the preview trajectory and a global
 * trajectory fitted to two reference points. Further tests check the calibration status for the
 * yaw difference between sides, that two-sided alignment finishes on noisy means, how a warning
 * status message prints, and the motion detector's state on a raw message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brimeto.Rw.Core.Devices.IMU;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.IMU.AlignmentExternal;
using Brimeto.Rw.Core.IMU.Models;
using Brimeto.Rw.Core.IMU.Models.Config;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.IMU.MotionDetection;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.VectorMath;
using Xunit;

namespace Brimeto.Rw.Core.Tests
{
    public class ImuTests
    {
        private static CalibrationData Calibration(double yaw2)
        {
            // The first side's yaw is 0, so yaw2 alone sets the difference between the sides that
            // Status checks.
            var time = DateTimeOffset.UtcNow.AddHours(-1);
            return new CalibrationData(new CalibrationDataOneSide(0, time, 0.01, 0.02, 0.0),
                new CalibrationDataOneSide(1000, time.AddSeconds(1), -0.01, -0.02, yaw2));
        }

        // 20 s at 1 m/s, 100 samples per second, level and heading north (yaw 0)
        private static List<TrolleyIMUDataPoint> StraightRun() => Enumerable.Range(0, 2001)
            .Select(i => new TrolleyIMUDataPoint(i / 100.0, i / 100.0, i / 100.0, 1.435, 0, 0, 0))
            .ToList();

        [Fact]
        public void Preview_trajectory_of_a_straight_run_heads_north()
        {
            var raw = StraightRun();
            var points = new List<IMUPointInfo>
            {
                new IMUPointInfo("1", MeasurementPointType.StartPoint, 1000, null, 0, 0),
                new IMUPointInfo("2", MeasurementPointType.StopPoint, 19000, null, 0, 0),
            };
            // Point times are in milliseconds, while sample times are in seconds. So 1000 and
            // 19000 pick the samples at 1 s and 19 s, which are 18 m apart at 1 m/s along +Y,
            // checked to one decimal.
            var line = new IMUMeasurementLineInfo(points, (LevelingData)null, Calibration(Math.PI));

            var processor = IMUDataProcessor.PreviewTrajectory(raw, line, 1.435, 1.5);

            Assert.Equal(2, processor.MeasuredPoints.Length);
            var start = processor.MeasuredPoints[0].IMUData.Position;
            var stop = processor.MeasuredPoints[1].IMUData.Position;
            Assert.Equal(18, stop.Y - start.Y, 1);
            Assert.Equal(0, stop.X - start.X, 1);
        }

        [Fact]
        public void Global_trajectory_runs_through_its_reference_points()
        {
            var raw = StraightRun();
            var points = new List<IMUPointInfo>
            {
                new IMUPointInfo("1", MeasurementPointType.StartPoint, 1000, null, 0, 0),
                new IMUPointInfo("R1", MeasurementPointType.ReferencePoint, 2000, null, 0, 0),
                new IMUPointInfo("R2", MeasurementPointType.ReferencePoint, 18000, null, 0, 0),
                new IMUPointInfo("2", MeasurementPointType.StopPoint, 19000, null, 0, 0),
            };
            var line = new IMUMeasurementLineInfo(points, (LevelingData)null, Calibration(Math.PI));
            var data = new IMUProcessorData(1.435, 1.5, line, raw);
            // The references lie 16 m apart at 2 s and 18 s, which matches the run's 1 m/s, so the
            // fitted trajectory should pass through them.
            var referencePoints = new[]
            {
                new IMUReferencePointInfo(new CoordinateOffset3D(0, 0, 0), new Point3D(100, 200, 10), 2000),
                new IMUReferencePointInfo(new CoordinateOffset3D(0, 0, 0), new Point3D(100, 216, 10), 18000),
            };

            var result = data.GlobalTrajectory(IMUProcessorSettings.Default, referencePoints, new Progress<int>(), CancellationToken.None);

            Assert.False(result.IsPreviewTrajectory);
            // The sample at 18.0 s is the one reference R2 points to with 18000. It must lie
            // within 1 cm of (100, 216, 10).
            var synced = data.ImuData.Single(d => d.TimeStamp.Equals(18.0)).Position;
            Assert.True(synced.Distance(new Point3D(100, 216, 10)) < 0.01, synced.ToString());
        }

        [Fact]
        public void Calibration_sides_must_face_opposite_directions()
        {
            Assert.Equal(CalibrationStatus.Valid, Calibration(Math.PI).Status);
            Assert.Equal(CalibrationStatus.DeltaYawNot180, Calibration(0.5).Status);
        }

        [Fact]
        public void Two_sided_alignment_of_noisy_means_finishes()
        {
            var latitude = 0.8;
            // The earth rate is AbsoluteRate along (cos lat, 0, −sin lat). The two gyro means see
            // it turned about Z by −0.3 and by −0.3 − π, plus the same bias.
            var earthRate = AlignmentEx.AbsoluteRate * new Vector3D(Math.Cos(latitude), 0, -Math.Sin(latitude));
            var bias = new Vector3D(2e-6, -1e-6, 3e-6);
            // the second side is turned by half a circle; each mean carries a little noise
            var gyro1 = Matrix3D.Rotate(Vector3D.ZAxis, -0.3) * earthRate + bias + new Vector3D(1e-8, -2e-8, 1e-8);
            var gyro2 = Matrix3D.Rotate(Vector3D.ZAxis, -0.3 - Math.PI) * earthRate + bias + new Vector3D(-1e-8, 1e-8, 2e-8);
            var gravity = new Vector3D(0, 0, -9.81);

            // Running the alignment in a task with a ten-second wait makes an alignment that never
            // finishes fail the test instead of hanging it.
            var run = System.Threading.Tasks.Task.Run(() => AlignmentEx.GetAlignment2Sided(gravity, gyro1, gravity, gyro2, new AlignmentMetaData(60, 0, latitude, false)));

            Assert.True(run.Wait(TimeSpan.FromSeconds(10)));
            Assert.True(run.Result.EarthRatePlausible);
        }

        [Fact]
        public void Valid_message_with_a_warning_is_logged_as_warning()
        {
            var message = new ImuDataMessage
            {
                MechanicalStatus = IMUMechanizationStatus.DataValid | IMUMechanizationStatus.MechanicalWarning,
            };

            // DataValid together with MechanicalWarning must not count as initialising, and the
            // text must start with "WARN ".
            Assert.False(message.IsInitializing());
            Assert.StartsWith("WARN ", message.ToString());
        }

        [Fact]
        public void Motion_detector_at_two_hertz_takes_messages()
        {
            var detector = new MotionDetector(2);

            // A raw message with a null payload still yields Idle at 2 Hz.
            Assert.Equal(MotionDetectorStatus.Idle, detector.Update(new ImuRawDataMessage(null), true));
        }
    }
}
