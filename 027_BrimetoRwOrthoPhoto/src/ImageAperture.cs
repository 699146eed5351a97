/*
 * Derives a camera's field of view from its metadata and tests whether 3D points fall inside it.
 * The constructor copies the pose, computes the right axis and the sensor extent, and precomputes
 * the full opening angles. CanSee then projects a point onto the image plane and compares it with
 * half the sensor size.
 */
using System;
using System.Globalization;
using System.Linq;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.OrthoPhoto
{
    public class ImageAperture
    {
        private readonly double _apertureX;
        private readonly double _apertureY;

        public ImageAperture(
            ImageMetadata meta
        )
        {
            ArgumentNullException.ThrowIfNull(meta);

            CameraPosition = meta.CameraPosition;
            // Right is forward × up. It is perpendicular to both only when they are perpendicular
            // to each other, and it has unit length only if both do.
            CameraDirectionRight = Vector3D.CrossProduct(meta.CameraDirectionForward, meta.CameraDirectionUp);
            CameraDirectionForward = meta.CameraDirectionForward;
            CameraDirectionUp = meta.CameraDirectionUp;
            FocalLength = meta.FocalLength;
            // Sensor extent in the same unit as PixelSize, for example 0.005 × 4000 px = 20 wide.
            SensorSize = new Vector2D(
                meta.PixelSize * meta.ImageDimensions.Width,
                meta.PixelSize * meta.ImageDimensions.Height
            );

            // Full opening angle: with a sensor width of 20 and a focal length of 10, 2·atan2(10,
            // 10) = 90°.
            _apertureX = 2.0 * Math.Atan2(SensorSize.X / 2.0, meta.FocalLength.X);
            _apertureY = 2.0 * Math.Atan2(SensorSize.Y / 2.0, meta.FocalLength.Y);
        }

        public Point3D CameraPosition { get; }
        public Vector3D CameraDirectionRight { get; }
        public Vector3D CameraDirectionForward { get; }
        public Vector3D CameraDirectionUp { get; }
        public Vector2D FocalLength { get; }
        public Vector2D SensorSize { get; }

        public Angle ApertureX
            => Angle.FromRad(_apertureX);

        public Angle ApertureY
            => Angle.FromRad(_apertureY);

        public Vector3D ApertureVectorTopRight
        {
            get
            {
                // Tangent of the half-angle on each axis; adding these to forward reaches the
                // sensor corner, and the result is then normalized.
                var right = SensorSize.X / 2.0 / FocalLength.X;
                var top = SensorSize.Y / 2.0 / FocalLength.Y;

                return (CameraDirectionForward + right * CameraDirectionRight + top * CameraDirectionUp).Normalize();
            }
        }

        public bool CanSee(
            Point3D point
        )
        {
            var cam = CameraPosition;
            var dir = CameraDirectionForward;
            var delta = new Vector3D(cam, point);
            var s = Vector3D.DotProduct(dir, delta);
            // Points behind the camera or level with it (s ≤ 0), and points within 0.1 units of
            // it, count as not visible.
            if (s <= 0.0 || delta.SquaredLength() < 0.1 * 0.1)
                return false;
            // Dividing by the forward depth moves the point onto the plane one unit ahead; scaling
            // by focal length then gives sensor coordinates. Example: depth 10, right offset 4,
            // focal length 10 gives dx = 4, which is inside a half-width of 10.
            delta /= s;

            var dx = Vector3D.DotProduct(delta, CameraDirectionRight);
            var dy = Vector3D.DotProduct(delta, CameraDirectionUp);
            dx *= FocalLength.X;
            dy *= FocalLength.Y;

            var h = 0.5 * SensorSize;

            return -h.X <= dx && dx <= h.X &&
                -h.Y <= dy && dy <= h.Y;
        }

        public bool CanSeeAll(
            params Point3D[] points
        )
        {
            // Returns true for an empty array, because All over no elements is true.
            return points.All(CanSee);
        }

        public override string ToString()
            => String.Format(NumberFormatInfo.InvariantInfo, "aperture {0:F1}° {1:F1}°", ApertureX.Deg, ApertureY.Deg);
    }
}
