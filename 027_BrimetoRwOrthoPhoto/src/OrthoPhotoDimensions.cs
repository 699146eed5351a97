/*
 * Describes the rectangular output extent of an orthophoto in metric, track-relative coordinates,
 * together with its pixel size. It converts metric positions to pixel positions. It also maps the
 * rectangle's corners into 3D by offsetting from a track center along the track's right and upward
 * directions.
 */
using System;
using System.Drawing;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.OrthoPhoto
{
    public readonly struct OrthoPhotoDimensions
    {
        public OrthoPhotoDimensions(double left, double right, double bottom, double top, double pixelSize)
        {
            // The bounds must be strictly increasing; the pixel size is not checked.
            if (left >= right)
                throw new ArgumentOutOfRangeException(nameof(right));
            if (bottom >= top)
                throw new ArgumentOutOfRangeException(nameof(top));
            Left = left;
            Right = right;
            Bottom = bottom;
            Top = top;
            PixelSize = pixelSize;

            double w = (right - left) / pixelSize, h = (top - bottom) / pixelSize;
            // Each extent is divided by the pixel size and rounded: left −5, right 5 and pixel
            // size 0.01 give 1000 columns.
            ResultingDimensions = new Size((int)Math.Round(w), (int)Math.Round(h));
        }

        public double Left { get; }
        public double Right { get; }
        public double Bottom { get; }
        public double Top { get; }
        public double PixelSize { get; }
        public Size ResultingDimensions { get; }

        public OrthoPhotoDimensions WithOffset(double dx, double dy)
        {
            return new OrthoPhotoDimensions(Left + dx, Right + dx, Bottom + dy, Top + dy, PixelSize);
        }

        public Point ConvertMetricToPixel(double x, double y)
        {
            // Rows count down from Top, so y = Top maps to row 0 and x = Left maps to column 0.
            double px = (x - Left) / PixelSize, py = (-y + Top) / PixelSize;
            return new Point((int)Math.Round(px), (int)Math.Round(py));
        }

        public Point3D GetCoordinateBottomLeft(ILocalTrackInfo ti)
        {
            return GetCoordinate(ti, Left, Bottom);
        }

        public Point3D GetCoordinateBottomRight(ILocalTrackInfo ti)
        {
            return GetCoordinate(ti, Right, Bottom);
        }

        public Point3D GetCoordinateTopLeft(ILocalTrackInfo ti)
        {
            return GetCoordinate(ti, Left, Top);
        }

        public Point3D GetCoordinateTopRight(ILocalTrackInfo ti)
        {
            return GetCoordinate(ti, Right, Top);
        }

        private static Point3D GetCoordinate(ILocalTrackInfo ti, double dx, double dy)
        {
            // dx runs along the track's right direction and dy along its upward direction, both
            // starting from the track center.
            return ti.TrackCenter + dx * ti.DirectionRight + dy * ti.DirectionUpwards;
        }
    }
}
