/*
 * Locates a square checkerboard target in a cloud of scan points and reports its center and axes
 * in 3D. The constructor fits a plane, builds an in-plane right/up basis, projects every point
 * into 2D while filling a reflection histogram, and takes dark/bright thresholds from its
 * quartiles. Each failure ends in a State value rather than an exception. RunDetection then steps
 * an IterativeClosestShape2D that slides a straight or diagonal board pattern over the 2D points,
 * crops the points to the found board, refits the plane and runs a finer second pass.
 * CheckerBoardCenter and GetCheckerBoardVectors map the 2D result back to 3D through the shared
 * plane fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.PatternMatching.ColoredShapes;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.PatternMatching.Checkerboard
{
    public class CheckerboardDetector
    {
        public const int MinPointCountBegin = 60;
        public const int MinPointCountRefined = 50;

        public const double RequiredInitialPlaneQuality = 2;
        public const double RequiredFinalPlaneQuality = 4;

        /// <summary>
        /// Fraction of points that must agree with the pattern for the result to count as Ok rather
        /// than LowCorrespondence.
        /// </summary>
        public const double MinimumCheckerBoardCorrespondence = 0.8;

        /// <summary>
        /// on some scanners point reflections of different materials only differ by 7%.
        /// </summary>
        public const ushort MinimumDeltaContrast = (ushort) (ushort.MaxValue*0.05);
        private const bool IcpShouldRotate = false; //icp rotation too unstable

        private readonly List<ScanPoint3D> _scanPoints;
        private readonly double _sideLength;
        private readonly bool _isDiagonal;
        private readonly ushort _reflectionThreshold;
        private readonly ushort _reflectionLow;
        private readonly ushort _reflectionHigh;
        private readonly IColoredShape2D _shape;
        /// <summary>
        /// Plane basis shared by the projection, the center calculation and the refinement;
        /// TryRefinePlane replaces all four.
        /// </summary>
        private Point3D _planeCenter;
        private Vector3D _planeNormal;
        private Vector3D _planeUp;
        private Vector3D _planeRight;

        public CheckerboardDetector(List<ScanPoint3D> scanPoints, double sideLength, bool diagonal)
        {
            if (scanPoints == null)
                throw new ArgumentNullException();
            // The side length must lie between 0.05 and 0.5 inclusive; the diagonal shape prints
            // it times 100 as centimetres.
            if (double.IsNaN(sideLength) || double.IsInfinity(sideLength) || sideLength < 0.05 || sideLength > 0.5)
                throw new ArgumentOutOfRangeException(nameof(sideLength), $"{nameof(sideLength)}={sideLength}");

            // Returning early leaves the list, histogram, shape and matcher unset, with only State
            // showing why.
            if (scanPoints.Count <= MinPointCountBegin)
            {
                State = CheckerBoardDetectorResult.NotEnoughPoints;
                return;
            }

            // The caller's list is kept by reference, so the cropping in TryRefinePlane shrinks
            // that same list.
            _scanPoints = scanPoints;
            OriginalPointCount = scanPoints.Count;
            _sideLength = sideLength;
            _isDiagonal = diagonal;

            ReflectionHistogram = new Histogram<ushort>();

            if (!TryCompute3DPlane(_scanPoints, RequiredInitialPlaneQuality, out _planeCenter, out _planeNormal,
                out _planeUp, out _planeRight))
            {
                State = CheckerBoardDetectorResult.NotPlanar;
                return;
            }

            // Only this first projection fills the histogram; the thresholds derived from it also
            // serve the refined pass.
            var points2D = ProjectOntoPlane(_scanPoints, _planeCenter, _planeRight, _planeUp, ReflectionHistogram);

            if (!TryGetFiftyPercentReflection(ReflectionHistogram, out _reflectionLow,
                out _reflectionThreshold, out _reflectionHigh))
            {
                State = CheckerBoardDetectorResult.BadReflection;
                return;
            }

            // Each shape is built with a different topIsBlack value, which fixes which quadrants
            // are expected to be bright.
            if (diagonal)
                _shape = new DiagonalCheckerBoard2D(sideLength, true, _reflectionThreshold);
            else
                _shape = new CheckerBoard2D(sideLength, false, _reflectionThreshold);

            // With rotation off, the matcher only changes its 2D translation.
            IterativeClosestShape = new IterativeClosestShape2D(_shape, points2D, IcpShouldRotate);
            State = CheckerBoardDetectorResult.DetectionNotStarted;
        }


        /// <summary>
        /// when result != null, ResultState describes if the detector was able to detect a checkerboard.
        /// it will also indicate why no result could be found.
        /// </summary>
        public CheckerBoardDetectorResult State { get; private set; }

        /// <summary>
        /// gives low level access to the result. will be null if State indicates no result.
        /// </summary>
        public IterativeClosestShape2D IterativeClosestShape { get; private set; }

        /// <summary>
        /// number of points the detectorn had to work with (some points might have been removed internally)
        /// </summary>
        public int PointCount => _scanPoints?.Count ?? 0;

        public int OriginalPointCount { get; }

        public Histogram<ushort> ReflectionHistogram { get; }

        public ushort ReflectionLow => _reflectionLow;

        public ushort ReflectionThreshold => _reflectionThreshold;

        public ushort ReflectionHigh => _reflectionHigh;

        /// <summary>
        /// center of the checkerboard
        /// </summary>
        public Point3D CheckerBoardCenter
        {
            get
            {
                // Only the states that HasResult accepts yield a center; not-started and failure
                // states throw.
                switch (State)
                {
                    case CheckerBoardDetectorResult.DetectionNotStarted:
                        throw new InvalidOperationException("Call RunDetection first");
                    case CheckerBoardDetectorResult.Ok:
                    case CheckerBoardDetectorResult.Processing:
                    case CheckerBoardDetectorResult.LowCorrespondence:
                        break;
                    default:
                        throw new InvalidOperationException("Detection faulted: " + State);
                }

                var translation = IterativeClosestShape.Translation;
                // The translation is in plane coordinates, so it is scaled onto the right and up
                // axes and subtracted from the plane center.
                return _planeCenter - translation.X * _planeRight - translation.Y * _planeUp;
            }
        }

        public double Correspondence => IterativeClosestShape.Correspondence;

        public void GetCheckerBoardVectors(Point3D viewpoint, out Vector3D right, out Vector3D up, out Vector3D normal)
        {
            // A nonzero IterationCount shows that at least one matching step has run.
            if (IterativeClosestShape.IterationCount == 0)
                throw new InvalidOperationException("detection did not run, yet");

            up = _planeUp;
            // The vector runs from the viewpoint to the plane center; a negative dot product means
            // the normal already faces the viewpoint.
            var p = new Vector3D(viewpoint, _planeCenter);
            if (Vector3D.DotProductNormalized(p, _planeNormal) < 0)
            {
                right = _planeRight;
                normal = _planeNormal;
            }
            else
            {
                // Flipping right together with the normal keeps up equal to normal × right, so the
                // basis keeps its handedness.
                right = -_planeRight;
                normal = -_planeNormal;
            }
        }


        public void RunDetection()
        {
            // A coarse pass first: at most 30 iterations, stopping once the translation moves less
            // than 0.001 per step.
            RunDetection(30, 0.001);

            switch (State)
            {
                // Processing (iteration cap reached or a failed step) gets no refinement; only a
                // converged pass is cropped and rerun with at most 100 iterations and a 0.00001
                // threshold.
                case CheckerBoardDetectorResult.Ok:
                case CheckerBoardDetectorResult.LowCorrespondence:

                    if (TryRefinePlane())
                        RunDetection(100, 0.00001);
                    break;
            }
        }

        /// <summary>
        /// takes away all points that are not checkerboard points (not within a box of 90% of the side length)
        /// and then computes a better fitting plane.
        /// </summary>
        private bool TryRefinePlane()
        {
            Point3D center = CheckerBoardCenter;
            Vector3D normal = _planeNormal;
            Vector3D xAxis = _planeRight;
            Vector3D yAxis = _planeUp;

            // A diagonal board is a square turned by 45°, so the crop box axes are turned the same
            // way to align with its edges.
            if (_isDiagonal)
            {
                xAxis = xAxis.RotateAbout(normal, Math.PI/2*0.5);
                yAxis = yAxis.RotateAbout(normal, Math.PI/2*0.5);
            }


            _scanPoints.RemoveAll(delegate(ScanPoint3D sp)
            {
                var w = new Vector3D(center, sp.Point);
                double px = Math.Abs(xAxis.DotProduct(w));
                double py = Math.Abs(yAxis.DotProduct(w));
                // A point is kept only if both its offsets from the center stay under 45% of the
                // side length; for a 0.2 side that is 0.09 along each axis.
                return Math.Max(px, py) >= 0.9*_sideLength/2;
            });

            if (_scanPoints.Count < MinPointCountRefined)
            {
                State = CheckerBoardDetectorResult.NotEnoughPoints;
                return false;
            }

            // The refit requires quality 4 instead of the initial 2, now that off-board points are
            // gone.
            if (!TryCompute3DPlane(_scanPoints, RequiredFinalPlaneQuality, out _planeCenter, out _planeNormal,
                out _planeUp, out _planeRight))
            {
                State = CheckerBoardDetectorResult.NotPlanar;
                return false;
            }

            // No histogram here, so the reflection statistics stay those of the full point set.
            var points2D = ProjectOntoPlane(_scanPoints, _planeCenter, _planeRight, _planeUp, null);
            IterativeClosestShape = new IterativeClosestShape2D(_shape, points2D, IcpShouldRotate);
            // Resetting the state is what lets the second RunDetection call pass its guard.
            State = CheckerBoardDetectorResult.DetectionNotStarted;
            return true;
        }

        public void RunDetection(int maxIterations, double translationConvergenceThreshold)
        {
            // At least 10 iterations are required.
            if (maxIterations < 10)
                throw new ArgumentOutOfRangeException(nameof(maxIterations), "maxIterations < 10");

            // Only a fresh matcher may run; a finished run throws, while a failure state returns
            // silently and leaves that state in place.
            switch (State)
            {
                case CheckerBoardDetectorResult.DetectionNotStarted:
                    break;
                case CheckerBoardDetectorResult.Ok:
                case CheckerBoardDetectorResult.Processing:
                case CheckerBoardDetectorResult.LowCorrespondence:
                    throw new InvalidOperationException("cannot run detection multiple times");
                default:
                    return;
            }

            Vector2D translationPrev = IterativeClosestShape.Translation;
            while (true)
            {
                // A failed step and the iteration cap both end in Processing, without a
                // correspondence check.
                if (!IterativeClosestShape.SingleStep())
                {
                    State = CheckerBoardDetectorResult.Processing;
                    return;
                }

                if (IterativeClosestShape.IterationCount >= maxIterations)
                {
                    State = CheckerBoardDetectorResult.Processing;
                    return;
                }

                Vector2D translationNext = IterativeClosestShape.Translation;
                double distance = translationNext.Distance(translationPrev);
                translationPrev = translationNext;

                // Converged once one step moves the translation less than the threshold; only then
                // is the result graded against MinimumCheckerBoardCorrespondence.
                if (distance < translationConvergenceThreshold)
                    break;
            }

            State = Correspondence < MinimumCheckerBoardCorrespondence
                ? CheckerBoardDetectorResult.LowCorrespondence
                : CheckerBoardDetectorResult.Ok;
        }

        private static bool TryCompute3DPlane(IList<ScanPoint3D> scanPoints, double requiredPlaneQuality,
            out Point3D center,
            out Vector3D norm, out Vector3D up, out Vector3D right)
        {
            // Fitting uses at most 1000 points; larger inputs go through Sampling.
            IList<Point3D> samples = scanPoints.Count > 1000
                ? Sampling(scanPoints, 1000)
                : scanPoints.Select(s => s.Point).ToList();

            Plane3D plane;
            double quality;
            if (!Plane3D.TryFitPlaneTo3DPoints(samples, out plane, out quality) || quality < requiredPlaneQuality)
            {
                center = Point3D.Undefined;
                norm = Vector3D.Undefined;
                up = Vector3D.Undefined;
                right = Vector3D.Undefined;
                return false;
            }

            center = plane.Point;
            norm = plane.NormalVector.Normalize();
            // When the normal is not near vertical, right is the horizontal direction Z × normal,
            // and up = normal × right leans toward +Z.
            if (Math.Abs(Vector3D.DotProduct(Vector3D.ZAxis, norm)) < 0.9)
            {
                right = Vector3D.CrossProduct(Vector3D.ZAxis, norm).Normalize();
                up = Vector3D.CrossProduct(norm, right).Normalize();
            }
            else
            {
                // A near-horizontal plane would make Z × normal almost zero, so the X axis seeds
                // the basis instead.
                up = Vector3D.CrossProduct(norm, Vector3D.XAxis).Normalize();
                right = Vector3D.CrossProduct(up, norm).Normalize();
            }

            return true;
        }

        private static IList<Point3D> Sampling(IList<ScanPoint3D> scanPoints, int n)
        {
            // Called only when the list is longer than n.
            if (scanPoints.Count <= n)
                throw new ArgumentException("cannot sample if list has less than n items");

            // The fixed seed makes repeated runs on the same input draw the same sample.
            var rnd = new Random(42);
            rnd.Shuffle(scanPoints);
            var result = new List<Point3D>(n);
            result.AddRange(scanPoints.Select(s => s.Point).Take(n));
            return result;
        }

        private static ScanPoint2D[] ProjectOntoPlane(IList<ScanPoint3D> scanPoints, Point3D center, Vector3D right,
            Vector3D up, Histogram<ushort> histogram)
        {
            // Each point's 2D coordinates are its offsets from the plane center along right and
            // up; its reflection is kept for the matcher.
            var points2D = new ScanPoint2D[scanPoints.Count];
            for (int i = 0; i < scanPoints.Count; i++)
            {
                var scanPoint = scanPoints[i];
                var u = new Vector3D(center, scanPoint.Point);
                double x = right.DotProduct(u);
                double y = up.DotProduct(u);
                points2D[i] = new ScanPoint2D(x, y, scanPoint.Reflection);

                histogram?.Add(scanPoint.Reflection);
            }


            return points2D;
        }


        private static bool TryGetFiftyPercentReflection(Histogram<ushort> histogram, out ushort low,
            out ushort threshold, out ushort high)
        {
            low = 0;
            threshold = 0;
            high = 0;


            // Fewer than 10 distinct bins are too few for quartiles to mean anything.
            if (histogram.BinCount < 10)
                return false;

            var data = histogram.GetCumulativeDensities();

            int state = 0;
            // The densities are walked in ascending order, and the first keys reaching 25%, 50%
            // and 75% become low, threshold and high.
            foreach (var pair in data.OrderBy(o => o.Value))
            {
                float density = pair.Value;
                if (state == 0 && density >= 0.25f)
                {
                    low = pair.Key;
                    state++;
                }
                else if (state == 1 && density >= 0.5f)
                {
                    threshold = pair.Key;
                    state++;
                }
                else if (state == 2 && density >= 0.75f)
                {
                    high = pair.Key;
                    break;
                }
            }

            // If the 75% mark is never reached, high stays 0 and the difference is negative, so
            // this check fails as well.
            if (high - low < MinimumDeltaContrast)
                return false;

            return true;
        }
    }


    public static class CheckerBoardDetectorResultExtensions
    {
        /// <summary>
        /// True exactly for the states in which CheckerBoardCenter returns a value instead of
        /// throwing.
        /// </summary>
        public static bool HasResult(this CheckerBoardDetectorResult value)
        {
            switch (value)
            {
                case CheckerBoardDetectorResult.Ok:
                case CheckerBoardDetectorResult.Processing:
                case CheckerBoardDetectorResult.LowCorrespondence:
                    return true;
                default:
                    return false;
            }
        }
    }
}
