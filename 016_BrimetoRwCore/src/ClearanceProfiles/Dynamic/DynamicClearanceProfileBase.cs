/*
 * Widens a static clearance profile by a sway that changes with chainage along one BSplineTrack. A
 * four-component interpolator gives left, right, top and bottom offsets for each local chainage.
 * Point tests and distances never build a widened outline: they move the scan point inward by the
 * same offsets and ask the inner profile. For drawing, the linearized points are moved outward
 * instead. For segment output, the static segments are cut at x = 0 and at a cut height taken from
 * the profile's widest points, each piece is translated as a whole, and the gaps this opens are
 * bridged with straight lines. Points in a small band around the rails are never moved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic
{
    /// <summary>
    /// ProfilePoints 
    /// ---------------
    /// Collection of consecutive interpolation points describing 
    /// the shape of the clearance profile. The first point is
    /// located at the top of the profile on the right hand side
    /// and the 2D orientation of consecutive points is clockwise.
    /// Like all GetXPoints() methods in this class, the returned
    /// point list is not closed, meaning that the first point
    /// is not repeated at the end.
    /// 
    /// The following ASCII-arts illustrate several examples of
    /// clearance profiles together with the corresponding 
    /// interpolation points.
    /// 
    /// ASCII ART
    /// ----------------
    /// 
    /// "Rectangle"
    /// 
    ///          p0-------p1
    ///          |         |
    ///          |         |
    ///          |         |
    ///          p3-------p2
    /// 
    ///   Arcs (right to left)                  Arcs (left to right)
    ///   -------------------                   --------------------
    ///
    ///           p0                            p0
    ///         /    \                        /    \
    ///       p7      p1                    p1     p7
    ///       |         |                   |        |
    ///       |         |                   |        |
    ///       |         |                   |        |
    ///      p6        p2                   p2       p6
    ///        \      /                       \      /
    ///         p5---p4                        p4---p5
    /// 
    /// Note
    /// -----------
    /// The points p[i] must be "star-shaped" when viewed from origin (0,0). 
    /// This allows computing the winding number.
    /// </summary>
    public abstract class DynamicClearanceProfileBase : IDynamicClearanceProfile
    {
        /// <summary>
        /// Static profile that every point test and segment query ends in; the constructor makes
        /// sure it is not itself dynamic.
        /// </summary>
        private readonly IClearanceProfile _innerProfile;
        /// <summary>
        /// Height above which the top offset applies, computed once from the inner Points by
        /// GetInnerProfileCutHeight; shifting and segment splitting both read this one value, so
        /// they agree on where the roof starts.
        /// </summary>
        private readonly double _innerProfileCutHeight;
        /// <summary>
        /// The only track accepted by ComputeOientedBoundingBoxAlongTrack, compared by reference.
        /// </summary>
        private readonly BSplineTrack _track;

        /// <summary>
        /// Half width and height of the band around the rails in which scan and profile points are
        /// left unshifted; the values are set in the constructor.
        /// </summary>
        private readonly double _railsX;
        private readonly double _railsY;

        /// <summary>
        /// Maps local chainage to four offsets, read by index as 0 left, 1 right, 2 top and 3
        /// bottom.
        /// </summary>
        private readonly IInterpolation _displacementInterpolator;

        /// <summary>
        /// All checks run before any field is set. Filename may stay null, which the second
        /// constructor relies on.
        /// </summary>
        protected DynamicClearanceProfileBase(string filename,
                                           string name,
                                           IClearanceProfile innerProfile,
                                           BSplineTrack track,
                                           IInterpolation displacementInterpolator,
                                           Bounds2D extendedBounds)
        {
            if (innerProfile == null)
                throw new ArgumentNullException("innerProfile");
            // A dynamic inner profile is rejected, so offsets are applied once to a static shape
            // and are never stacked.
            if (innerProfile is IDynamicClearanceProfile)
                throw new ArgumentException("Cannot create dynamic profile from another dynamic profile", "innerProfile");
            if (displacementInterpolator == null)
                throw new ArgumentNullException("displacementInterpolator");
            if (displacementInterpolator.Dim != 4)
                throw new ArgumentException("displacement interpolation must have Dim=4 (left, right, top, bottom)", "displacementInterpolator");
            // Each side is compared on its own: an inner MinX of -1.6 with an extended MinX of
            // -1.5 throws, even if the other three sides are wider.
            if (extendedBounds.MinX > innerProfile.Bounds.MinX || extendedBounds.MinY > innerProfile.Bounds.MinY
                || extendedBounds.MaxX < innerProfile.Bounds.MaxX || extendedBounds.MaxY < innerProfile.Bounds.MaxY)
                throw new ArgumentException("extended bounds must be >= innerprofile's bounds", "extendedBounds");

            _innerProfile = innerProfile;
            // Throws ArgumentException here if the inner Points have no point on one side of x =
            // 0.
            _innerProfileCutHeight = GetInnerProfileCutHeight(innerProfile);
            _track = track ?? throw new ArgumentNullException("track");

            // Half the reference gauge plus 0.010, so a gauge of 1.435 gives 0.7275; together with
            // _railsY this defines the rail band that both shift methods skip.
            _railsX = _track.ReferenceGauge / 2 + 0.010;
            _railsY = 0.010;

            _displacementInterpolator = displacementInterpolator;

            Filename = filename;
            // A null name falls back to the inner profile's name.
            Name = name ?? _innerProfile.Name;
            Bounds = extendedBounds;
        }

        protected DynamicClearanceProfileBase(string name,
                                           IClearanceProfile innerProfile,
                                           BSplineTrack track,
                                           IInterpolation displacementInterpolator,
                                           Bounds2D extendedBounds)
            : this(null, name, innerProfile, track, displacementInterpolator, extendedBounds)
        {
        }


        #region IClearanceProfile Member

        /// <summary>
        /// The static shape is reported unchanged; only Bounds reflects the widening. The shifted
        /// shape comes from GetLinearizedProfileForRendering or GetDynamicSegments.
        /// </summary>
        public double[][] Points
        {
            get { return _innerProfile.Points; }
        }

        public double[][] Linearized
        {
            get { return _innerProfile.Linearized; }
        }

        public string Filename
        {
            get;
        }

        public string Name
        {
            get;
        }

        /// <summary>
        /// The inner winding total stays valid because point tests are answered by the inner
        /// profile after the scan point is shifted.
        /// </summary>
        public int TotalWindingNumber
        {
            get { return _innerProfile.TotalWindingNumber; }
        }

        public Bounds2D Bounds
        {
            get;
        }

        /// <summary>
        /// Grows the widened Bounds by tolerance on every side and builds the box between from and
        /// to. A negative tolerance, or any track other than the one given at construction, throws.
        /// </summary>
        public OrientedBoundingBox3D ComputeOientedBoundingBoxAlongTrack(BSplineTrack track, ILocalTrackInfo from, ILocalTrackInfo to, double tolerance)
        {
            if (tolerance < 0)
                throw new ArgumentOutOfRangeException("given tolerance " + tolerance + " is negative");

            if (track != _track)
                throw new ArgumentException("wrong track instance");

            Bounds2D extendedBounds = this.Bounds.GetExtended(tolerance);
            return OrientedBoundingBox3D.Create(track, from, to, extendedBounds);
        }

        
        /// <summary>
        /// Moving the scan point inward by the offsets and testing it against the static profile
        /// gives the answer for the outline moved outward by them.
        /// </summary>
        public bool IsPointInside(double x, double y, double localChainage)
        {
            ShiftScanPoint(localChainage, ref x, ref y);
            return _innerProfile.IsPointInside(x, y, localChainage);
        }


        /// <summary>
        /// The distance is measured from the shifted scan point to the static profile.
        /// </summary>
        public double ComputeDistanceToProfile(double x, double y, double localChainage)
        {
            ShiftScanPoint(localChainage, ref x, ref y);
            return _innerProfile.ComputeDistanceToProfile(x, y, localChainage);
        }

        #endregion


        public IEnumerable<ISegment2D> GetStaticSegments()
        {
            return _innerProfile.GetStaticSegments();
        }

        /// <summary>
        /// Splitting at x = 0 and at the cut height leaves every piece on one side and one level,
        /// so ShiftSegments can give it a single offset. ToArray forces the lazy split and shift
        /// inside this call, so an unsplit piece throws here, while the connecting lines are
        /// produced only as the caller enumerates.
        /// </summary>
        public IEnumerable<ISegment2D> GetDynamicSegments(double localChainage)
        {
            EnsureValidChainage(localChainage);

            double[] displacement = _displacementInterpolator.Evaluate(localChainage);

            double innerProfileCutHeight = _innerProfileCutHeight;
            IEnumerable<ISegment2D> splitted = SplitSegments(GetStaticSegments(), innerProfileCutHeight);
            ISegment2D[] shifted = ShiftSegments(splitted, displacement, _innerProfileCutHeight).ToArray();
            return AddConnectingLineSegments(shifted);
        }


        /// <summary>
        /// Note: to simplify rendering, the first point is not repeated an the end of the list.
        /// A typical render loop looks like this: 
        ///      double[] vertices;
        ///      using (new GLBeginScope(GL.GL_LINE_LOOP)) {      // close polyline
        ///        foreach (double[] p in polyline.GetLinearizedProfileForRendering(ls)) {
        ///          GL.glVertex2dv(new double[] { p[0], p[1] }); 
        ///        }
        ///      }
        /// </summary>
        public double[][] GetLinearizedProfileForRendering(double localChainage)
        {
            EnsureValidChainage(localChainage);

            double[] displacement = _displacementInterpolator.Evaluate(localChainage);
            double[][] linearized = Linearized;
            int n = linearized.Length;
            // A new array of new points is built with the same count and order as Linearized, so
            // the inner profile's arrays are never written to.
            double[][] shifted = new double[n][];

            for (int i = 0; i < n; i++)
            {
                shifted[i] = ShiftProfilePoint(linearized[i], displacement);
            }

            return shifted;
        }

        
        /// <summary>
        /// Returns the raw interpolated offsets in left, right, top, bottom order; no point is
        /// shifted.
        /// </summary>
        public DynamicClearanceOffset GetThrow(double localChainage)
        {
            EnsureValidChainage(localChainage);
            double[] displacement = _displacementInterpolator.Evaluate(localChainage);
            return new DynamicClearanceOffset(localChainage, displacement[0], displacement[1], displacement[2], displacement[3]);
        }

        #region private methods

        /// <summary>
        /// Inverse of ShiftProfilePoint. It moves x toward the axis by the left or right offset and
        /// moves y down by the top offset. Each move is clamped so the point cannot cross x = 0 or
        /// drop below the cut height. Example with a left offset of 0.1: x = -1.65 becomes -1.55,
        /// while x = -0.05 would become 0.05 and is clamped to 0.
        /// </summary>
        private void ShiftScanPoint(double localChainage, ref double x, ref double y)
        {
            // avoid unecessary computations
            if (y < _railsY && -_railsX < x && x < _railsX)
                return;

            // Points in the rail band return before this check, so they never throw for an
            // out-of-range chainage.
            EnsureValidChainage(localChainage);

            double[] displacement = _displacementInterpolator.Evaluate(localChainage);

            // move point towards the vertical symmetry axis
            if (x < 0)
            {
                x += displacement[0];  // negative x becomes less negative x
                // Clamping keeps a point near the axis on its own side instead of moving it across
                // to the other half of the inner profile.
                if (x > 0)
                    x = 0;
            }
            else
            {
                // x = 0 takes this branch; subtracting the right offset and clamping leaves it at
                // 0.
                x -= displacement[1]; // positive x becomes less positive x
                if (x < 0)
                    x = 0;
            }
            
            // evaluate only if point is above rails
            double innerProfileCutHeight = _innerProfileCutHeight;
            // At or below the cut height, y is kept, and the bottom offset at index 3 is not
            // applied to scan points.
            if (y > innerProfileCutHeight)
            {
                y -= displacement[2]; // positive y becomes less positive y
                // With a cut height of 3.5 and a top offset of 0.05, y = 4.0 becomes 3.95, while y
                // = 3.52 would become 3.47 and is clamped to 3.5.
                if (y < innerProfileCutHeight)
                    y = innerProfileCutHeight;
            }
        }

        /// <summary>
        /// Accepts chainages up to 0.1 outside the interpolator's range: MinX 0 and MaxX 500 accept
        /// -0.1 to 500.1. The negated test also rejects NaN, since every comparison with NaN is
        /// false. The message shows the range without the tolerance.
        /// </summary>
        private void EnsureValidChainage(double localChainage)
        {
            // to avoid rounding errors being amplified at the edges of the
            // interpolation bounds, apply a small tolerance.
            double eps = 0.1;
            double min = _displacementInterpolator.MinX - eps;
            double max = _displacementInterpolator.MaxX + eps;
            
            if (!(min <= localChainage && localChainage <= max))
                throw new ArgumentOutOfRangeException(
                    "localChainage",
                    string.Format(NumberFormatInfo.InvariantInfo, "local chainage {0:F3} out of range [{1:F3}:{2:F3}]",
                            localChainage, _displacementInterpolator.MinX, _displacementInterpolator.MaxX));
        }


        /// <summary>
        /// Only the first two entries of point are read.
        /// </summary>
        private double[] ShiftProfilePoint(double[] point, double[] displacement)
        {
            double x = point[0];
            double y = point[1];
            return ShiftProfilePoint(x, y, displacement);
        }


        /// <summary>
        /// Outward counterpart of ShiftScanPoint, with no clamping. With left 0.1, right 0.12, top
        /// 0.05 and a cut height of 3.5, (1.6, 3.8) becomes (1.72, 3.85) and (-1.6, 2.0) becomes
        /// (-1.7, 2.0). Points in the rail band are copied unchanged.
        /// </summary>
        private double[] ShiftProfilePoint(double x, double y, double[] displacement)
        {
            // A new array is returned, so the caller's point is never changed.
            double[] p = new double[] { x, y };

            // avoid unecessary computations
            if (y < _railsY && -_railsX < x && x < _railsX)
                return p;

            // move point away from the vertical symmetry axis
            if (x < 0)
            {
                p[0] -= displacement[0];  // negative x becomes greater negative x
            }
            else
            {
                p[0] += displacement[1];  // positive x becomes greater positive x
            }

            // evaluate only if point is above rails
            double innerProfileCutHeight = _innerProfileCutHeight;
            if (y > innerProfileCutHeight)
            {
                p[1] += displacement[2];  // positive y becomes greater positive y
            }

            return p;
        }
        #endregion

        #region internal (static since member methods following need not a reference to 'this')

        /// <summary>
        /// On each side it picks the point farthest from x = 0, preferring the higher one on a tie,
        /// and returns the greater of the two heights. For walls at x = ±1.6 from y = 0.5 to 3.5
        /// under a roof arc, both sides pick y = 3.5, so only the roof lies above the cut. For a
        /// plain rectangle the top corners win, and the cut is the top edge itself.
        /// </summary>
        internal static double GetInnerProfileCutHeight(IClearanceProfile innerProfile)
        {
            // Points on x = 0 land in both lists.
            double[][] left = innerProfile.Points.Where(p => p[0] <= 0).ToArray();
            double[][] right = innerProfile.Points.Where(p => p[0] >= 0).ToArray();
            if (left.Length == 0 || right.Length == 0)
                throw new ArgumentException("Invalid profile");

            int topLeftIndex = 0;
            // The left x is negated so that the same greater-is-wider comparison serves both
            // loops.
            double topX = -left[topLeftIndex][0];
            double topY = left[topLeftIndex][1];
            for (int i = 1; i < left.Length; i++)
            {
                double x = -left[i][0];
                double y = left[i][1];
                if (x > topX || (x >= topX && y > topY))
                {
                    topX = x;
                    topY = y;
                    topLeftIndex = i;
                }
            }

            int topRightIndex = 0;
            topX = right[topRightIndex][0];
            topY = right[topRightIndex][1];
            for (int i = 1; i < right.Length; i++)
            {
                double x = right[i][0];
                double y = right[i][1];
                if (x > topX || (x >= topX && y > topY))
                {
                    topX = x;
                    topY = y;
                    topRightIndex = i;
                }
            }

            return Math.Max(left[topLeftIndex][1], right[topRightIndex][1]);
        }

        /// <summary>
        /// Lazy: segments are split only as the result is enumerated.
        /// </summary>
        internal static IEnumerable<ISegment2D> SplitSegments(IEnumerable<ISegment2D> segments, double cutY)
        {
            foreach (ISegment2D seg in segments)
            {
                var splitted = SplitSegment(seg, cutY);
                foreach (ISegment2D seg2 in splitted)
                {
                    yield return seg2;
                }
            }
        }

        /// <summary>
        /// Lines are cut at x = 0 and each part again at cutY, so every piece lies on one side and
        /// at one level.
        /// </summary>
        internal static IEnumerable<ISegment2D> SplitSegment(ISegment2D segment, double cutY)
        {
            var line = segment as LineSegment2D;
            if (line != null)
            {
                foreach (var dynSplit in line.SplitVertically(0))
                {
                    foreach (var dynStatSplit in dynSplit.SplitHorizontally(cutY))
                    {
                        yield return dynStatSplit;
                    }
                }
                yield break;
            }
            
            var arc = segment as Arc2D;
            if (arc != null)
                foreach (Arc2D dynSplit in arc.SplitVertically(0))
                {
                    foreach (Arc2D dynStatSplit in dynSplit.SplitHorizontally(cutY))
                    {
                        yield return dynStatSplit;
                    }
                }
            else
            {
                // Both null and unsupported segment types end here. Because this is an iterator,
                // the exception appears on first enumeration, not at the call.
                if (segment == null)
                    throw new ArgumentNullException();
                throw new ArgumentException("unknown type: " + segment.GetType());
            }
        }

        /// <summary>
        /// Each piece is translated rigidly by one vector taken from its end points. A line keeps
        /// its direction, and an arc, whose centre moves with it, keeps its radius and rotation
        /// direction. Neighbouring pieces on different sides or levels move apart, and
        /// AddConnectingLineSegments closes those gaps.
        /// </summary>
        internal static IEnumerable<ISegment2D> ShiftSegments(
            IEnumerable<ISegment2D> segments, double[] displacement, double cutY)
        {
            foreach (ISegment2D segment in segments)
            {
                Point2D p1 = segment.StartPoint;
                Point2D p2 = segment.EndPoint;
                double dx = GetHorizontalDisplacement(p1.X, p2.X, displacement);
                double dy = GetVerticalDisplacement(p1.Y, p2.Y, displacement, cutY);
                Vector2D dd = new Vector2D(dx,dy);

                var arcSegment = segment as Arc2D;
                if (arcSegment != null)
                    yield return new Arc2D(arcSegment.Center + dd, p1 + dd, p2 + dd, arcSegment.RotationDirection);
                else
                    yield return new LineSegment2D(p1 + dd, p2 + dd);
            }
        }

        /// <summary>
        /// Left pieces move by minus the left offset and right pieces by plus the right offset. A
        /// piece lying on x = 0 counts as left because that test comes first, and a piece crossing
        /// x = 0 throws.
        /// </summary>
        private static double GetHorizontalDisplacement(double ax, double bx, double[] displacement)
        {
            if (ax <= 0 && bx <= 0)
                return -displacement[0];
            else if (ax >= 0 && bx >= 0)
                return displacement[1];
            else
                throw new InvalidOperationException("element not split: x1=" + ax + " x2=" + bx);
        }

        /// <summary>
        /// Above the cut a piece moves up by the top offset; below it, the piece stays. A piece
        /// lying exactly on cutY moves up, and one crossing it throws.
        /// </summary>
        private static double GetVerticalDisplacement(double ay, double by, double[] displacement, double cutY)
        {
            if (ay >= cutY && by >= cutY)
                return displacement[2];
            else if (ay <= cutY && by <= cutY)
                return 0.0;
            else
                throw new InvalidOperationException("element not split: y1=" + ay + " y2=" + by);
        }

        /// <summary>
        /// This method is a bit of a hack. The PolyWind algorithm which determines whether a point lies
        /// in or outside a clearance profile is expecting a valid polygon, which means that the last
        /// vertex must equal the first vertex. To handle this case without changes to the PolyWind class,
        /// we insert a secondary segment for all cases where this might break.
        /// Here's a simple ascii-art (capital letters indicate actual vertices, while
        /// small letters indicate added line segments)
        ///
        /// |r__________A
        /// |           |
        /// |           B 
        /// |          /
        /// |         //
        /// |        j/
        /// |        B
        /// |         .         <--- there's not actually a line here, origin "o" does not lie inside this line
        /// |______b____
        ///        o
        ///        
        /// Note that the added line segment 'j' will introduce a small error to the profile whenever it is applied.
        /// The length of j is linearly proportional to the distance of AB and Br (vertical distance from the profile's
        /// interior).
        /// If the profile is flipped vertically, this would work vice versa. For simplicity's sake, this method will
        /// not work for profiles where split points B and B' lie above the taper lines.
        /// </summary>
        internal static IEnumerable<ISegment2D> AddConnectingLineSegments(ISegment2D[] shiftedSegments)
        {
            // The modulo wraps the index, so the last segment is compared with the first. An empty
            // array yields nothing, and a single segment is compared with its own start.
            int n = shiftedSegments.Length;
            
            for (int i = 0; i < n; i++)
            {
                ISegment2D seg = shiftedSegments[i];
                yield return seg;

                Point2D endOfCurrent = seg.EndPoint;
                Point2D startOfNext = shiftedSegments[(i+1) % n].StartPoint;
                double dist = endOfCurrent.SquaredDistance(startOfNext);
                // The threshold is a squared distance, about 1e-5 as a length, so rounding noise
                // from splitting adds no lines. Example: a roof arc split at x = 0 and shifted by
                // left 0.1 and right 0.12 leaves its halves 0.22 apart at the top, and one line
                // bridges them.
                if (dist > 1.0000000000000002e-10)
                {
                    yield return new LineSegment2D(endOfCurrent, startOfNext);
                }
            }   
        }

        #endregion

    }
}
