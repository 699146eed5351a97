/*
 * Models a circular arc in the plane by center, radius, start and end angles in radians measured
 * counterclockwise from the x axis, and a rotation direction that says whether the sweep runs
 * counterclockwise (Left) or clockwise (Right). Four constructors reduce different inputs to these
 * same five immutable values: explicit angles, a center with two points, a chord with a radius, or
 * a chord with a bulge. Almost every query goes through ToRelativeAngle, which turns an absolute
 * angle into a signed offset from StartAngle in the arc's own direction. SweepingAngle,
 * IsAngleInside, bounds, sampling and splitting all build on that offset. Splitting solves the
 * circle against a horizontal or vertical line, orders the two hits along the sweep, and cuts the
 * arc into up to three arcs that share its center, radius and direction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Brimeto.Rw.Core.VectorMath.Geometry
{
    /// <summary>
    /// 2D Arc which can't be mirrored, meaning it is either clockwise or counterclockwise. View from above (x,y)
    /// </summary>
    public sealed class Arc2D : ISegment2D, IEquatable<ISegment2D>
    {
        /// <summary>
        /// Smallest magnitude, in radians, that every split piece's sweep must exceed, so a cut at
        /// or next to an endpoint never yields an empty arc. The center-and-points and
        /// chord-and-radius constructors also reuse it as their minimum radius or half-chord
        /// length.
        /// </summary>
        private const double MinAngleSplittingDifference = 0.0000000001;

        /// <summary>
        /// Initializes a new instance of the <see cref="Arc2D"/> class,
        /// defined by <paramref name="center"/>, <paramref name="radius"/> and <paramref name="startAngle"/> through <paramref name="endAngle"/>
        /// (defined counterclockwise,
        /// starting from x axis, in rad and normalized to [0,2pi) angles are measured using an absolute reference).
        /// </summary>
        /// <param name="center">The center point of the arc.</param>
        /// <param name="radius">The radius of the arc.</param>
        /// <param name="startAngle">The start angle (y, x), defined counterclockwise, starting from x axis, in rad and normalized to [0,2pi)
        /// angles are measured using an absolute reference.</param>
        /// <param name="endAngle">The end angle.</param>
        /// <param name="rotationDirection">The rotation direction.</param>
        public Arc2D(Point2D center, double radius, double startAngle, double endAngle, RotationDirection rotationDirection)
        {
            // Both limits are inclusive, so an angle of exactly 2π passes. Split pieces built
            // through this constructor always receive angles from NormalizedAngle.
            if (startAngle < 0 || startAngle > 2*Math.PI)
            {
                throw new ArgumentOutOfRangeException("startAngle", "start angle must be within [0,2pi]");
            }
            if (endAngle < 0 || endAngle > 2*Math.PI)
            {
                throw new ArgumentOutOfRangeException("endAngle", "end angle must be within [0,2pi]");
            }

            Center = center;
            Radius = radius;
            StartAngle = startAngle;
            EndAngle = endAngle;
            RotationDirection = rotationDirection;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Arc2D"/> class, from its <paramref name="center"/>, <paramref name="startPoint"/> and <paramref name="endPoint"/> (and rotation direction.
        /// Note: <paramref name="startPoint"/> and <paramref name="endPoint"/> have to have the same distance from <paramref name="center"/>, otherwise an exception is thrown.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="startPoint">The start point.</param>
        /// <param name="endPoint">The end point.</param>
        /// <param name="rotationDirection">The rotation direction.</param>
        /// <exception cref="System.ArgumentException">Center-StartPoint distance is different than Center-EndPoint distance.;startPoint/endPoint</exception>
        public Arc2D(Point2D center, Point2D startPoint, Point2D endPoint, RotationDirection rotationDirection)
        {
            // The radius comes from the start point alone. The end point only has to lie within
            // 0.0001 of that radius, and only its angle is kept, so a slightly off end point is
            // moved onto the circle.
            Center = center;
            Radius = Point2D.Distance(center, startPoint);
            // A start point on or within 1e-10 of the center leaves no usable angle, so it is
            // rejected.
            if (Radius < MinAngleSplittingDifference)
            {
                throw new ArgumentException("arc with radius " + Radius + " is invalid (center=startpoint?)");
            }
            
            if (Math.Abs(Point2D.Distance(center, endPoint) - Radius) > 0.0001)
            {
                throw new ArgumentException("Center-StartPoint distance is different than Center-EndPoint distance.");
            }

            // Angles come from Atan2 about the center and are shifted up into the positive range.
            // The rotation direction then decides which of the two arcs between the points is
            // meant.
            StartAngle = NormalizedAngle(startPoint, center);
            EndAngle = NormalizedAngle(endPoint, center);
            RotationDirection = rotationDirection;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Arc2D"/> class, from its <paramref name="startPoint"/>, <paramref name="endPoint"/> and <paramref name="radius"/>. 
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        /// <param name="endPoint">The end point.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="rotationDirection">The rotation direction.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public Arc2D(Point2D startPoint, Point2D endPoint, double radius, RotationDirection rotationDirection)
        {
            if (radius < MinAngleSplittingDifference)
            {
                throw new ArgumentException("arc with radius " + radius + " is invalid");
            }
            // The center goes on the perpendicular bisector of the chord, at distance h from its
            // midpoint. Here length is half the chord, and h follows from Pythagoras: r² = length²
            // + h².
            var middlePoint = (0.5*startPoint + 0.5*endPoint);
            var length = Point2D.Distance(middlePoint, endPoint);
            // Start and end points closer than about 2e-10 leave no chord direction to build the
            // bisector from.
            if (length < MinAngleSplittingDifference)
            {
                throw new ArgumentException("cannot reliably determine direction, points too close");
            }
            if (radius < length - MinAngleSplittingDifference)
            {
                throw new ArgumentException("arc with radius " + radius + " is too small for the distance between the points");
            }
            var h = Math.Sqrt(Math.Max(0, radius*radius - length*length));
            // if the direction is left, h needs to be multiplied by -1
            if (rotationDirection == RotationDirection.Left)
            {
                // The center always ends up on the side the arc turns toward, so this constructor
                // produces the shorter of the two arcs, with a sweep of at most π.
                h = -h;
            }
            
            // we need to add or subtract ortho(n) * h, where n is the normal vector of the original line
            // recalculate from middle point to endpoint
            var normalVector = new Vector2D(startPoint, endPoint).Normalize();

            // rotate normal: (y, -x).
            // example: right: n = (0, 1), arc should be right turning --> center move right
            var orthoVector = new Vector2D(h * normalVector.Y, -h * normalVector.X);
            // Example: start (0,0), end (2,0), radius √2, Right gives length 1, h 1, n (1,0),
            // ortho (0,-1) and center (1,-1). The start angle is 3π/4, the end angle π/4, and the
            // sweep is -π/2, running over the top through (1, √2-1).
            var center = middlePoint + orthoVector;
            Radius = radius;
            Center = center;
            StartAngle = NormalizedAngle(startPoint, center);
            EndAngle = NormalizedAngle(endPoint, center);
            RotationDirection = rotationDirection;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Arc2D"/> class.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        /// <param name="endPoint">The end point.</param>
        /// <param name="bulge">The bulge.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public Arc2D(Point2D startPoint, Point2D endPoint, double bulge)
        {
            // A bulge of zero would be a straight segment with no finite radius, so values within
            // 1e-10 of zero are rejected.
            if (Math.Abs(bulge) < MinAngleSplittingDifference)
            {
                throw new ArgumentException("arc bulge too small ("+bulge+")");
            }
            var v = new Vector2D(startPoint, endPoint);

            var baseLength = v.Length();
            if (baseLength <= double.Epsilon)
            {
                throw new ArgumentException("arc startpoint == endpoint");
            }
            // theta is the signed included angle, the inverse of the Bulge property. A bulge of 1
            // gives π, a half circle; magnitudes above 1 give more than half a circle.
            var theta = 4 * Math.Atan(bulge);
            // From the chord-to-radius relation: half the chord equals r·|sin(theta/2)|.
            var r = baseLength / (2 * Math.Abs(Math.Sin(theta * 0.5)));

            var vp = v.Normalize();
            var sign = Math.Sign(bulge);
            // sign defines the direction
            var normalVector = new Vector2D(-vp.Y, vp.X) * sign;

            // center: from mid point go for r*cos(theta/2) in the direction of the normalVector
            var center = (startPoint + endPoint) * 0.5 + normalVector * Math.Cos(theta * 0.5) * r;

            var radius = r;
            // A positive bulge turns counterclockwise. Example: start (0,0), end (2,0), bulge 0.5
            // gives theta ≈ 1.855 (106.26°), r = 2/(2·0.8) = 1.25, normal (0,1) and offset
            // 1.25·0.6 = 0.75, so the center is (1, 0.75). The start angle is then ≈ 216.87°, the
            // end angle ≈ 323.13°, and the Left sweep 106.26°. When |bulge| exceeds 1,
            // cos(theta/2) turns negative and the center moves to the far side of the chord.
            var rotationDirection = (bulge > 0) ? RotationDirection.Left : RotationDirection.Right;

            Center = center;
            Radius = radius;
            StartAngle = NormalizedAngle(startPoint, center);
            EndAngle = NormalizedAngle(endPoint, center);
            RotationDirection = rotationDirection;
        }

        /// <summary>
        /// Gets the radius.
        /// </summary>
        public double Radius { get; }
        /// <summary>
        /// Gets the center.
        /// </summary>
        public Point2D Center { get; }
        /// <summary>
        /// Gets the start angle.
        /// </summary>
        public double StartAngle { get; }
        /// <summary>
        /// Gets the end angle.
        /// </summary>
        public double EndAngle { get; }

        /// <summary>
        /// Gets the rotation direction.
        /// </summary>
        /// <value>
        /// The rotation direction.
        /// </value>
        public RotationDirection RotationDirection { get; }

        /// <summary>
        /// Signed sweep from start to end: zero or positive for Left, zero or negative for Right.
        /// Equal start and end angles give zero, not a full turn. Example: start 350°, end 10°
        /// gives 20° for Left and -340° for Right.
        /// </summary>
        public double SweepingAngle => ToRelativeAngle(EndAngle);

        public SegmentType SegmentType => SegmentType.Arc2D;

        /// <summary>
        /// Recomputed from the angle on every access, so it can differ by rounding from a point
        /// passed to a constructor.
        /// </summary>
        public Point2D StartPoint
        {
            get
            {
                return PointAtAngle(Center, StartAngle, Radius);
            }
        }

        public Point2D EndPoint
        {
            get
            {
                return PointAtAngle(Center, EndAngle, Radius);
            }
        }

        /// <summary>
        /// Inverse of the theta = 4·atan(bulge) relation used by the bulge constructor; it is
        /// positive for Left arcs and negative for Right arcs.
        /// </summary>
        public double Bulge => Math.Tan(SweepingAngle / 4);

        public double Length
        {
            get
            {
                // The absolute value keeps clockwise arcs positive in length; for example, radius
                // 2 and sweep -π/2 give π.
                var sweepingAngle = Math.Abs(SweepingAngle);
                return Radius * sweepingAngle;
            }
        }

        /// <summary>
        /// Gets the nearest point.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <exception cref="System.ArgumentException"></exception>
        public Point2D GetClosestPoint(Point2D p)
        {
            // The direction from the center to a point on the center is undefined, so that case
            // throws.
            if (Point2D.SquaredDistance(Center, p) <= 0)
            {
                throw new ArgumentException(p.ToString(), "p");
            }
            var v1 = new Vector2D(Center, p).Normalize();
            var a = Vector2D.SignedAngle(Vector2D.XAxis, v1);
            // Negative angles are raised by a full turn so the value fits the [0, 2π] range that
            // IsAngleInside demands.
            if (a < 0)
            {
                // make a always counterclockwise
                a += 2 * Math.PI;
            }
            // If the radial direction falls within the sweep, the nearest point is where that ray
            // meets the circle. Otherwise it is one of the endpoints, with ties going to the start
            // point.
            if (IsAngleInside(a))
            {
                return Center + Radius*v1;
            }
            var ds = Point2D.SquaredDistance(p, StartPoint);
            var de = Point2D.SquaredDistance(p, EndPoint);
            return ds <= de ? StartPoint : EndPoint;
        }

        /// <summary>
        /// Gets the points at a certain deltaAngle.
        /// </summary>
        public Point2D[] GetPoints()
        {
            // 5 degrees in radians
            return GetPoints(Math.PI / 36);
        }

        /// <summary>
        /// Gets the points at a certain deltaAngle.
        /// </summary>
        public Point2D[] GetPoints(double deltaAngle)
        {
            if (deltaAngle <= 0)
            {
                throw new ArgumentOutOfRangeException("deltaAngle", "deltaAngle too small: " + deltaAngle);
            }
            // Example: a sweep of π/2 with the 5° default gives n = 18. Since n points span n - 1
            // intervals, neighbours end up about 5.29° apart. A zero sweep gives n = 0, which
            // falls through to the two-point result.
            var n = (int)Math.Ceiling(Math.Abs(SweepingAngle) / deltaAngle);
            return GetPoints(n);
        }

        /// <summary>
        /// Gets the points.
        /// </summary>
        /// <param name="n">The n.</param>
        public Point2D[] GetPoints(int n)
        {
            // Fewer than three points cannot show curvature, so only the endpoints are returned;
            // zero or negative n yields the same pair.
            if (n < 3)
            {
                return new[] { StartPoint, EndPoint };
            }
            var points = new Point2D[n];
            var sweepingAngle = SweepingAngle;
            for (var i = 0; i < n; i++)
            {
                // Angles may drop below 0 or pass 2π here, which sine and cosine handle. The last
                // point lands on EndAngle up to rounding.
                var angle = StartAngle + sweepingAngle*i/(n - 1.0);
                points[i] = PointAtAngle(Center, angle, Radius);
            }
            return points;
        }

        /// <summary>
        /// Gets the bounds.
        /// </summary>
        public Bounds2D GetBounds()
        {
            // Starts from the box of the two endpoints. The arc can bulge beyond it only where it
            // passes an axis direction, because that is where the circle reaches its extreme x or
            // y.
            var p1 = StartPoint;
            var p2 = EndPoint;
            var xmin = Math.Min(p1.X, p2.X);
            var ymin = Math.Min(p1.Y, p2.Y);
            var xmax = Math.Max(p1.X, p2.X);
            var ymax = Math.Max(p1.Y, p2.Y);

            // Example: center (0,0), radius 1, Left from π/4 to 3π/4. The endpoints give y up to
            // about 0.707, but π/2 is inside, so ymax becomes 1. Angles 0, π and 3π/2 are not
            // inside, so x stays within ±0.707.
            if (IsAngleInside(0))
            {
                xmax = Center.X + Radius;
            }
            if (IsAngleInside(Math.PI / 2))
            {
                ymax = Center.Y + Radius;
            }
            if (IsAngleInside(Math.PI))
            {
                xmin = Center.X - Radius;
            }
            if (IsAngleInside(Math.PI / 2 * 3))
            {
                ymin = Center.Y - Radius;
            }
            return new Bounds2D(xmin, ymin, xmax, ymax);
        }
        /// <summary>
        /// Splits the horizontally.
        /// </summary>
        /// <param name="y">The y.</param>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public Arc2D[] SplitHorizontally(double y)
        {
            // Null means the line misses the circle or only touches it, and the arc stays whole.
            // Otherwise SplitArc checks which of the two crossing angles lie on the arc itself.
            var angleCandidates = HorizontalIntersectionAngleCandidates(y);
            if (angleCandidates == null)
            {
                return new[] { this };
            }
            return SplitArc(angleCandidates[0], angleCandidates[1]);
        }

        /// <summary>
        /// Splits the vertically.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns>Arc2D.</returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public Arc2D[] SplitVertically(double x)
        {
            // Same flow as SplitHorizontally with a vertical line; the result holds one, two or
            // three arcs in sweep order.
            var angleCandidates = VerticalIntersectionAngleCandidates(x);
            if (angleCandidates == null)
            {
                return new[] { this };
            }
            return SplitArc(angleCandidates[0], angleCandidates[1]);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ISegment2D);
        }

        public bool Equals(ISegment2D other)
        {
            // Only another Arc2D can be equal, and all five values must match exactly. Two arcs
            // built from different inputs may therefore compare unequal because of rounding.
            var o = other as Arc2D;
            if (o == null) return false;

            if (Radius.Equals(o.Radius)
                && Center.Equals(o.Center) 
                && StartAngle.Equals(o.StartAngle)
                && EndAngle.Equals(o.EndAngle)
                && RotationDirection == o.RotationDirection)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the same five values that Equals compares, so equal arcs hash alike.
            var hashCode = Radius.GetHashCode();
            hashCode = (hashCode*397) ^ Center.GetHashCode();
            hashCode = (hashCode*397) ^ StartAngle.GetHashCode();
            hashCode = (hashCode*397) ^ EndAngle.GetHashCode();
            hashCode = (hashCode*397) ^ (int)RotationDirection;
            return hashCode;
        }

        public override string ToString()
        {
            var p0 = StartPoint;
            var startAngleDeg = StartAngle * 180 / Math.PI;
            var sweepingAngleDeg = SweepingAngle * 180 / Math.PI;
            // The two-section format puts ▲ before positive (counterclockwise) sweeps and ▼ before
            // negative ones; zero takes the first section.
            var sweepingAngleDir = sweepingAngleDeg.ToString("' ▲ '+0.##;' ▼ '-0.##");
            // Shows the start point, radius, start angle in degrees, signed sweep and length,
            // culture independent.
            return string.Format(CultureInfo.InvariantCulture,
                "[{0:+0.000;-0.000} {1:+0.000;-0.000}] r={2:0.###}m from {3:0.##}° {4}° L={5:#.###}m", p0.X, p0.Y, Radius,
                startAngleDeg, sweepingAngleDir, Length);
        }

        /// <summary>
        /// Is an angle in this arc.
        /// </summary>
        /// <param name="angle"></param>
        internal bool IsAngleInside(double angle)
        {
            // Callers must pass absolute angles that are already normalized; GetClosestPoint and
            // SplitArc produce them that way.
            if (angle < 0 || angle > 2 * Math.PI)
            {
                throw new ArgumentOutOfRangeException("angle", "expected in [0, 2pi]");
            }
            angle = ToRelativeAngle(angle);

            // ToRelativeAngle gives non-negative offsets for Left and non-positive ones for Right,
            // so this one comparison covers the whole range, both endpoints included. Example:
            // start 350°, end 10°, Left, sweep 20°. Then 5° maps to 15° and is inside, while 180°
            // maps to 190° and is outside.
            return RotationDirection == RotationDirection.Left ? angle <= SweepingAngle : angle >= SweepingAngle;
        }

        /// <summary>
        /// Computes the relative angle of <paramref name="angle" /> to the start angle.
        /// </summary>
        /// <param name="angle"></param>
        internal double ToRelativeAngle(double angle)
        {
            if (angle < 0 || angle > 2 * Math.PI)
            {
                throw new ArgumentOutOfRangeException("angle", "expected in [0, 2pi]");
            }
            // A single wrap by one turn is enough because both angles lie in [0, 2π]. Left results
            // end in [0, 2π] and Right results in [-2π, 0].
            angle -= StartAngle;
            if (RotationDirection == RotationDirection.Left)
            {
                // always check if positive, if it has been negative
                if (angle < 0)
                {
                    angle += 2*Math.PI;
                } 
            } // else, the angle should already be negative
            else if (angle > 0)
            {
                angle -= 2*Math.PI;
            }
            return angle;
        }
        private static Point2D PointAtAngle(Point2D center, double angle, double radius)
        {
            // Polar to Cartesian about the center; the angle need not be normalized.
            var y = radius * Math.Sin(angle);
            var x = radius * Math.Cos(angle);
            return new Point2D(center.X + x, center.Y + y);
        }

        /// <summary>
        /// gets the angle from the vector
        /// </summary>
        /// <param name="p"></param>
        /// <param name="center"></param>
        private static double NormalizedAngle(Point2D p, Point2D center)
        {
            return NormalizedAngle(new Vector2D(center, p));
        }

        /// <summary>
        /// gets the angle from the vector
        /// </summary>
        /// <param name="v"></param>
        private static double NormalizedAngle(Vector2D v)
        {
            // Atan2 returns values in [-π, π], and negatives are raised by a full turn. For
            // example, a point straight below the center gives -π/2 and so 3π/2.
            var angle = Math.Atan2(v.Y, v.X);
            if (angle < 0)
            {
                angle += 2*Math.PI;
            }
            return angle;
        }

        private double[] HorizontalIntersectionAngleCandidates(double y)
        {
            var x0 = Center.X;
            var y0 = Center.Y;
            // Holds r², not the radius.
            var r = Radius*Radius;

            // the arc circle
            /* x^2 + y^2 + ax + by + c = 0
             * cx = -a/2
             * cy = -b/2
             * cx^2 + cy^2 - c
             */
            var coefficientx = -2 * x0;
            // Putting the fixed y into (x - x0)² + (y - y0)² = r² leaves x² + coefficientx·x +
            // constant = 0, with constant = x0² + (y - y0)² - r².
            var constant = (x0 * x0 + y0 * y0 - r + y * y - 2 * y * y0);
            // The radicand equals 4(r² - (y - y0)²). A zero radicand (tangent) or a negative one
            // (no contact) gives null, so a touching line never splits the arc. Example: center
            // (0,0), r 1, y 0.5 gives constant -0.75 and radicand 3, with crossings at x ≈ ±0.866.
            var radicand = coefficientx * coefficientx - 4 * constant;
            if (radicand <= 0)
            {
                return null;
            }

            var sqrt = Math.Sqrt(radicand);
            // The two roots are crossing points on the full circle; whether they lie on the arc is
            // decided later.
            var p1 = new Point2D((-coefficientx + sqrt) / 2, y);
            var p2 = new Point2D((-coefficientx - sqrt) / 2, y);
            return IntersectionAngleCandidates(p1, p2);
        }

        private double[] VerticalIntersectionAngleCandidates(double x)
        {
            var x0 = Center.X;
            var y0 = Center.Y;
            var r = Radius * Radius;

            // the arc circle
            /* x^2 + y^2 + ax + by + c = 0
             * cx = -a/2
             * cy = -b/2
             * cx^2 + cy^2 - c
             */
            var coefficienty = -2 * y0;
            // Mirror of the horizontal case with x fixed: y² + coefficienty·y + constant = 0, with
            // constant = y0² + (x - x0)² - r².
            var constant = (x0 * x0 + y0 * y0 - r + x * x - 2 * x * x0);
            var radicand = coefficienty * coefficienty - 4 * constant;
            if (radicand <= 0)
            {
                return null;
            }

            var sqrt = Math.Sqrt(radicand);
            var p1 = new Point2D(x, (-coefficienty + sqrt) / 2);
            var p2 = new Point2D(x, (-coefficienty - sqrt) / 2);
            return IntersectionAngleCandidates(p1, p2);
        }

        private double[] IntersectionAngleCandidates(Point2D p1, Point2D p2)
        {
            // Orders the crossing angles by distance along the sweep from the start, so angle1 is
            // met first. TrySplitIntoThree relies on this order to make its middle piece run
            // between the two cuts. Example: start 0, Left, crossings at 300° and 60° have offsets
            // 300° and 60°, so the pair becomes (60°, 300°).
            var angle1 = NormalizedAngle(p1, Center);
            var angle2 = NormalizedAngle(p2, Center);
            // sorts the values so that they are from (sweeping angle, complement angle)
            if (Math.Abs(ToRelativeAngle(angle2)) < Math.Abs(ToRelativeAngle(angle1)))
            {
                var t = angle2;
                angle2 = angle1;
                angle1 = t;
            }
            return new[] { angle1, angle2 };
        }
        
        /// <summary>
        /// Splits an arc into either three, two or if both angles are not in (StartAngle,EndAngle) - none parts.
        /// </summary>
        /// <param name="angle1"></param>
        /// <param name="angle2"></param>
        private Arc2D[] SplitArc(double angle1, double angle2)
        {
            // Tries three pieces first, then a two-way cut at the first angle, then at the second.
            // A candidate whose pieces would be thinner than MinAngleSplittingDifference is
            // skipped and the next option is tried.
            var inside1 = IsAngleInside(angle1);
            var inside2 = IsAngleInside(angle2);
            Arc2D[] newArcs;
            // both angles inside the arc?
            if (inside1 & inside2 && TrySplitIntoThree(angle1, angle2, out newArcs))
            {
                return newArcs;
            }
            if (inside1 && TrySplitIntoTwo(angle1, out newArcs))
            {
                return newArcs;
            }
            if (inside2 && TrySplitIntoTwo(angle2, out newArcs))
            {
                return newArcs;
            }
            // no angle applies to this arc, so we just return it as is
            return new[] { this };
        }

        private bool TrySplitIntoThree(double angle1, double angle2, out Arc2D[] result)
        {
            // The pieces share center, radius and direction and chain from start to angle1 to
            // angle2 to end, so together they cover the original sweep.
            var newArc1 = new Arc2D(Center, Radius, StartAngle, angle1, RotationDirection);
            var newArc2 = new Arc2D(Center, Radius, angle1, angle2, RotationDirection);
            var newArc3 = new Arc2D(Center, Radius, angle2, EndAngle, RotationDirection);
            // A cut at or within 1e-10 rad of an endpoint, or two coinciding cuts, would leave a
            // zero-sweep piece, so the split is refused.
            if (Math.Abs(newArc1.SweepingAngle) > MinAngleSplittingDifference &&
                Math.Abs(newArc2.SweepingAngle) > MinAngleSplittingDifference &&
                Math.Abs(newArc3.SweepingAngle) > MinAngleSplittingDifference)
            {
                result = new[] { newArc1, newArc2, newArc3 };
                return true;
            }
            result = null;
            return false;
        }

        private bool TrySplitIntoTwo(double angle, out Arc2D[] result)
        {
            var newArc1 = new Arc2D(Center, Radius, StartAngle, angle, RotationDirection);
            var newArc2 = new Arc2D(Center, Radius, angle, EndAngle, RotationDirection);
            // Same rule for a single cut: both halves must keep a measurable sweep.
            if (Math.Abs(newArc1.SweepingAngle) > MinAngleSplittingDifference &&
                Math.Abs(newArc2.SweepingAngle) > MinAngleSplittingDifference)
            {
                result = new[] { newArc1, newArc2 };
                return true;
            }
            result = null;
            return false;
        }
    }
}
