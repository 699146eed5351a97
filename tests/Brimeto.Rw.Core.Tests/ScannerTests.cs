/*
 * Exercises scanner calibration and scan geometry against the straight track from TrackTests. The
 * calibration tests turn surveyed targets by a known angle about Y, the axis that track runs
 * along. They then feed each target, as scanned and as surveyed, through AddMeasurementPoint and
 * expect TryCalibrate to recover the angle or report too few targets. Other tests check that
 * GetScanRotation's Z angle matches the inverse transform, and how ScannerType values print.
 */
using System;
using System.Linq;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Devices.Scanners.Calibration;
using Brimeto.Rw.Core.VectorMath;
using Xunit;

namespace Brimeto.Rw.Core.Tests
{
    public class ScannerTests
    {
        [Fact]
        public void Calibration_finds_the_rotation_between_scanned_and_surveyed_targets()
        {
            var track = TrackTests.StraightTrack();
            var geometry = ScanGeometry.FromTemplate(ScannerType.Velnonor);
            var deviceId = geometry.Devices.First().DeviceId;
            var calibration = new ScannerCalibration(geometry, deviceId);
            // the scanner sees every target turned by 10 mrad about the track axis
            var center = new Point3D(0, 100, 0);
            // All three targets share the centre's y of 100, so the 10 mrad turn about Y moves
            // them within their X–Z plane.
            var targets = new[] { new Point3D(-3, 100, 2), new Point3D(3, 100, 2.5), new Point3D(0.5, 100, 5) };
            // each target is scanned in two measurements
            foreach (var measurement in new[] { "m1", "m2" })
            {
                for (var i = 0; i < targets.Length; i++)
                {
                    var scanned = targets[i].RotateAboutPoint(center, Vector3D.YAxis, 0.01);
                    calibration.AddMeasurementPoint(measurement, "P" + i, targets[i], track, geometry, scanned);
                }
            }

            Assert.True(calibration.TryCalibrate());
            // Only the magnitude of RotationY is checked, to two decimals, which leaves the sign
            // of the fitted angle open. No turn about X was applied, so RotationX should be 0.
            Assert.Equal(0.01, System.Math.Abs(calibration.RotationY), 2);
            Assert.Equal(0, calibration.RotationX, 3);
            // A shorter ErrorAfter than ErrorBefore shows the fitted rotation reduces the misfit
            // of the targets.
            Assert.True(calibration.ErrorAfter.Length() < calibration.ErrorBefore.Length());
        }

        [Fact]
        public void Calibration_rotation_is_not_biased_by_a_mount_offset()
        {
            var track = TrackTests.StraightTrack();
            var geometry = ScanGeometry.FromTemplate(ScannerType.Velnonor);
            var calibration = new ScannerCalibration(geometry, geometry.Devices.First().DeviceId);
            // the scanner sees every target turned by 10 mrad about the track axis and shifted by 5 cm
            var center = new Point3D(0, 100, 0);
            // A 5 cm shift in X and Z is added after the turn. The angle check tightens to six
            // decimals, so the shift must not leak into the angle.
            var shift = new Vector3D(0.05, 0, 0.05);
            var targets = new[] { new Point3D(-3, 100, 2), new Point3D(3, 100, 2.5), new Point3D(0.5, 100, 5) };
            foreach (var measurement in new[] { "m1", "m2" })
            {
                for (var i = 0; i < targets.Length; i++)
                {
                    calibration.AddMeasurementPoint(measurement, "P" + i, targets[i], track, geometry, targets[i].RotateAboutPoint(center, Vector3D.YAxis, 0.01) + shift);
                }
            }

            Assert.True(calibration.TryCalibrate());
            Assert.Equal(0.01, System.Math.Abs(calibration.RotationY), 6);
        }

        [Fact]
        public void Scan_rotation_shortcut_matches_the_transform_for_a_non_TX8_scanner()
        {
            var geometry = ScanGeometry.FromTemplate(ScannerType.Velnonor);
            var device = geometry.Devices.First();
            device.ScannerCalibrationZ = 0.002;
            geometry.ScannerIntrinsicCalibrationZ = double.NaN;

            // The device's Z calibration is set to 0.002 and the intrinsic one to NaN. The Z angle
            // from GetScanRotation must then equal element 2 of the XZY angles, which come back
            // ordered X, Y, Z.
            geometry.GetScanRotation(true, out var az, out _, out _, device.DeviceId);

            var angles = geometry.InverseTransform(true, device.DeviceId).Transformation.EulerAnglesFromRotationMatrixXzy();
            Assert.Equal(angles[2], az, 9);
        }

        [Fact]
        public void Calibration_needs_three_targets()
        {
            var track = TrackTests.StraightTrack();
            var geometry = ScanGeometry.FromTemplate(ScannerType.Velnonor);
            var calibration = new ScannerCalibration(geometry, geometry.Devices.First().DeviceId);
            calibration.AddMeasurementPoint("m1", "P0", new Point3D(-3, 100, 2), track, geometry, new Point3D(-3, 100, 2));
            calibration.AddMeasurementPoint("m1", "P1", new Point3D(3, 100, 2), track, geometry, new Point3D(3, 100, 2));

            // Two targets in one measurement are too few, so TryCalibrate returns false and Status
            // names the reason.
            Assert.False(calibration.TryCalibrate());
            Assert.Equal(ScannerCalibrationResult.NotEnoughReferencePoints, calibration.Status);
        }

        /// <summary>
        /// The plug-ins' names of the models are the same values; the geometry files and the
        /// plug-in list print the models' own names.
        /// </summary>
        [Fact]
        public void Scanner_models_print_their_own_names()
        {
            Assert.Equal(new[] { "Velnonor", "BrimetoTX8", "VelnonorX", "VelnonorS", "BrimetoGX50" },
                new[] { ScannerType.VELNONOR_Freestyle_Pout_ScanReader, ScannerType.BrimetoTzf, ScannerType.VELNONOR_Photon_XReg,
                    ScannerType.VELNONOR_Freestyle_Xchange, ScannerType.GScanner }.Select(t => t.ToString()));
            // No value of the enum may print as any of these names.
            Assert.Empty(Enum.GetValues<ScannerType>().Select(t => t.ToString()).Intersect(new[]
                { "GScanner", "BrimetoTzf", "VELNONOR_Freestyle_Xchange", "VELNONOR_Freestyle_Pout_ScanReader", "VELNONOR_Photon_XReg", "GX", "SX", "GX50", "Brimeto_GX50", "X" }));
        }
    }
}
