/*
 * Performs the same weighted iterative alignment as the point-cloud matcher, but pairs each moved
 * source point with the closest point on an analytic shape. A subclass supplies that point through
 * GetClosestPointOnShape, in place of a stored reference cloud. Each step transforms the sources
 * by the current Rotation and Translation, asks the subclass for closest points and weights the
 * pairs. It then shifts Translation by the weighted centroid difference or, unless
 * RotationIsFixed, also solves a rotation from the singular value decomposition of the weighted
 * cross-covariance. Correspondence, the mean weight, drives convergence, and IterationCount keeps
 * growing across calls.
 */
using System;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.PatternMatching.Shape3D
{
    public abstract class IterativeClosestShape3D
    {
        #region Constructors and Parameters

        private readonly Point3D[] _sourcePoints;

        /// <summary>
        /// Must return the point on the shape nearest to the given, already moved source point. It
        /// is called once per source point in every step, and its result is both the match target
        /// and an input to the weighting function.
        /// </summary>
        protected abstract Point3D GetClosestPointOnShape(Point3D srcPoint);

        protected IterativeClosestShape3D(Point3D[] sourcePoints, Matrix3D rotationEstimate, Vector3D translationEstimate)
        {
            // Only the source set is checked here, since the reference geometry comes entirely
            // from the subclass.
            if (sourcePoints == null || sourcePoints.Length < 3)
            {
                throw new ArgumentException("not enough source points");
            }
            _sourcePoints = sourcePoints;
            if (rotationEstimate.IsUndefined || translationEstimate.IsUndefined)
            {
                throw new ArgumentException("Invalid rotation / translation estimates: " + rotationEstimate + ", " + translationEstimate);
            }
            Rotation = rotationEstimate;
            Translation = translationEstimate;
            // Gaussian sigma 0.007 is the default, so pairs more than a few multiples of 0.007
            // apart contribute almost nothing; callers can replace it through WeightingFunction.
            WeightingFunction = GaussianWeightingFunc(0.007);
        }

        #endregion

        #region Properties and Computed Fields

        public Func<Point3D, Point3D, double> WeightingFunction { get; set; }

        public int IterationCount { get; private set; }

        public double Correspondence { get; private set; }

        public Matrix3D Rotation { get; private set; }
        public bool RotationIsFixed { get; set; }

        public Vector3D Translation { get; private set; }

        #endregion

        #region ICP Iteration Logic

        public bool IterateUntilConverged(int maxIterations, double correspondenceDelta)
        {
            if (correspondenceDelta <= 0)
                throw new ArgumentException();
            if (maxIterations <= 1)
                throw new ArgumentException();
            // Resetting to zero makes the first step's gain its whole Correspondence. The loop
            // then continues while each step raises Correspondence by more than
            // correspondenceDelta and IterationCount is below maxIterations.
            Correspondence = 0;
            double deltaCorrespondence;
            do
            {
                var previousCorrespondence = Correspondence;
                if (!SingleStep())
                {
                    // A failed step stops the run with false and keeps the estimate from the
                    // previous step.
                    return false;
                }
                deltaCorrespondence = Correspondence - previousCorrespondence;
            } while (deltaCorrespondence > correspondenceDelta && IterationCount < maxIterations);
            return true;
        }

        public bool IterateFixed(int iterations)
        {
            if (iterations <= 1)
                throw new ArgumentException();
            for (var i = 0; i < iterations; i++)
            {
                if (!SingleStep())
                {
                    return false;
                }
            }
            return true;
        }

        public bool SingleStep()
        {
            double sumOfWeights;
            var matches = MatchClosestPoints(out sumOfWeights);
            // A total weight this small means no source point is near the shape, and the centroid
            // normalisation would divide by almost zero.
            if (sumOfWeights < 1e-10)
            {
                return false;
            }
            if (RotationIsFixed)
            {
                UpdateRigidTranslation(matches, sumOfWeights);
            }
            else
            {
                UpdateRigidMotion(matches, sumOfWeights);
            }
            return true;
        }

        internal Match3D[] MatchClosestPoints(out double sumOfWeights)
        {
            var srcLength = _sourcePoints.Length;
            var res = new Match3D[srcLength];
            sumOfWeights = 0;
            for (var i = 0; i < srcLength; i++)
            {
                // The subclass sees points already moved by the current estimate, so it never
                // needs to know Rotation or Translation.
                var srcPoint = Rotation * _sourcePoints[i] + Translation;
                var referencePoint = GetClosestPointOnShape(srcPoint);
                var weight = WeightingFunction(srcPoint, referencePoint);
                sumOfWeights += weight;
                res[i] = new Match3D(srcPoint, referencePoint, weight);
            }
            return res;
        }

        internal void UpdateRigidMotion(Match3D[] matches, double sumOfWeights)
        {
            // https://link.springer.com/content/pdf/10.1007%2FBFb0046951.pdf
            var centroidSrc = default(Point3D);
            var centroidReference = default(Point3D);
            var count = matches.Length;
            for (var i = 0; i < count; i++)
            {
                var match = matches[i];
                // Weights divided by their total give weighted centroids of the moved sources and
                // of their shape points.
                var weight = match.Weight / sumOfWeights;
                centroidSrc += match.Src * weight;
                centroidReference += match.Reference * weight;
            }
            var x11 = 0.0;
            var x12 = 0.0;
            var x13 = 0.0;

            var x21 = 0.0;
            var x22 = 0.0;
            var x23 = 0.0;

            var x31 = 0.0;
            var x32 = 0.0;
            var x33 = 0.0;

            for (var i = 0; i < count; i++)
            {
                var match = matches[i];
                var pi = match.Src - centroidSrc;
                var pf = match.Reference - centroidReference;
                var weight = match.Weight;
                x11 += pi.X * weight * pf.X; x12 += pi.X * weight * pf.Y; x13 += pi.X * weight * pf.Z;
                x21 += pi.Y * weight * pf.X; x22 += pi.Y * weight * pf.Y; x23 += pi.Y * weight * pf.Z;
                x31 += pi.Z * weight * pf.X; x32 += pi.Z * weight * pf.Y; x33 += pi.Z * weight * pf.Z;
            }

            // With H = U S Vᵀ as the weighted cross-covariance, the candidate step rotation is V
            // Uᵀ.
            var svd = new SVD(new[] { new[] { x11, x12, x13 }, new[] { x21, x22, x23 }, new[] { x31, x32, x33 } });
            var matV = new Matrix3D(svd.V);
            var matUT = new Matrix3D(svd.U).Transpose();
            var oldR = Rotation;
            var dr = matV * matUT;
            // A determinant below zero marks a reflection; negating V's last column keeps the step
            // a proper rotation.
            if (dr.Determinant() < 0.0)
            {
                dr = matV * InvertLastCol * matUT;
            }
            var translationDelta = centroidReference - dr * centroidSrc;
            Rotation = dr * oldR;
            Translation = dr * Translation + translationDelta;
            IterationCount++;
            // This is computed from the pairs found before this step's update.
            Correspondence = sumOfWeights / count;
        }

        private static readonly Matrix3D InvertLastCol = new Matrix3D(1, 0, 0, 0, 1, 0, 0, 0, -1);

        internal void UpdateRigidTranslation(Match3D[] matches, double sumOfWeights)
        {
            var centroidSrc = default(Point3D);
            var centroidReference = default(Point3D);
            var count = matches.Length;
            for (var i = 0; i < count; i++)
            {
                var match = matches[i];
                var weight = match.Weight / sumOfWeights;
                centroidSrc += match.Src * weight;
                centroidReference += match.Reference * weight;
            }
            // Only the centroid shift is applied; for example, a shape-point centroid of (0,0,1)
            // and a source centroid of (0,0,0.9) add (0,0,0.1) to Translation.
            var translationDelta = centroidReference - centroidSrc;
            Translation += translationDelta;
            IterationCount++;
            Correspondence = sumOfWeights / count;
        }

        #endregion

        #region Weighting Functions

        public static Func<Point3D, Point3D, double> LinearDistanceWeightingFunc(double maxDistance)
        {
            if (maxDistance <= 0.0)
            {
                throw new ArgumentOutOfRangeException();
            }
            // With maxDistance 0.02, pairs 0.005 and 0.03 apart weigh 0.75 and 0.
            return (p1, p2) => Math.Max(0.0, 1.0 - Point3D.Distance(p1, p2) / maxDistance);
        }

        public static Func<Point3D, Point3D, double> GaussianWeightingFunc(double sigma)
        {
            if (sigma <= 0.0)
            {
                throw new ArgumentOutOfRangeException();
            }
            return (p1, p2) => Math.Exp(-Point3D.SquaredDistance(p1, p2) / (sigma * sigma));
        }

        #endregion
    }
}
