/*
 * A camera mounted beside a scanner of the scan geometry: its interior orientation and its pose
 * in the scanner frame (translation [m] and rotation angles about X, Y and Z [rad], applied in
 * X, Y, Z order). InverseTransform carries camera coordinates into the trolley frame through the
 * scanner's own inverse transform.
 */
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.Cameras
{
    public class CameraGeometry
    {
        public CameraCalibrationParameters CameraCalibrationParameters { get; set; }

        /// <summary>
        /// Device id of the scanner the camera is mounted on
        /// </summary>
        public int ScannerDeviceId { get; set; }

        public double TranslationX { get; set; }

        public double TranslationY { get; set; }

        public double TranslationZ { get; set; }

        public double RotationX { get; set; }

        public double RotationY { get; set; }

        public double RotationZ { get; set; }

        /// <summary>
        /// Transformation from the camera frame into the scanner frame
        /// </summary>
        public AffineTransform3D CameraToScanner()
        {
            var rotation = Matrix3D.RotateExtrinsic3D(RotationConvention.XYZ, RotationX, RotationY, RotationZ);
            return new AffineTransform3D(rotation, new Vector3D(TranslationX, TranslationY, TranslationZ));
        }

        /// <summary>
        /// Transformation from the camera frame into the trolley frame of the scan geometry
        /// </summary>
        public AffineTransform3D InverseTransform(ScanGeometry scanGeometry)
        {
            if (scanGeometry == null) throw new System.ArgumentNullException(nameof(scanGeometry));
            return scanGeometry.InverseTransform(true, ScannerDeviceId) * CameraToScanner();
        }
    }
}
