/*
 * Recalibrates a two-scanner scan geometry from one point picked once in each scanner's data.
 * TryCreate projects a picked world point onto its device's local track plane on the left rail
 * side. The static TryCalculateCorrection checks that the two points come from devices 0 and 1 and
 * share an equal geometry, then clones that geometry. Depending on the mode, it moves one device's
 * picked point onto the other's, or moves both onto their midpoint. Each correction comes from an
 * angles minimizer and is applied to the device and to its matching stored configuration.
 */
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Projections;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.GedoScan2.Core.FixDualScanGeometry
{
    /// <summary>
    /// Describes a world-space picked point relative to a scanner's local frame.
    /// Holds the track projection result and the local plane used for alignment.
    /// </summary>
    public sealed class PointRelativeToScanner
    {
        #region Private constructors

        /// <summary>
        /// Private, so instances only come from TryCreate, which builds one only after a successful
        /// projection; a null geometry, track or projection throws.
        /// </summary>
        private PointRelativeToScanner(
            int deviceId,
            ScanGeometry scanGeo,
            BSplineTrack track,
            Point3D pickedPoint,
            ILocalTrackPlaneProjectionResult projection)
        {
            DeviceId = deviceId;
            ScanGeo = scanGeo ?? throw new ArgumentNullException(nameof(scanGeo));
            Track = track ?? throw new ArgumentNullException(nameof(track));
            PickedPoint = pickedPoint;
            ScannerPlaneProjection = projection ?? throw new ArgumentNullException(nameof(projection));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Picks where this device's picked point should land: on the other device's picked point,
        /// or in mixed mode on the midpoint of both so each device moves half the distance. Passing
        /// null or this instance throws.
        /// </summary>
        private bool TryCalculateCorrection(PointRelativeToScanner other, bool mixedMode, out ScanGeometryDevice result)
        {
            if (other is null || other == this)
            {
                throw new ArgumentException(other?.ToString());
            }

            // Example: picked points with x of 1.0 and 1.2 give a mixed-mode target x of 1.1;
            // outside mixed mode the target x is the other point's value.
            var target = mixedMode
                ? 50.0 / 100.0 * PickedPoint + 50.0 / 100.0 * other.PickedPoint
                : other.PickedPoint;

            return TryCalculateCorrection(target, out result);
        }

        /// <summary>
        /// Both points are made relative to the same origin and rotated by the same inverse, so the
        /// minimizer compares them in the scanner plane's right/forward/up frame rather than in
        /// world axes.
        /// </summary>
        private bool TryCalculateCorrection(Point3D targetWorld, out ScanGeometryDevice result)
        {
            // The origin is the left rail inner edge because TryCreate always projects with
            // Side.Left.
            var origin = ScannerPlaneProjection.LeftRailAtInnerEdge;

            var pickedPointRelToOrigin = PickedPoint - origin;
            var targetPointRelToOrigin = targetWorld - origin;

            var coordSys = new CoordinateSystem3D(
                ScannerPlaneProjection.DirectionRight,
                ScannerPlaneProjection.DirectionForward,
                ScannerPlaneProjection.DirectionUpwards);
            // The inverse rotation turns a world-space offset into components along right, forward
            // and up.
            var inverse = coordSys.GetInverseRotation();

            var picked = inverse * pickedPointRelToOrigin;
            var target = inverse * targetPointRelToOrigin;

            // The minimizer receives this point's own ScanGeo, not the clone being edited, so in
            // mixed mode the device 0 correction is computed without the device 1 change already
            // applied to the clone.
            var optimizer = new DeviceCalibrationAnglesMinimizer(ScanGeo, DeviceId, picked, target);
            return optimizer.TryOptimize(out result);
        }

        #endregion

        #region Public properties

        public int DeviceId { get; }

        public ScanGeometry ScanGeo { get; }

        public BSplineTrack Track { get; }

        public Point3D PickedPoint { get; }

        public ILocalTrackPlaneProjectionResult ScannerPlaneProjection { get; }
        
        #endregion

        #region Public methods

        /// <summary>
        /// Attempts to construct a <see cref="PointRelativeToScanner"/> by projecting a world point onto the scanner's local plane.
        /// </summary>
        /// <param name="deviceId">Identifier of the scanner device.</param>
        /// <param name="scanGeo">Scan geometry containing device information.</param>
        /// <param name="track">Track used for projection.</param>
        /// <param name="pickedPoint">Original world-space point.</param>
        /// <param name="result">The resulting <see cref="PointRelativeToScanner"/> when successful.</param>
        /// <returns><c>true</c> if construction succeeded; otherwise, <c>false</c>.</returns>
        public static bool TryCreate(
            int deviceId,
            ScanGeometry scanGeo,
            BSplineTrack track,
            Point3D pickedPoint,
            out PointRelativeToScanner result)
        {
            // Validate required inputs
            if (scanGeo is null || track is null)
            {
                result = default;
                return false;
            }

            // Compute the scanner's position relative to the track
            var scannerPlaneRel = scanGeo.ComputeRelativeScannerPlane(deviceId);

            // Project the world point onto the local track plane
            #pragma warning disable S4487
            var projection = new LocalTrackPlaneProjection(track.LocalTrack, scannerPlaneRel, Side.Left);
            #pragma warning restore S4487
            // On a failed projection no instance is created, and the caller gets false with a null
            // result.
            if (projection.TryProject(pickedPoint, out var projectionResult))
            {
                // Create the result object if the projection is successful
                result = new PointRelativeToScanner(deviceId, scanGeo, track, pickedPoint, projectionResult);
                return true;
            }

            // If projection fails, set result to null and return false
            result = default;
            return false;
        }

        /// <summary>
        /// Requires point0 from device 0 and point1 from device 1, both with equal geometries;
        /// otherwise it throws. The correction is applied to the geometry returned by Clone(true),
        /// which is handed out only on success; on failure the result is null.
        /// </summary>
        public static bool TryCalculateCorrection(
            PointRelativeToScanner point0,
            PointRelativeToScanner point1,
            FixDualScanGeometryMode mode,
            out ScanGeometry result)
        {
            ArgumentNullException.ThrowIfNull(point0);
            ArgumentNullException.ThrowIfNull(point1);
            if (point0.DeviceId != 0) throw new ArgumentException($"{point0.DeviceId}", nameof(point0));
            if (point1.DeviceId != 1) throw new ArgumentException($"{point1.DeviceId}", nameof(point1));
            if (!point0.ScanGeo.Equals(point1.ScanGeo)) throw new InvalidOperationException($"{point1.ScanGeo}");


            var geo = point0.ScanGeo.Clone(true);
            // Only two-device geometries are handled, since the modes address devices 0 and 1 by
            // index.
            if (geo.NumberOfDevices != 2) throw new InvalidOperationException($"{geo}");

            if (TryCalculateCorrectionInternal(mode, geo, point0, point1))
            {
                result = geo;
                return true;
            }
            else
            {
                result = default;
                return false;
            }
        }

        /// <summary>
        /// KeepTopFixBottom corrects only device 1, and KeepBottomFixTop corrects only device 0.
        /// Mixed mode corrects device 1 first, then device 0. The &amp;&amp; skips device 0 if
        /// device 1 fails; that clone already holds device 1's change, but it is discarded because
        /// the caller returns false.
        /// </summary>
        private static bool TryCalculateCorrectionInternal(FixDualScanGeometryMode mode, ScanGeometry geo, PointRelativeToScanner point0, PointRelativeToScanner point1)
        {
            return mode switch
            {
                FixDualScanGeometryMode.KeepTopFixBottom => TryFixDevice1(geo, false, point0, point1),
                FixDualScanGeometryMode.KeepBottomFixTop => TryFixDevice0(geo, false, point0, point1),
                FixDualScanGeometryMode.FixBothMixedMode =>
                    TryFixDevice1(geo, true, point0, point1) && TryFixDevice0(geo, true, point0, point1),
                _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, null)
            };
        }

        /// <summary>
        /// Applies the correction to geometry entry 0 and to any stored configuration with the same
        /// device id and config name. If no configuration matches, the result still counts as
        /// success.
        /// </summary>
        private static bool TryFixDevice0(ScanGeometry geo, bool mixedMode, PointRelativeToScanner point0, PointRelativeToScanner point1)
        {
            if (!point0.TryCalculateCorrection(point1, mixedMode, out var cal0)) return false;

            geo[0]!.ApplyCalibration(cal0);

            // configurations could have been reset when properties were changed (notably on dual scanner geometries)
            var device0 = geo.Configurations?.FirstOrDefault(f => f.DeviceId == cal0.DeviceId && f.ConfigName == cal0.ConfigName);
            if (device0 is null) return true;

            device0.ApplyCalibration(cal0);

            return true;
        }

        /// <summary>
        /// Mirrors TryFixDevice0 for device 1, moving point1 toward point0 or toward the midpoint.
        /// </summary>
        private static bool TryFixDevice1(ScanGeometry geo, bool mixedMode, PointRelativeToScanner point0, PointRelativeToScanner point1)
        {
            if (!point1.TryCalculateCorrection(point0, mixedMode, out var cal1)) return false;

            geo[1]!.ApplyCalibration(cal1);

            // configurations could have been reset when properties were changed (notably on dual scanner geometries)
            var device1 = geo.Configurations?.FirstOrDefault(f => f.DeviceId == cal1.DeviceId && f.ConfigName == cal1.ConfigName);
            if (device1 is null) return true;

            device1.ApplyCalibration(cal1);

            return true;
        }

        #endregion
    }
}
