/*
 * Holds one polyline vertex in metres, divided by the unit's conversion factor, together with its
 * bulge. The bulge is the tangent of a quarter of the included angle of the arc running to the
 * next vertex. ToArray derives the arc's centre and signed radius from the bulge and the
 * neighbouring vertex, and ToArc turns those into an Arc2D for sampling.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.IO.Dxf.Internal
{
    internal readonly struct Vertex
    {
        private readonly double _x;
        private readonly double _y;
        private readonly double _bulge;
        private readonly Unit _unit;

        public Vertex(double x, double y, double bulge, Unit unit)
        {
            double scale = unit.ConversionFactor();
            // Dividing by the conversion factor puts every coordinate in metres, so Distance and
            // Point compare vertices directly with resolutions given in metres.
            _x = x / scale;
            _y = y / scale;
            _bulge = bulge;
            _unit = unit;
        }

        public double Distance(Vertex other)
        {
            double dx = _x - other._x;
            double dy = _y - other._y;
            return Math.Sqrt(dx*dx+dy*dy);
        }

        public Point2D Point => new Point2D(_x, _y);

        /// <summary>
        /// Bulges within 1e-6 of zero count as straight, so tiny values from rounding do not
        /// produce huge arcs.
        /// </summary>
        public bool IsArc => Math.Abs(_bulge) > 1e-6;

        public double[] ToArray(Vertex neighbor)
        {
            if (!IsArc)
            {
                return new[] { _x, _y };
            }

            var p1 = new Point2D(_x, _y);
            var p2 = new Point2D(neighbor._x, neighbor._y);
            var v = new Vector2D(p1, p2);
            double l = v.Length();
            // The included angle is four times atan(bulge). A bulge of 1 gives π, a semicircle,
            // and then r = l / (2·|sin(π/2)|) = l/2.
            double hangle = 4.0 * Math.Atan(_bulge);
            double r = l / (2.0 * Math.Abs(Math.Sin(hangle * 0.5)));
            var vn = v.Normalize();
            double arcSign = Math.Sign(_bulge);
            // The chord's left normal is flipped by the bulge sign. The centre lies cos(θ/2)·r
            // from the chord midpoint along it; for a semicircle cos(π/2) is 0, so the centre is
            // the midpoint.
            var vnRotatedLs = new Vector2D(-vn.Y, vn.X)*arcSign;
            var center = (p2 + p1) * 0.5 + vnRotatedLs * Math.Cos(hangle * 0.5) * r;

            double centerX = center.X;
            double centerY = center.Y;
            // The radius is returned with the bulge's sign, which ToArc reads back as the turning
            // direction.
            return new[] { _x, _y, centerX, centerY, arcSign * r };
        }

        public Arc2D ToArc(Vertex neighbor)
        {
            if (!IsArc)
            {
                throw new InvalidOperationException("vertex has no bulge");
            }

            double[] values = ToArray(neighbor);
            var p1 = new Point2D(values[0], values[1]);
            var pc = new Point2D(values[2], values[3]);
            var p2 = neighbor.Point;
            // A negative signed radius, coming from a negative bulge, gives a clockwise arc; a
            // positive one gives counterclockwise.
            var rotation = values[4] < 0 ? RotationDirection.Clockwise : RotationDirection.Counterclockwise;
            return new Arc2D(pc, p1, p2, rotation);
        }

        public override string ToString()
        {
            var ds = new UnitDisplayStyle(_unit, 3);
            var ni = NumberFormatInfo.InvariantInfo;
            if (IsArc)
            {
                return string.Format(ni, "[{0:F}{2} {1:F}{2}] bulge={3:F}", ds.FormatShort(_x,ni), 
                    ds.FormatShort(_y,ni), _unit.Symbol(), _bulge);
            }

            return string.Format(ni, "[{0:F}{2} {1:F}{2}] straight", ds.FormatShort(_x, ni), ds.FormatShort(_y, ni), _unit.Symbol());
        }
    }
}
