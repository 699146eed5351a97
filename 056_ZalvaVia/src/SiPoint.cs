/*
 * A mutable 2D point with double coordinates, used for the geometry math. Every transform changes
 * the instance in place and returns it, so a caller who needs the original unchanged must first
 * copy it with Clone or the copy constructor. Angles are in radians, counterclockwise from +X.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace ZalvaVia
{
    [Serializable]
    public class SiPoint
    {
        private double x;
        private double y;

        #region constructors
        public SiPoint()
        {
            x = 0.0;
            y = 0.0;
        }
        public SiPoint(SiPoint pn)
        {
            x = pn.X;
            y = pn.Y;
        }
        public SiPoint(SiGeoPoint pn)
        {
            x = pn.X;
            y = pn.Y;
        }
        public SiPoint(PointF pn)
        {
            x = pn.X;
            y = pn.Y;
        }
        public SiPoint(double xin, double yin)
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
        /// Narrowed to float for System.Drawing, so digits beyond about seven significant places
        /// are lost; PointF uses the same narrowing.
        /// </summary>
        public float Xf
        {
            get
            {
                return (float)x;
            }
        }
        public float Yf
        {
            get
            {
                return (float)y;
            }
        }

        public PointF PointF
        {
            get
            {
                return new PointF(Xf, Yf);
            }
            set
            {
                x = value.X;
                y = value.Y;
            }
        }

        #endregion

        #region public methods : Move, Rotate, Mirror, Distance and angle methods

        public SiPoint Move(double dx, double dy)
        {
            X += dx;
            Y += dy;
            return this;
        }
        public SiPoint Move(SiPoint from, SiPoint to)
        {
            X += to.X - from.X;
            Y += to.Y - from.Y;
            return this;
        }
        public SiPoint Polar(double rad, double dist)
        {
            X += dist * Math.Cos(rad);
            Y += dist * Math.Sin(rad);
            return this;
        }
        /// <summary>
        /// Rotates counterclockwise about p by rad; for example, (1,0) about the origin by π/2
        /// gives x1 = 1·cos − 0·sin ≈ 0 and y1 = 0·cos + 1·sin = 1, so the result is (0,1).
        /// </summary>
        public SiPoint Rotate(SiPoint p, double rad)
        {
            double x1 = (X - p.X) * Math.Cos(rad) - (Y - p.Y) * Math.Sin(rad);
            double y1 = (Y - p.Y) * Math.Cos(rad) + (X - p.X) * Math.Sin(rad);
            X = x1 + p.X;
            Y = y1 + p.Y;
            return this;
        }

        public SiPoint Scale(SiPoint p, double factor)
        {
            X = (X - p.X) * factor + p.X;
            Y = (Y - p.Y) * factor + p.Y;
            return this;
        }
        public SiPoint Scale(SiPoint p, double xfact, double yfact)
        {
            X = (X - p.X) * xfact + p.X;
            Y = (Y - p.Y) * yfact + p.Y;
            return this;
        }
        /// <summary>
        /// Turns the axis that runs through p at angle rad onto the horizontal, reflects Y about
        /// p.Y, then turns back; with rad 0 and p at the origin, (1,1) becomes (1,-1).
        /// </summary>
        public SiPoint Mirror(SiPoint p, double rad)
        {
            Rotate(p, -rad);
            Y = p.Y - (Y - p.Y);
            Rotate(p, rad);
            return this;
        }
        public SiPoint Mirror(SiPoint p1, SiPoint p2)
        {
            return Mirror(p1, p1.AngleTo(p2));
        }
        /// <summary>
        /// Atan2 of the coordinate differences gives the direction from this point toward p, for
        /// example π/2 from (0,0) to (0,1). That value is then passed through AddAngle with a zero
        /// offset.
        /// </summary>
        public double AngleTo(SiPoint p)
        {
            return SiReferences.SiAngle.AddAngle(Math.Atan2(p.Y - Y, p.X - X), 0.0);
        }
        public double DistanceTo(SiPoint p)
        {
            return Math.Sqrt((p.X - X) * (p.X - X) + (p.Y - Y) * (p.Y - Y));
        }
        /// <summary>
        /// The test is a strict less-than, so a tolerance of 0 never reports two points as equal,
        /// even when they are identical.
        /// </summary>
        public bool Equal(SiPoint p, double tolerance)
        {
            if (DistanceTo(p) < tolerance) return true;
            return false;
        }
        /// <summary>
        /// Overwrites this point with the component-wise minimum of the two arguments. This point
        /// may itself be one of the arguments, and PMin relies on that.
        /// </summary>
        public SiPoint Min(SiPoint p1, SiPoint p2)
        {
            X = Math.Min(p1.X, p2.X);
            Y = Math.Min(p1.Y, p2.Y);
            return this;
        }
        public SiPoint Max(SiPoint p1, SiPoint p2)
        {
            X = Math.Max(p1.X, p2.X);
            Y = Math.Max(p1.Y, p2.Y);
            return this;
        }

        public SiPoint Clone()
        {
            return new SiPoint(this);
        }
        public SiPoint Clear()
        {
            X = 0.0;
            Y = 0.0;
            return this;
        }
        #endregion

        /// <summary>
        /// Uses invariant formatting with an explicit sign and three decimals; for example, (1.5,
        /// -2) prints as "[+1.500 -2.000]".
        /// </summary>
        public override string ToString()
        {
            return String.Format(NumberFormatInfo.InvariantInfo, "[{0:+0.000;-0.000} {1:+0.000;-0.000}]", X, Y);
        }
    }
}
