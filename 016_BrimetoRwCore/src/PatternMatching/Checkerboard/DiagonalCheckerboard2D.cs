/*
 * Models a square target whose two diagonals split it into four triangular quadrants of
 * alternating color. For a 2D point and its reflection it returns the nearest point of matching
 * color, a weight, and whether the point already matches, for use by an iterative shape matcher
 * through IColoredShape2D.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.PatternMatching.ColoredShapes;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.PatternMatching.Checkerboard
{
    public class DiagonalCheckerBoard2D : IColoredShape2D
    {
        private static readonly Vector2D RightUpDir = new Vector2D(1, 1).Normalize();
        private static readonly Vector2D RightDnDir = new Vector2D(1, -1).Normalize();

        public DiagonalCheckerBoard2D(double sideLength, bool topIsBlack, ushort reflectionThreshold)
        {
            if (sideLength <= 0)
                throw new ArgumentOutOfRangeException();
            SideLength = sideLength;
            QuadrantSize = sideLength/2;
            TopIsBlack = topIsBlack;
            ReflectionThreshold = reflectionThreshold;
        }

        public double SideLength { get; }
        public double QuadrantSize { get; }
        public bool TopIsBlack { get; }
        public ushort ReflectionThreshold { get; }

        public Point2D GetClosestPointOfMatchingIntensity(Point2D p, ushort reflection,
            out double weight, out double correspondence)
        {
            var v = new Vector2D(p.X, p.Y);
            double dpRightUp = Vector2D.DotProduct(RightUpDir, v);
            double dpRightDown = Vector2D.DotProduct(RightDnDir, v);
            // The point's projections onto the two diagonal directions: both non-negative means
            // the right wedge, both negative the left, and mixed signs the top or bottom wedge.
            bool rightUp = dpRightUp >= 0;
            bool rightDown = dpRightDown >= 0;

            // goodIntensity is true where the point should be bright: with TopIsBlack these are
            // the left and right wedges.
            bool goodIntensity = TopIsBlack ? (rightUp == rightDown) : (rightUp != rightDown);

            if ((reflection > ReflectionThreshold) == goodIntensity)
            {
                // A matching point stays where it is and counts 1 toward correspondence, but it
                // gets almost no weight, so mismatching points drive the fit.
                weight = 0.0001*Relevance(dpRightUp, dpRightDown);
                correspondence = 1.0;
                return p;
            }

            correspondence = 0;
            weight = Relevance(dpRightUp, dpRightDown);
            // The points on each diagonal line closest to p; the nearer one is the closest
            // quadrant boundary.
            var p1 = ((Point2D) (dpRightUp*RightUpDir));
            var p2 = (Point2D) (dpRightDown*RightDnDir);
            double d1 = Point2D.SquaredDistance(p, p1);
            double d2 = Point2D.SquaredDistance(p, p2);
            if (d1 < d2) return p1;
            return p2;
        }

        public override string ToString()
        {
            return string.Format(NumberFormatInfo.InvariantInfo,
                "Diag.Cross l={0:F1}cm top={1} threshold={2} ({3:F0}%)", SideLength*100, TopIsBlack ? "black" : "white",
                ReflectionThreshold, 100.0*ReflectionThreshold/ushort.MaxValue);
        }

        private double Relevance(double dpRightUp, double dpRightDown)
        {
            dpRightUp = Math.Abs(dpRightUp);
            dpRightDown = Math.Abs(dpRightDown);

            double big, small;
            if (dpRightUp > dpRightDown)
            {
                big = dpRightUp;
                small = dpRightDown;
            }
            else
            {
                big = dpRightDown;
                small = dpRightUp;
            }

            // Points at or beyond QuadrantSize along either diagonal direction lie outside the
            // diamond of the board and get weight 0.
            if (big >= QuadrantSize)
                return 0;

            double gaussStdDev = QuadrantSize*0.2;
            double smallSideTolerance = QuadrantSize - 2*gaussStdDev;
            double v;
            // Example: side 0.2 gives QuadrantSize 0.1, σ 0.02 and tolerance 0.06; with big 0.05
            // and small 0.01, v = 0.01 and the weight is e^-0.25 ≈ 0.78, while big 0.08 gives v =
            // 0.02 and a weight of e^-1 ≈ 0.37.
            if (big < smallSideTolerance)
                v = small;
            else
            {
                double excessDistance = big - smallSideTolerance;
                v = Math.Max(small, excessDistance);
            }

            return Math.Exp(-v*v/(gaussStdDev*gaussStdDev));
        }
    }
}
