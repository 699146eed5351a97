/*
 * Represents a straight segment between two points and carries the attributes inherited from
 * SiGeoObject. Every transform is applied to both endpoints in place and returns the same object,
 * so calls can be chained. NearestPoint and IntersectLine both work on copies: they move P1 to the
 * origin and rotate so this line lies along the positive x axis, solve there, and transform the
 * answer back. SiGeoLineList forwards the same transforms to each line it holds and computes a
 * joint bounding box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using SiReferences;

namespace ZalvaVia {
    [Serializable]
    public class SiGeoLine: SiGeoObject {
        /// <summary>
        /// The constructors copy the points they are given, but the P1 and P2 setters store the
        /// caller's object, so a point assigned through them is shared with the caller.
        /// </summary>
        private SiPoint p1, p2;

        public SiGeoLine()
            : base(ObjType.LINE) {
            p1 = new SiPoint();
            p2 = new SiPoint();
        }

        /// <summary>
        /// Copies every attribute of the source and creates new endpoint objects, so later
        /// transforms on the copy leave the source untouched; Clone relies on this.
        /// </summary>
        public SiGeoLine(SiGeoLine li) :
            base(ObjType.LINE, li.Layer, li.Color, li.ColorAcad, li.DashStyle, li.PixelWidth, li.Id, li.Z, li.HighLight) {
            p1 = new SiPoint(li.P1);
            p2 = new SiPoint(li.P2);
        }

        public SiGeoLine(SiPoint pi1, SiPoint pi2)
            : base(ObjType.LINE) {
            p1 = new SiPoint(pi1); p2 = new SiPoint(pi2);
        }

        public SiGeoLine(SiGeoPoint pi1, SiGeoPoint pi2)
            : base(ObjType.LINE) {
            p1 = new SiPoint(pi1.X, pi1.Y);
            p2 = new SiPoint(pi2.X, pi2.Y);
        }

        public SiGeoLine(double x1, double y1, double x2, double y2)
            : base(ObjType.LINE) {
            p1 = new SiPoint(x1, y1); p2 = new SiPoint(x2, y2);
        }

        /// <summary>
        /// The end point starts as a copy of pi1 and Polar is applied to it with angle rad and
        /// distance r, so r becomes the line's length.
        /// </summary>
        public SiGeoLine(SiPoint pi1, double rad, double r)
            : base(ObjType.LINE) {
            p1 = new SiPoint(pi1); p2 = new SiPoint(p1);
            p2.Polar(rad, r);
        }

        public SiPoint P1 { get { return p1; } set { p1 = value; } }
        public SiPoint P2 { get { return p2; } set { p2 = value; } }

        /// <summary>
        /// The setter keeps P1 and the current direction and builds a new P2 at distance value.
        /// Because P2 is replaced by a new object, a reference held to the old P2 stops following
        /// the line.
        /// </summary>
        public double Length {
            get { return p1.DistanceTo(p2); }
            set { double a = p1.AngleTo(p2);
                  p2 = new SiPoint(p1); p2.Polar(a, value);
            }
        }

        public override SiGeoObject Move(double dx, double dy) {
            p1.Move(dx, dy); p2.Move(dx, dy);
            return this;
        }

        public override SiGeoObject Move(SiPoint from, SiPoint to) {
            Move(to.X - from.X, to.Y - from.Y);
            return this;
        }

        public override SiGeoObject Polar(double rad, double dist) {
            p1.Polar(rad, dist); p2.Polar(rad, dist);
            return this;
        }

        public override SiGeoObject Rotate(SiPoint p, double rad) {
            p1.Rotate(p, rad); p2.Rotate(p, rad);
            return this;
        }

        public override SiGeoObject Scale(SiPoint p, double factor) {
            p1.Scale(p, factor); p2.Scale(p, factor);
            return this;
        }

        public override SiGeoObject Scale(SiPoint p, double xfact, double yfact) {
            p1.Scale(p, xfact, yfact); p2.Scale(p, xfact, yfact);
            return this;
        }

        public override SiGeoObject Mirror(SiPoint p, double rad) {
            p1.Mirror(p, rad); p2.Mirror(p, rad);
            return this;
        }

        /// <summary>
        /// Here p1 and p2 are the parameters, not the endpoints. They define a mirror axis through
        /// p1 at the angle towards p2, which is passed to the angle overload.
        /// </summary>
        public override SiGeoObject Mirror(SiPoint p1, SiPoint p2) {
            return Mirror(p1, p1.AngleTo(p2));
        }

        public override SiGeoObject Clone() {
            return new SiGeoLine(this);
        }

        /// <summary>
        /// Resets the inherited attributes to their Clear defaults and clears both endpoint objects
        /// in place, keeping the same SiPoint instances.
        /// </summary>
        public SiGeoLine Clear() {
            Clear(ObjType.LINE);
            p1.Clear(); p2.Clear();
            return this;
        }

        /// <summary>
        /// Appends the line's own groups after the common entity header: 10/20/30 for the start and
        /// 11/21/31 for the end. Coordinates are formatted by SiBase.DoubleToString with 12 as the
        /// precision argument, and both z values are written as 0.
        /// </summary>
        public override List<string> DxfStringList(ref long refwert) {
            List<string> dxfGeoStrings = base.DxfStringList(ref refwert);
            dxfGeoStrings.Add("100");
            dxfGeoStrings.Add("AcDbLine");
            dxfGeoStrings.Add("10");
            dxfGeoStrings.Add(SiBase.DoubleToString(P1.X, 12));
            dxfGeoStrings.Add("20");
            dxfGeoStrings.Add(SiBase.DoubleToString(P1.Y, 12));
            dxfGeoStrings.Add("30");
            dxfGeoStrings.Add("0");
            dxfGeoStrings.Add("11");
            dxfGeoStrings.Add(SiBase.DoubleToString(P2.X, 12));
            dxfGeoStrings.Add("21");
            dxfGeoStrings.Add(SiBase.DoubleToString(P2.Y, 12));
            dxfGeoStrings.Add("31");
            dxfGeoStrings.Add("0");
            return dxfGeoStrings;
        }
        
        public SiSegment Segment() {
          return new SiSegment(p1,p2);
        }

        /// <summary>
        /// Returns the distance from pFrom to the closest point of the segment and replaces
        /// pNearest with a new point. After the transform P1 is at the origin and P2 is at (Length,
        /// 0), so the x of pFrom picks the case. Example: for line (0,0)-(10,0), pFrom (4,3) has x
        /// 4 inside the range, giving nearest (4,0) and distance 3. pFrom (-2,1) has x &lt; 0,
        /// giving nearest P1 and distance √5.
        /// </summary>
        public double NearestPoint(SiPoint pFrom, ref SiPoint pNearest) {
            SiGeoLine lTrans = new SiGeoLine(this);
            SiPoint pTrans = new SiPoint(pFrom);
            SiPoint pRef = new SiPoint(0, 0);
            double dnearest = 0;
            double phi = -P1.AngleTo(P2);
            lTrans.Move(P1, pRef); lTrans.Rotate(pRef, phi);
            pTrans.Move(P1, pRef); pTrans.Rotate(pRef, phi);
            if (pTrans.X < 0) {
                pNearest = new SiPoint(lTrans.P1);
                dnearest = pTrans.DistanceTo(lTrans.P1);
            }
            else if (pTrans.X > lTrans.P2.X) {
                pNearest = new SiPoint(lTrans.P2);
                dnearest = pTrans.DistanceTo(lTrans.P2);
            }
            else {
                pNearest = new SiPoint(pTrans.X, 0);
                dnearest = Math.Abs(pTrans.Y);
            }
            // Undoes the rotation first and then the translation, the reverse of the order used
            // above.
            pNearest.Rotate(pRef, -phi); pNearest.Move(pRef, P1);
            return dnearest;
        }

        /// <summary>
        /// pExact receives the nearest point whether or not the result is true.
        /// </summary>
        public bool PointOnLine(SiPoint pPoint, double tol, ref SiPoint pExact) {
            if (NearestPoint(pPoint, ref pExact) <= tol) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Axis-aligned box spanned by the two endpoints.
        /// </summary>
        public override void MinMaxPoint(out SiPoint pmin, out SiPoint pmax) {
            pmin = new SiPoint();
            pmax = new SiPoint();
            pmin.X = Math.Min(p1.X, p2.X);
            pmin.Y = Math.Min(p1.Y, p2.Y);
            pmax.X = Math.Max(p1.X, p2.X);
            pmax.Y = Math.Max(p1.Y, p2.Y);
        }

        /// <summary>
        /// Returns the point at dist along the line from P1, or a point with NaN coordinates when
        /// dist lies outside [−MPrec, Length+MPrec]. Example: line (0,0)-(6,8) has length 10, so
        /// dist 5 gives (5/10·6, 5/10·8) = (3,4).
        /// </summary>
        public SiPoint PointAtDistance(double dist) {
            SiPoint p = new SiPoint(Double.NaN, Double.NaN);
            if (dist < -SiBase.MPrec || dist > Length + SiBase.MPrec) return p;
            // A degenerate line would divide by zero below, so any in-range distance maps to a
            // copy of P1.
            if (Length <= SiBase.MPrec) return new SiPoint(p1);
            p.X = p1.X + dist / Length * (p2.X - p1.X);
            p.Y = p1.Y + dist / Length * (p2.Y - p1.Y);
            return p;
        }

        // returns 1 if lines intersect, 0 if they don´t
        public int IntersectLine(SiGeoLine li, ConstIntersect extend, ref SiPoint pres) {
            // pres must already exist because only its X and Y are written. For parallel lines it
            // stays unchanged. Otherwise it receives the crossing of the two infinite lines, even
            // when 0 is returned.
            double phi = p1.AngleTo(p2);
            // Transform line L1 (this): rotate p1 from phi to 0 and move p1 to origin
            SiGeoLine l1 = new SiGeoLine(this);
            l1.Rotate(p1, -phi); l1.Move(-p1.X, -p1.Y);
            // Transform L2 (arg) into the system L1
            SiGeoLine l2 = new SiGeoLine(li);
            l2.Rotate(p1, -phi); l2.Move(-p1.X, -p1.Y);
            // In the transformed system this line lies on the x axis, so l2 counts as parallel
            // when its two y values differ by less than 10·MPrec.
            if (Math.Abs(l2.p1.Y - l2.p2.Y) < 10.0*SiBase.MPrec) { // lines are parallel
                return 0;
            }
            double x, y;
            // Point where l2 crosses y = 0. Example: l2 from (2,−1) to (4,1) gives x = 2 −
            // (−1)·2/2 = 3.
            x = l2.P1.X - l2.P1.Y * (l2.P2.X - l2.P1.X) / (l2.P2.Y - l2.P1.Y);
            y = 0;
            pres.X = x; pres.Y = y;
            // Moves back by the original P1 and then rotates by phi about P1, the inverse of the
            // transform applied to l1 and l2.
            pres.Move(p1.X, p1.Y); pres.Rotate(p1, phi);

            // extend decides which segments are treated as infinite. The x check keeps the
            // crossing between 0 and this line's length. The y check requires l2's endpoints to
            // lie on either side of the x axis. Both checks go through SiBase.Between with
            // tolerance MPrec.
            switch (extend) {
                case ConstIntersect.ExtendNone:
                    if (SiBase.Between(l1.p1.X, x, l1.p2.X, SiBase.MPrec) &&
                        SiBase.Between(l2.p1.Y, y, l2.p2.Y, SiBase.MPrec)) {
                        return 1;
                    }
                    else {
                        return 0;
                    }
                case ConstIntersect.ExtendThis:
                    if (SiBase.Between(l2.p1.Y, y, l2.p2.Y, SiBase.MPrec)) {
                        return 1;
                    }
                    else { return 0; }
                case ConstIntersect.ExtendArg:
                    if (SiBase.Between(l1.p1.X, x, l1.p2.X, SiBase.MPrec)) {
                        return 1;
                    }
                    else {
                        return 0;
                    }
                case ConstIntersect.ExtendBoth:
                    // Non-parallel infinite lines always meet.
                    return 1;
                default:
                    return 0;
            }
        }
    }

    public class SiGeoLineList : System.Collections.Generic.List<SiGeoLine> {
        public SiGeoLineList() { }
        /// <summary>
        /// Builds a new SiGeoObjectList holding the same line objects, not copies; its Add skips
        /// duplicates.
        /// </summary>
        public SiGeoObjectList AsSiGeoObjectList {
            get { SiGeoObjectList l = new SiGeoObjectList();
                foreach (SiGeoObject go in this) {
                    l.Add(go);
                }
                return l;
            }
        }
        public SiGeoLineList Move(double dx, double dy) {
            foreach (SiGeoLine li in this) { li.Move(dx, dy); }
            return this;
        }

        public SiGeoLineList Move(SiPoint from, SiPoint to) {
            return Move(to.X - from.X, to.Y - from.Y);
        }

        /// <summary>
        /// Translates every line by dist along angle rad; for example, rad 0 and dist 5 move each
        /// line by (5, 0).
        /// </summary>
        public SiGeoLineList Polar(double rad, double dist) {
            return Move(dist * Math.Cos(rad), dist * Math.Sin(rad));
        }

        public SiGeoLineList Rotate(SiPoint p, double rad) {
            foreach (SiGeoLine li in this) { li.Rotate(p, rad); }
            return this;
        }

        public SiGeoLineList Scale(SiPoint p, double factor) {
            foreach (SiGeoLine li in this) { li.Scale(p, factor); }
            return this;
        }

        public SiGeoLineList Scale(SiPoint p, double xfact, double yfact) {
            foreach (SiGeoLine li in this) { li.Scale(p, xfact, yfact); }
            return this;
        }

        public SiGeoLineList Mirror(SiPoint p, double rad) {
            foreach (SiGeoLine li in this) { li.Mirror(p, rad); }
            return this;
        }

        public SiGeoLineList Mirror(SiPoint p1, SiPoint p2) {
            return Mirror(p1, p1.AngleTo(p2));
        }

        /// <summary>
        /// Makes a deep copy through the copy constructor, so the copies can be transformed without
        /// affecting the originals.
        /// </summary>
        public SiGeoLineList Clone() {
            SiGeoLineList lines = new SiGeoLineList();
            for (int i = 0; i < this.Count; i++) {
                lines.Add(new SiGeoLine(this[i]));
            }
            return lines;
        }

        /// <summary>
        /// An empty list returns two fresh SiPoint objects from the default constructor. Otherwise
        /// the first line's box seeds the result and each line widens it.
        /// </summary>
        public void MinMaxPoint(out SiPoint pmin, out SiPoint pmax) {
            pmin = new SiPoint();
            pmax = new SiPoint();
            if (this.Count == 0) { return; }
            this[0].MinMaxPoint(out pmin, out pmax);
            foreach (SiGeoLine l in this) {
                SiPoint a, b;
                l.MinMaxPoint(out a, out b);
                pmin.X = Math.Min(pmin.X, a.X);
                pmin.Y = Math.Min(pmin.Y, a.Y);
                pmax.X = Math.Max(pmax.X, b.X);
                pmax.Y = Math.Max(pmax.Y, b.Y);
            }
        }

        /// <summary>
        /// Changes only Color; ColorAcad, which DXF output uses, is left as is.
        /// </summary>
        public void SetColor(Color col) {
            foreach (SiGeoLine gl in this) {
                gl.Color = col;
            }
        }
        public void SetLayer(string layer) {
            foreach (SiGeoLine gl in this) {
                gl.Layer = layer;
            }
        }
    }
}
