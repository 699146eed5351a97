/*
 * Interior orientation of a camera as stored in a camera geometry file: focal length [m] in x and
 * y, principal point [px], sensor size [m] and the radial (k1, k2, ...) and tangential (p1, p2)
 * distortion coefficients. The pixel size follows from the sensor width and the image width.
 */
using System;
using System.Drawing;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.Cameras
{
    public class CameraCalibrationParameters
    {
        public double FocalLengthX { get; set; }

        public double FocalLengthY { get; set; }

        public double PrincipalPointX { get; set; }

        public double PrincipalPointY { get; set; }

        public double SensorWidth { get; set; }

        public double SensorHeight { get; set; }

        public double[] RadialDistortion { get; set; } = Array.Empty<double>();

        public double[] TangentialDistortion { get; set; } = Array.Empty<double>();

        public Vector2D GetFocalLengthM() => new Vector2D(FocalLengthX, FocalLengthY);

        public Point2D GetPrincipalPointPx() => new Point2D(PrincipalPointX, PrincipalPointY);

        /// <summary>
        /// Edge length of one pixel [m] of an image of the given size.
        /// </summary>
        public double GetPixelSizeM(Size imageSize)
        {
            if (imageSize.Width <= 0) throw new ArgumentOutOfRangeException(nameof(imageSize), imageSize, "image has no width");
            return SensorWidth / imageSize.Width;
        }

        public double[] GetRadialDistortion() => RadialDistortion ?? Array.Empty<double>();

        public double[] GetTangentialDistortion() => TangentialDistortion ?? Array.Empty<double>();
    }
}
