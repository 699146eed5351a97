/*
 * A drawable point object: a SiGeoObject of type POINT with its own coordinates, plus in-place
 * overrides of the base transforms that return the object, a bounds method and DXF output. Only
 * the copy constructor carries over layer, color, dash style, width, id, Z and highlight; the
 * other constructors pass just the type to the base. DxfStringList adds the point's own group
 * codes after the entries the base class produces.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ZalvaVia
{
    [Serializable]
    public class SiGeoPoint : SiGeoObject
    {
        private double x;
        private double y;

        #region constructors

        public SiGeoPoint()
            : base(ObjType.POINT)
        {
            x = 0.0;
            y = 0.0;
        }
        public SiGeoPoint(SiGeoPoint pn)
            : base(ObjType.POINT, pn.Layer, pn.Color, pn.ColorAcad, pn.DashStyle, pn.PixelWidth, pn.Id, pn.Z, pn.HighLight)
        {
            x = pn.X;
            y = pn.Y;
        }
        public SiGeoPoint(PointF pn)
            : base(ObjType.POINT)
        {
            x = pn.X;
            y = pn.Y;
        }
        public SiGeoPoint(SiPoint pn)
            : base(ObjType.POINT)
        {
            x = pn.X;
            y = pn.Y;
        }
        public SiGeoPoint(double xin, double yin)
            : base(ObjType.POINT)
        {
            x = xin;
            y = yin;
        }
        #endregion

        #region properties

        public double X
        {
            set
            {
                x = value;
            }
            get
            {
                return x;
            }
        }

        public double Y
        {
            set
            {
                y = value;
            }
            get
            {
                return y;
            }
        }

        /// <summary>
        /// The getter narrows the coordinates to float, so very large or very precise coordinates
        /// are rounded.
        /// </summary>
        public PointF PointF
        {
            get
            {
                return new PointF((float)x, (float)y);
            }
            set
            {
                x = value.X;
                y = value.Y;
            }
        }
        /// <summary>
        /// The getter builds a new SiPoint on every call, so changing the result does not move this
        /// object; the setter copies the coordinates in.
        /// </summary>
        public SiPoint SiPoint
        {
            get
            {
                return new SiPoint(x, y);
            }
            set
            {
                x = value.X;
                y = value.Y;
            }
        }
        #endregion

        #region public methods : Move, Rotate, Mirror, Distance and angle methods

        public override SiGeoObject Move(double dx, double dy)
        {
            X += dx;
            Y += dy;
            return this;
        }
        public override SiGeoObject Move(SiPoint from, SiPoint to)
        {
            X += to.X - from.X;
            Y += to.Y - from.Y;
            return this;
        }
        public override SiGeoObject Polar(double rad, double dist)
        {
            X += dist * Math.Cos(rad);
            Y += dist * Math.Sin(rad);
            return this;
        }
        /// <summary>
        /// Rotates counterclockwise about p by rad, with the same formula SiPoint uses.
        /// </summary>
        public override SiGeoObject Rotate(SiPoint p, double rad)
        {
            double x1 = (X - p.X) * Math.Cos(rad) - (Y - p.Y) * Math.Sin(rad);
            double y1 = (Y - p.Y) * Math.Cos(rad) + (X - p.X) * Math.Sin(rad);
            X = x1 + p.X;
            Y = y1 + p.Y;
            return this;
        }

        public override SiGeoObject Scale(SiPoint p, double factor)
        {
            X = (X - p.X) * factor + p.X;
            Y = (Y - p.Y) * factor + p.Y;
            return this;
        }
        public override SiGeoObject Scale(SiPoint p, double xfact, double yfact)
        {
            X = (X - p.X) * xfact + p.X;
            Y = (Y - p.Y) * yfact + p.Y;
            return this;
        }
        /// <summary>
        /// Turns the axis onto the horizontal, reflects, and turns back. For example, (0,1)
        /// mirrored about the line through the origin at π/4 goes to (0.707,0.707), then to
        /// (0.707,-0.707), and ends at (1,0).
        /// </summary>
        public override SiGeoObject Mirror(SiPoint p, double rad)
        {
            Rotate(p, -rad);
            Y = p.Y - (Y - p.Y);
            Rotate(p, rad);
            return this;
        }
        public override SiGeoObject Mirror(SiPoint p1, SiPoint p2)
        {
            return Mirror(p1, p1.AngleTo(p2));
        }

        /// <summary>
        /// A point has no extent, so min and max are two separate copies of the same position, each
        /// a new object from the SiPoint getter.
        /// </summary>
        public override void MinMaxPoint(out SiPoint pmin, out SiPoint pmax)
        {
            pmin = SiPoint;
            pmax = SiPoint;
        }

        public double AngleTo(SiGeoPoint p)
        {
            return SiReferences.SiAngle.AddAngle(Math.Atan2(p.Y - Y, p.X - X), 0.0);
        }
        public double DistanceTo(SiGeoPoint p)
        {
            return Math.Sqrt((p.X - X) * (p.X - X) + (p.Y - Y) * (p.Y - Y));
        }
        public bool Equal(SiGeoPoint p, double tolerance)
        {
            if (DistanceTo(p) < tolerance) return true;
            return false;
        }
        /// <summary>
        /// Unlike SiPoint.Min, this returns a new point and leaves both arguments unchanged; the
        /// new point gets default base attributes.
        /// </summary>
        public static SiGeoPoint Min(SiGeoPoint p1, SiGeoPoint p2)
        {
            return new SiGeoPoint(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y));
        }
        public static SiGeoPoint Max(SiGeoPoint p1, SiGeoPoint p2)
        {
            return new SiGeoPoint(Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y));
        }

        public override SiGeoObject Clone()
        {
            return new SiGeoPoint(this);
        }
        public SiGeoPoint Clear()
        {
            Clear(ObjType.POINT);
            X = 0.0;
            Y = 0.0;
            return this;
        }
        #endregion

        /// <summary>
        /// Adds, after the base entries, the DXF group-code/value pairs for a point: subclass
        /// marker 100 AcDbPoint, then 10, 20 and 30 for X, Y and Z. Z is always written as 0.
        /// </summary>
        public override List<String> DxfStringList(ref long refwert)
        {
            var res = base.DxfStringList(ref refwert);
            res.Add("100");
            res.Add("AcDbPoint");
            res.Add("10");
            res.Add(SiReferences.SiBase.DoubleToString(X, 12));
            res.Add("20");
            res.Add(SiReferences.SiBase.DoubleToString(Y, 12));
            res.Add("30");
            res.Add("0");
            return res;
        }

    }
}
