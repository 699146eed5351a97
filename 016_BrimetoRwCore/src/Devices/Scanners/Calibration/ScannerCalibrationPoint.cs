/*
 * Holds one calibration sample, a surveyed reference point and the scanner's measurement of it in
 * world coordinates, and converts both on construction into coordinates relative to the track
 * point under the scanner. ComputeRelativePoints projects the reference point through the device's
 * scanner plane onto the sample's track. It then expresses both points in the track's local axes
 * there (the trolley system) and rotates them into the scanner system with the device's forward
 * transform. Residual and ResidualEstimate compare these points to give ScannerCalibration its
 * error figures.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Projections;
using Brimeto.Rw.Core.Track.TrackInfo;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.Devices.Scanners.Calibration
{
    public class ScannerCalibrationPoint
    {
        /// <summary>
        /// World coordinates serve only as input to ComputeRelativePoints, which runs once in the
        /// constructor.
        /// </summary>
        private readonly Point3D _worldReferencePoint;

        private readonly Point3D _worldMeasuredPoint;

        public ScannerCalibrationPoint(string measurement,
                                 string id,
                                 Point3D refPoint,
                                 BSplineTrack track,
                                 ScanGeometry scanGeometry,
                                 int deviceId,
                                 Point3D measuredPoint)
        {
            Measurement = measurement;
            Id = id;
            _worldReferencePoint = refPoint;
            Track = track;
            ScanGeometry = scanGeometry;
            ScannerDeviceId = deviceId;
            _worldMeasuredPoint = measuredPoint;
            ComputeRelativePoints();
        }

        public int ScannerDeviceId { get; }

        public string Measurement { get; }

        public string Id { get; }

        public ILocalTrackPlaneProjectionResult TrackInfo { get; private set; }

        internal BSplineTrack Track { get; }

        internal ScanGeometry ScanGeometry { get; }

        public Point3D RelativeReferencePointTrolleySystem { get; private set;  }

        public Point3D RelativeMeasuredPointTrolleySystem { get; private set;  }

        public Point3D RelativeReferencePoint { get; private set; }

        public Point3D RelativeMeasuredPoint { get; private set; }

        /// <summary>
        /// Vector from the reference point to the measured point, in trolley or scanner
        /// coordinates.
        /// </summary>
        public Vector3D Residual(bool trolleySystem)
        {
            return trolleySystem
                    ? new Vector3D(RelativeReferencePointTrolleySystem, RelativeMeasuredPointTrolleySystem)
                    : new Vector3D(RelativeReferencePoint, RelativeMeasuredPoint);
        }

        /// <summary>
        /// Turns the scanner-system measured point by the fitted rotation and compares it with the
        /// scanner-system reference point. With trolleySystem, both are first mapped back by the
        /// inverse device rotation. Only the rotation is applied here.
        /// </summary>
        public Vector3D ResidualEstimate(bool trolleySystem, Matrix3D calibrationRotation)
        {
            var cpoint = RelativeReferencePoint;
            var cpointUnderTest = calibrationRotation * RelativeMeasuredPoint;

            if (trolleySystem)
            {
                var scannerRotation = GetScannerRotation(true);
                cpoint = scannerRotation * cpoint;
                cpointUnderTest = scannerRotation * cpointUnderTest;
            }

            return new Vector3D(cpoint, cpointUnderTest);
        }

        public override string ToString()
        {
            var res = Residual(true);
            // Distance of the reference point from the scanner-system origin.
            var dist = Point3D.Distance(RelativeReferencePoint, new Point3D(0, 0, 0));
            return string.Format("'{0}' error: {1} for {2:F3}m distance", Id, res, dist);
        }

        private void ComputeRelativePoints()
        {
            // project point in the scanner plane and compute its relative position within
            var plane = ScanGeometry.ComputeRelativeScannerPlane(ScannerDeviceId);
            var projection = new LocalTrackPlaneProjection(Track.LocalTrack, plane, Side.Left);
            ILocalTrackPlaneProjectionResult info;
            // Both points use the projection of the reference point, so they share one origin and
            // one axis set. A failed projection aborts construction, so no half-built sample
            // exists.
            if (!projection.TryProject(_worldReferencePoint, out info))
            {
                throw new System.InvalidOperationException(
                        $"could not project point '{Id}' via scanner plane");
            }
            TrackInfo = info;
            var trackPoint = info.Plane.Point;
            RelativeReferencePointTrolleySystem = CalculateRelativeScanPoint(_worldReferencePoint, info, trackPoint);
            RelativeMeasuredPointTrolleySystem = CalculateRelativeScanPoint(_worldMeasuredPoint, info, trackPoint);

            // Forward device rotation, which takes trolley-system points into the scanner system
            // that the fit works in.
            var rotation = GetScannerRotation();
            RelativeReferencePoint = rotation*RelativeReferencePointTrolleySystem;
            RelativeMeasuredPoint = rotation*RelativeMeasuredPointTrolleySystem;
        }

        private Matrix3D GetScannerRotation(bool inverse = false)
        {
            return inverse
                    ? ScanGeometry.InverseTransform(false, ScannerDeviceId).Transformation
                    : ScanGeometry.ForwardTransform(false, ScannerDeviceId).Transformation;
        }

        /// <summary>
        /// Builds the track's local axes from its forward direction and inclination, and returns
        /// the point's offset from scannerCenter as its components along those axes.
        /// </summary>
        private static Point3D CalculateRelativeScanPoint(Point3D point, ILocalTrackInfo trackInfo, Point3D scannerCenter)
        {
            Vector3D coordinateAxisX, coordinateAxisY, coordinateAxisZ;
            LocalTrackInfoBase.ComputeCoordinateSystem(trackInfo.DirectionForward, true, true, trackInfo.Inclination, out coordinateAxisX, out coordinateAxisY, out coordinateAxisZ);

            var v = new Vector3D(scannerCenter, point);
            return new Point3D(coordinateAxisX.DotProduct(v), coordinateAxisY.DotProduct(v), coordinateAxisZ.DotProduct(v));
        }
    }
}
