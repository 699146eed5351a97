/*
 * A single polyline segment from P1 to P2. It is straight when its bulge is zero and a circular
 * arc otherwise, with bulge = tan(sweep/4); a positive bulge means counterclockwise travel from P1
 * to P2. Radius, center, start and end angles and the tangent directions are worked out from the
 * two points and the bulge on every access, not stored. Length, bounds, point and direction
 * lookup, splitting, nearest point and intersection build a temporary SiGeoLine or SiGeoArc and
 * hand the work to it. For clockwise arcs, distances and angles are remapped so that they count
 * from P1.
 */
using System;

namespace ZalvaVia
{
    public class SiSegment
    {
        /// <summary>
        /// The endpoints start as separate origin points, and a bulge of 0 marks a straight
        /// segment.
        /// </summary>
        SiPoint p1 = new SiPoint();
        SiPoint p2 = new SiPoint();
        double bulge = 0.0;
        
        #region constructors
        public SiSegment()
        {
        }
        public SiSegment(SiSegment seg)
        {
            this.p1 = new SiPoint(seg.P1);
            this.p2 = new SiPoint(seg.P2);
            this.bulge = seg.bulge;
        }
        public SiSegment(SiPoint pi1, SiPoint pi2)
        {
            this.p1 = new SiPoint(pi1);
            this.p2 = new SiPoint(pi2);
            this.bulge = 0.0;
        }

        public SiSegment(SiPoint pi1, double bu, SiPoint pi2)
        {
            this.p1 = new SiPoint(pi1);
            this.p2 = new SiPoint(pi2);
            this.bulge = bu;
        }

        /// <summary>
        /// Places both endpoints on the circle at angles wa and we. The bulge is a quarter of
        /// AngleDiff, passed through tan; for example, an AngleDiff of π/2 gives tan(π/8) ≈ 0.414.
        /// </summary>
        public SiSegment(SiPoint cen, double r, double wa, double we)
        {
            this.p1 = new SiPoint(cen);
            this.p1.Polar(wa, r);
            this.p2 = new SiPoint(cen);
            this.p2.Polar(we, r);
            this.bulge = Math.Tan(SiReferences.SiAngle.AngleDiff(wa, we) / 4.0);
        }
        /// <summary>
        /// Builds an arc from p1 through p2 to p3. The arc's Bulge is used, and its sign is set by
        /// the side p3 lies on.
        /// </summary>
        public SiSegment(SiPoint p1, SiPoint p2, SiPoint p3)
        {
            this.p1 = new SiPoint(p1);
            this.p2 = new SiPoint(p3);

            var arc = new SiGeoArc(p1, p2, p3);

            // Turns p3 into a frame where the ray from p1 to p2 points along +X. A negative Y then
            // means p3 is on the right, which is a clockwise turn, so the bulge is negated.
            SiPoint rotTest = new SiPoint(p3);
            rotTest.Rotate(p1, -p1.AngleTo(p2));
            rotTest.Move(-p1.X, -p1.Y);

            var sign = 1;
            if (rotTest.Y < 0.0)
                sign = -1;
            this.bulge = sign * arc.Bulge;
        }

        #endregion

        #region properties and member access methods
        /// <summary>
        /// The setters store the given reference without copying it, while the constructors copy. A
        /// point assigned here is therefore shared with the caller, and StartPoint and EndPoint are
        /// the same fields.
        /// </summary>
        public SiPoint P1
        {
            get { return p1; }
            set { p1 = value; }
        }
        public SiPoint P2
        {
            get { return p2; }
            set { p2 = value; }
        }
        public SiPoint StartPoint
        {
            get { return p1; }
            set { p1 = value; }
        }
        public SiPoint EndPoint
        {
            get { return p2; }
            set { p2 = value; }
        }
        public double Bulge
        {
            get { return bulge; }
            set { bulge = value; }
        }

        /// <summary>
        /// For example, a bulge of 1 gives 4·atan(1) = π, a semicircle, and a negative bulge gives
        /// a negative sweep.
        /// </summary>
        public double SweepAngle
        {
            get { return 4.0 * Math.Atan(Bulge); }
        }
        /// <summary>
        /// A straight segment reports 1e12 as a very large radius. Otherwise radius = half-chord /
        /// sin(sweep/2); for P1 (0,0), P2 (2,0) and bulge 1 this is 1 / sin(π/2) = 1.
        /// </summary>
        public double Radius
        {
            get
            {
                if (SiReferences.SiBase.IsEqual(0.0, bulge, SiReferences.SiBase.MPrec))
                    return 1e12;
                return Math.Abs(StartPoint.DistanceTo(EndPoint) / 2.0 / Math.Sin(SweepAngle / 2.0));
            }
        }
        /// <summary>
        /// Moves from the chord midpoint, perpendicular to the chord, by r·cos(sweep/2): to the
        /// left for a positive bulge, to the right for a negative one. Past a semicircle the cosine
        /// turns negative and flips the side. For (0,0)-(2,0) with bulge 1 the distance is 0, so
        /// the center is (1,0).
        /// </summary>
        public SiPoint CenterPoint
        {
            get
            {
                SiPoint mid = new SiPoint((StartPoint.X + EndPoint.X) / 2.0, (StartPoint.Y + EndPoint.Y) / 2.0);
                double dist = Radius * Math.Cos(SweepAngle / 2.0);

                if (Bulge > 0.0)
                    mid.Polar(StartPoint.AngleTo(EndPoint) + SiReferences.SiAngle.Rad90, dist);
                else
                    mid.Polar(StartPoint.AngleTo(EndPoint) - SiReferences.SiAngle.Rad90, dist);

                return mid;
            }
        }
        /// <summary>
        /// The angles always describe the arc counterclockwise. For a clockwise (negative-bulge)
        /// segment that run starts at P2, so the start and end angles are swapped.
        /// </summary>
        public double ArcStartAngle
        {
            get
            {
                if (Bulge > 0.0)
                    return CenterPoint.AngleTo(StartPoint);
                return CenterPoint.AngleTo(EndPoint);
            }
        }
        public double ArcEndAngle
        {
            get
            {
                if (Bulge > 0.0)
                    return CenterPoint.AngleTo(EndPoint);
                return CenterPoint.AngleTo(StartPoint);
            }
        }
        /// <summary>
        /// This is the tangent at P1 in the direction of travel. For (0,0)-(2,0) with bulge 1,
        /// ArcStartAngle is π and adding 90° gives 3π/2, pointing down as the arc sweeps under the
        /// chord. For a negative bulge P1 is the counterclockwise end, so 90° is subtracted from
        /// ArcEndAngle.
        /// </summary>
        public double StartDirection
        {
            get
            {
                if (SiReferences.SiBase.IsEqual(Bulge, 0.0, SiReferences.SiBase.MPrec))
                    return P1.AngleTo(P2);
                if (Bulge > 0.0)
                {
                    return SiReferences.SiAngle.AddAngle(ArcStartAngle + SiReferences.SiAngle.Rad90, 0.0);
                }
                else
                    return SiReferences.SiAngle.AddAngle(ArcEndAngle - SiReferences.SiAngle.Rad90, 0.0);
            }
        }
        public double EndDirection
        {
            get
            {
                if (SiReferences.SiBase.IsEqual(Bulge, 0.0, SiReferences.SiBase.MPrec))
                    return P1.AngleTo(P2);
                if (Bulge > 0.0)
                {
                    return SiReferences.SiAngle.AddAngle(ArcEndAngle + SiReferences.SiAngle.Rad90, 0.0);
                }
                else
                    return SiReferences.SiAngle.AddAngle(ArcStartAngle - SiReferences.SiAngle.Rad90, 0.0);
            }
        }

        /// <summary>
        /// Only an exact zero counts as straight here, while other members treat a bulge within
        /// MPrec as straight.
        /// </summary>
        public double Length
        {
            get
            {
                if (this.bulge != 0.0)
                {
                    SiGeoArc arc = new SiGeoArc(p1, bulge, p2);
                    return arc.Length;
                }
                else
                    return p1.DistanceTo(p2);
            }
        }

        #endregion

        #region public methods : Move, Rotate, Mirror

        /// <summary>
        /// Swaps the endpoint references and negates the bulge, so the same arc is traced
        /// backwards.
        /// </summary>
        public SiSegment Reverse()
        {
            var p = P1;
            P1 = P2;
            P2 = p;
            if (Bulge != 0)
            {
                Bulge = -Bulge;
            }
            return this;
        }
        /// <summary>
        /// Translation, rotation and uniform scaling keep the bulge valid, so these transforms
        /// change only the endpoints, in place.
        /// </summary>
        public SiSegment Move(double dx, double dy)
        {
            p1.Move(dx, dy);
            p2.Move(dx, dy);
            return this;
        }
        public SiSegment Move(SiPoint from, SiPoint to)
        {
            Move(to.X - from.X, to.Y - from.Y);
            return this;
        }
        public SiSegment Polar(double rad, double dist)
        {
            p1.Polar(rad, dist);
            p2.Polar(rad, dist);
            return this;
        }
        public SiSegment Rotate(SiPoint p, double rad)
        {
            p1.Rotate(p, rad);
            p2.Rotate(p, rad);
            return this;
        }
        public SiSegment Scale(SiPoint p, double factor)
        {
            p1.Scale(p, factor);
            p2.Scale(p, factor);
            return this;
        }

        public SiSegment Mirror(SiPoint p, double rad)
        {
            p1.Mirror(p, rad);
            p2.Mirror(p, rad);
            this.bulge = -this.bulge;
            return this;
        }
        public SiSegment Mirror(SiPoint p1, SiPoint p2)
        {
            return Mirror(p1, p1.AngleTo(p2));
        }
        public SiSegment Clone()
        {
            return new SiSegment(this);
        }
        /// <summary>
        /// Zeroes the existing endpoint objects in place, so any holder of those references sees
        /// the origin too.
        /// </summary>
        public SiSegment Clear()
        {
            p1.Clear();
            p2.Clear();
            bulge = 0.0;
            return this;
        }
        #endregion

        public void MinMaxPoint(out SiPoint pmin, out SiPoint pmax)
        {
            if (bulge == 0.0)
            {
                SiGeoLine line = new SiGeoLine(P1, P2);
                line.MinMaxPoint(out pmin, out pmax);
            }
            else
            {
                SiGeoArc arc = new SiGeoArc(P1, Bulge, P2);
                arc.MinMaxPoint(out pmin, out pmax);
            }
        }

        /// <summary>
        /// A distance more than MPrec outside 0 to Length gives a point with NaN coordinates. A
        /// segment of near-zero length returns a copy of P1. For a clockwise arc the distance is
        /// passed as Length − dist, matching DistanceAtPoint, so that it counts from P1.
        /// </summary>
        public SiPoint PointAtDistance(double dist)
        {
            SiPoint ptRet = new SiPoint(Double.NaN, Double.NaN);

            if (dist < -SiReferences.SiBase.MPrec || dist > Length + SiReferences.SiBase.MPrec)
                return ptRet;
            if (Length <= SiReferences.SiBase.MPrec)
                return new SiPoint(p1);

            if (SiReferences.SiBase.IsEqual(this.bulge, 0.0, SiReferences.SiBase.MPrec))
            {
                SiGeoLine line = new SiGeoLine(p1, p2);
                return line.PointAtDistance(dist);
            }
            SiGeoArc arca = new SiGeoArc(p1, bulge, p2);
            if (bulge > 0.0)
            {
                return arca.PointAtDistance(dist);
            }
            else
            {
                return arca.PointAtDistance(arca.Length - dist);
            }
        }

        /// <summary>
        /// Projects p onto the segment first, then measures from P1. For an arc, Radius × the angle
        /// from ArcStartAngle gives the distance from the counterclockwise start, which for a
        /// negative bulge is P2, so that value is subtracted from Length.
        /// </summary>
        public double DistanceAtPoint(SiPoint p)
        {
            double retval = 0.0;
            SiPoint pNearest = new SiPoint();

            this.NearestPoint(p, ref pNearest);

            if (SiReferences.SiBase.IsEqual(this.bulge, 0.0, SiReferences.SiBase.MPrec))
            {
                retval = p1.DistanceTo(pNearest);
            }
            else
            {
                retval = this.Radius * SiReferences.SiAngle.AngleDiff(this.ArcStartAngle, this.CenterPoint.AngleTo(pNearest));
                if (this.Bulge < 0.0)
                    retval = this.Length - retval;
            }
            return retval;
        }

        /// <summary>
        /// Returns NaN outside the valid range or on a zero-length segment. On a clockwise arc,
        /// travel runs against the counterclockwise arc, so 180° is added to its direction.
        /// </summary>
        public double DirectionAtDistance(double dist)
        {
            double retval = double.NaN;

            if (dist < -SiReferences.SiBase.MPrec || dist > Length + SiReferences.SiBase.MPrec)
                return retval;
            if (Length <= SiReferences.SiBase.MPrec)
                return retval;

            if (SiReferences.SiBase.IsEqual(this.bulge, 0.0, SiReferences.SiBase.MPrec))
            {
                return p1.AngleTo(p2);
            }
            SiGeoArc arca = new SiGeoArc(p1, bulge, p2);
            if (bulge > 0.0)
            {
                return arca.DirectionAtDistance(dist);
            }
            else
            {
                return SiReferences.SiAngle.AddAngle(arca.DirectionAtDistance(arca.Length - dist), SiReferences.SiAngle.Rad180);
            }
        }

		/// <summary>
		/// Returns 1 when dist is within MPrec of either end: the missing side is null and the
		/// other side is a full clone. Otherwise it returns 2.
		/// </summary>
		public int SplitAtDistance(double dist, out SiSegment seg1, out SiSegment seg2)
		{
			if (dist <= SiReferences.SiBase.MPrec) { seg1 = null; seg2 = this.Clone();return 1; }
			if (dist >= Length - SiReferences.SiBase.MPrec) { seg1 = this.Clone(); seg2 = null; return 1; }

			if (SiReferences.SiBase.IsEqual(Math.Abs(bulge), 0.0, SiReferences.SiBase.MPrec))
			{
				seg1 = this.Clone();
				seg1.P2 = this.PointAtDistance(dist);
				seg2 = this.Clone();
				// seg2 takes a copy of seg1's end, so each half owns its own split point.
				seg2.P1 = new SiPoint(seg1.p2);
			}
			else
			{
				// Each arc half is rebuilt by the three-point constructor through its own
				// midpoint, so both bulges are worked out again. With Length 10 and dist 4, the
				// halves pass through the points at 2 and at 7.
				seg1 = new SiSegment(p1, this.PointAtDistance(dist / 2.0), this.PointAtDistance(dist));
				seg2 = new SiSegment(seg1.P2, this.PointAtDistance((dist + this.Length) / 2.0), p2);
			}
			return 2;
		}
        
        /// <summary>
        /// The arc case builds the helper from center, radius and counterclockwise start and end
        /// angles; the returned value and pNearest come straight from the helper.
        /// </summary>
        public double NearestPoint(SiPoint pFrom, ref SiPoint pNearest)
        {
            if (SiReferences.SiBase.IsEqual(this.Bulge, 0.0, SiReferences.SiBase.MPrec))
            {
                SiGeoLine geoline = new SiGeoLine(this.StartPoint, this.EndPoint);
                return geoline.NearestPoint(pFrom, ref pNearest);
            }
            else
            {
                SiGeoArc geoarc = new SiGeoArc(this.CenterPoint, this.Radius, this.ArcStartAngle, this.ArcEndAngle);
                return geoarc.NearestPoint(pFrom, ref pNearest);
            }
        }

        /// <summary>
        /// Returns the helper's intersection count. A line-line case fills only pointRet1; the arc
        /// cases can fill both points.
        /// </summary>
        public int IntersectWithSegment(SiSegment segIn, SiGeoObject.ConstIntersect extend,
                    ref SiPoint pointRet1, ref SiPoint pointRet2)
        {
            if (this.Bulge == 0.0)
            {
                SiGeoLine line0 = new SiGeoLine(p1, p2);
                if (segIn.Bulge == 0.0)
                {
                    SiGeoLine lineIn = new SiGeoLine(segIn.P1, segIn.P2);
                    return line0.IntersectLine(lineIn, extend, ref pointRet1);
                }
                else
                {
                    // The arc becomes the receiver here, so ExtendThis and ExtendArg are swapped
                    // to keep each extension on the same geometric object.
                    SiGeoObject.ConstIntersect extSwitch = extend;
                    if (extend == SiGeoObject.ConstIntersect.ExtendArg)
                        extSwitch = SiGeoObject.ConstIntersect.ExtendThis;
                    else if (extend == SiGeoObject.ConstIntersect.ExtendThis)
                        extSwitch = SiGeoObject.ConstIntersect.ExtendArg;
                    SiGeoArc arcIn = new SiGeoArc(segIn.P1, segIn.Bulge, segIn.P2);
                    return arcIn.IntersectWithLine(line0, extSwitch, ref pointRet1, ref pointRet2);
                }
            }
            else
            {
                SiGeoArc arc0 = new SiGeoArc(this.P1, this.Bulge, this.P2);
                if (segIn.Bulge == 0.0)
                {
                    SiGeoLine lineIn = new SiGeoLine(segIn.P1, segIn.P2);
                    return arc0.IntersectWithLine(lineIn, extend, ref pointRet1, ref pointRet2);
                }
                else
                {
                    SiGeoArc arcIn = new SiGeoArc(segIn.P1, segIn.Bulge, segIn.P2);
                    return arc0.IntersectWithArc(arcIn, extend, ref pointRet1, ref pointRet2);
                }
            }
        }
        
        /// <summary>
        /// An arc prints its bulge between the points, for example "[+0.000 +0.000]--b0.5--[+1.000
        /// +0.000]"; a straight segment omits it.
        /// </summary>
        public override string ToString()
        {
            if (!bulge.Equals(0.0))
                return String.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "{0}--b{1}--{2}", P1, Bulge, P2);
            return String.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "{0}--{1}", P1, P2);
        }
    }
}
