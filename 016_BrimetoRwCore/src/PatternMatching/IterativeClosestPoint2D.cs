/*
 * Aligns a set of 2D source points to reference points by iterative closest point. The reference
 * points go into a KD tree once. Each step transforms the sources with the current Rotation and
 * Translation, pairs each with its nearest reference point, and weights each pair with
 * WeightingFunction, a Gaussian with sigma 0.007 by default. It then updates the rotation and
 * translation from weighted centroids and an SVD of the weighted cross-covariance, or only the
 * translation when RotationIsFixed is set. Correspondence, the mean weight, drives the convergence
 * test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Trees;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.PatternMatching
{
    /// <summary>
    /// Implements 2D rigid (affine) ICP using SVD
    /// </summary>
    public class IterativeClosestPoint2D
    {
        /// <summary>
        /// diag(1, -1): placed between V and U-transposed, it flips one axis so that a reflection
        /// result becomes a proper rotation.
        /// </summary>
        private static readonly Matrix2D InvertLastCol = new Matrix2D(1, 0, 0, -1);

        private readonly Point2D[] _sourcePoints;

        private readonly BalancedKdTree<Point2D> _referenceKdTree;

        public IterativeClosestPoint2D(Point2D[] sourcePoints, IEnumerable<Point2D> referencePoints, Matrix2D rotationEstimate, Vector2D translationEstimate)
        {
            // Three points is the minimum the constructor accepts for both sets.
            if (sourcePoints == null || sourcePoints.Length < 3)
            {
                throw new ArgumentException("not enough source points");
            }

            _sourcePoints = sourcePoints;
            // The reference points are enumerated once into tree nodes whose payload is the point
            // itself; a null sequence makes Select throw ArgumentNullException.
            var referenceTrees = referencePoints.Select(p => new NodeData<Point2D>(p.ToArray(), p)).ToArray();
            if (referenceTrees.Length < 3)
            {
                throw new ArgumentException("not enough reference points");
            }

            if (rotationEstimate.IsUndefined || translationEstimate.IsUndefined)
            {
                throw new ArgumentException("Invalid rotation / translation estimates: " + rotationEstimate + ", " + translationEstimate);
            }

            _referenceKdTree = new BalancedKdTree<Point2D>(referenceTrees, 2);

            Rotation = rotationEstimate;
            Translation = translationEstimate;

            // The default weighting gives 1 for an exact match and falls off with distance; see
            // GaussianWeightingFunc.
            WeightingFunction = GaussianWeightingFunc(0.007);
        }

        /// <summary>
        /// Gets or sets a function that defines the weighting of points matches, must return a normalized value
        /// Function parameters are the 2 points (first = Src, second = reference), output must be a value in <see cref="double"/> type
        /// </summary>
        /// <returns>Weight</returns>
        public Func<Point2D,Point2D,double> WeightingFunction { get; set; }

        /// <summary>
        /// Gets the number of iterations that were performed
        /// </summary>
        public int IterationCount { get; private set; }

        /// <summary>
        /// Gets the correspondence value of the iteration
        /// </summary>
        public double Correspondence { get; private set; }

        public Matrix2D Rotation { get; private set; }

        /// <summary>
        /// Set to true if rotation should be fixed and only the translation be considered
        /// </summary>
        public bool RotationIsFixed { get; set; }

        public Vector2D Translation { get; private set; }

        /// <summary>
        /// Returns false if a step finds almost no weight, leaving the transform from earlier
        /// steps; returns true both on convergence and when the iteration limit is reached.
        /// </summary>
        public bool IterateUntilConverged(int maxIterations, double correspondenceDelta)
        {
            if (correspondenceDelta <= 0)
            {
                throw new ArgumentException();
            }
            // At least 2 iterations are required.
            if (maxIterations <= 1)
            {
                throw new ArgumentException();
            }

            // Resetting to 0 makes the first delta equal to the first step's full correspondence.
            // IterationCount is not reset, so the limit counts steps from earlier calls too.
            Correspondence = 0;
            double delta;

            do
            {
                double prevCorrespondence = Correspondence;
                if (!SingleStep())
                {
                    return false;
                }
                // A drop in correspondence gives a negative delta, which also ends the loop.
                delta = Correspondence - prevCorrespondence;
            }
            while (delta > correspondenceDelta && IterationCount < maxIterations);

            return true;
        }

        public bool IterateFixed(int iterations)
        {
            if (iterations <= 1)
            {
                throw new ArgumentException();
            }

            // Runs exactly the requested number of steps unless one of them finds almost no
            // weight.
            for (int i = 0; i < iterations; i++)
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
            double w;
            Match2D[] matches = MatchClosestPoints(out w);
            // When almost no pair carries weight, the normalized weights would divide by nearly
            // zero, so the step stops and the transform is left unchanged.
            if (w < 1e-10)
            {
                // all weights are zero?!
                return false;
            }

            // Both update paths increment IterationCount and recompute Correspondence.
            if (!RotationIsFixed)
            {
                this.UpdateRigidMotion(matches, w);
            }
            else
            {
                this.UpdateRigidTranslation(matches, w);
            }

            return true;
        }

        /// <summary>
        /// The matches hold the transformed source points, not the originals, so the update
        /// computes an increment relative to the current transform.
        /// </summary>
        internal Match2D[] MatchClosestPoints(out double sumOfWeights)
        {
            int count = _sourcePoints.Length;
            var matches = new Match2D[count];

            // re-assign the points using new rotation and translation
            sumOfWeights = 0;
            for (int i = 0; i < count; i++)
            {
                // Applies the current estimate: rotate first, then translate.
                var p1 = Rotation * _sourcePoints[i] + Translation;
                var p2 = _referenceKdTree.NearestNeighbor(p1.ToArray());

                // The weight is computed on the transformed point, so a pair's weight changes as
                // the estimate improves.
                double weight = WeightingFunction.Invoke(p1, p2);
                sumOfWeights += weight;
                matches[i] = new Match2D(p1, p2, weight);
            }

            return matches;
        }

        internal void UpdateRigidMotion(Match2D[] matches, double sumOfWeights)
        {
            Point2D srcCenterOfMass = new Point2D();
            Point2D refCenterOfMass = new Point2D();

            int count = matches.Length;

            for (int i = 0; i < count; i++)
            {
                var m = matches[i];
                // Normalized weights sum to 1, so the centroids are weighted averages.
                double normalizedWeight = m.Weight / sumOfWeights;
                srcCenterOfMass += m.Src * normalizedWeight;
                refCenterOfMass += m.Reference * normalizedWeight;
            }

            double covPP = 0;
            double covPQ = 0;
            double covQP = 0;
            double covQQ = 0;

            for (int i = 0; i < count; i++)
            {
                var m = matches[i];
                var sx = m.Src - srcCenterOfMass;
                var sn = m.Reference - refCenterOfMass;
                double weight = m.Weight;

                // Raw rather than normalized weights are used here; this scales the matrix
                // uniformly, which does not change its singular vectors or the rotation taken from
                // them.
                covPP += sx.X * weight * sn.X;
                covPQ += sx.X * weight * sn.Y;
                covQP += sx.Y * weight * sn.X;
                covQQ += sx.Y * weight * sn.Y;
            }

            var svd = new SVD(new[] { new[] { covPP, covPQ }, new[] { covQP, covQQ } });

            var R = new Matrix2D(svd.V);
            var RT = new Matrix2D(svd.U).Transpose();

            // V times U-transposed is the least-squares rotation that maps the centered source
            // points onto the centered reference points.
            var RR = R*RT;

            // A negative determinant means the product is a reflection; inserting InvertLastCol
            // turns it into a rotation with determinant +1.
            if (RR.Determinant() < 0)
            {
                RR = R*InvertLastCol*RT;
            }
            // The translation that moves the rotated source centroid onto the reference centroid.
            var dT = refCenterOfMass - RR*srcCenterOfMass;

            // The increment is applied after the current transform: RR premultiplies Rotation and
            // rotates Translation before dT is added.
            Rotation = RR * Rotation;
            Translation = RR * Translation + dT;

            IterationCount++;
            // Mean weight per source point; for example 100 points with weights summing to 85 give
            // 0.85.
            this.Correspondence = sumOfWeights / count;
        }

        /// <summary>
        /// source points are first transformed, then a matching a match is acquired
        /// </summary>
        internal void UpdateRigidTranslation(Match2D[] matches, double sumOfWeights)
        {
            // Same weighted centroids as UpdateRigidMotion; no covariance is needed because the
            // rotation does not change.
            Point2D srcCenterOfMass = new Point2D();
            Point2D refCenterOfMass = new Point2D();

            int count = matches.Length;

            for (int i = 0; i < count; i++)
            {
                var m = matches[i];
                double normalizedWeight = m.Weight / sumOfWeights;
                srcCenterOfMass += m.Src * normalizedWeight;
                refCenterOfMass += m.Reference * normalizedWeight;
            }

            // Moves the weighted source centroid onto the weighted reference centroid.
            var dT = refCenterOfMass - srcCenterOfMass;
            this.Translation += dT;

            IterationCount++;
            this.Correspondence = sumOfWeights / count;
        }

        /// <summary>
        /// Calculate the weight of a match (m,p) using 1.0 - distance(m,p) / maxDistance as function
        /// </summary>
        /// <param name="maxDistance">Euclidean distance beyond which the weight will be set to 0, in meters.</param>
        /// <returns></returns>
        public static Func<Point2D, Point2D, double> LinearDistanceWeightingFunc(double maxDistance)
        {
            if (maxDistance <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            // Example: with maxDistance 0.01, a pair 0.004 apart weighs 0.6, and any pair 0.01 or
            // more apart weighs 0.
            return (p1, p2) => Math.Max(0, 1.0 - Point2D.Distance(p1, p2) / maxDistance);
        }

        /// <summary>
        /// Calculate the weight of a match (m,p) using a gaussian function 'exp(-sqrd(dist(m,p)) / sigma^2)'
        /// </summary>
        /// <param name="sigma"></param>
        /// <returns></returns>
        public static Func<Point2D, Point2D, double> GaussianWeightingFunc(double sigma)
        {
            if (sigma <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            // There is no factor of 2 in the denominator; with sigma 0.007, a pair 0.007 apart
            // weighs exp(-1), about 0.37, and an exact match weighs 1.
            return (p1, p2) => Math.Exp(-Point2D.SquaredDistance(p1, p2) / (sigma * sigma));
        }
    }
}
