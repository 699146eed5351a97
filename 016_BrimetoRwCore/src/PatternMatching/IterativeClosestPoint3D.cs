/*
 * Estimates the rigid motion that carries a measured point set onto a reference cloud by
 * iterating. Each step moves every source point by the current Rotation and Translation, pairs it
 * with its nearest reference point from a kd-tree, and weights the pair by distance. It then
 * solves for a correction from the weighted pairs. With RotationIsFixed set, only the translation
 * is corrected, from the weighted centroids; otherwise a rotation also comes from the singular
 * value decomposition of a weighted cross-covariance matrix. Correspondence, the mean pair weight,
 * measures convergence, and IterationCount accumulates across all calls on one instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Trees;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.PatternMatching
{
    public class IterativeClosestPoint3D
    {
        #region Constructors and Parameters

        private readonly Point3D[] _sourcePoints;
        /// <summary>
        /// Built once from the reference points, with each point's coordinates as its
        /// three-dimensional key; every step queries it and nothing changes it afterwards.
        /// </summary>
        private readonly BalancedKdTree<Point3D> _referenceKdTree;

        public IterativeClosestPoint3D(Point3D[] sourcePoints, IEnumerable<Point3D> referencePoints, Matrix3D rotationEstimate, Vector3D translationEstimate)
        {
            // Fewer than three points cannot fix a rotation in space, so both sets are checked
            // before the tree is built.
            if (sourcePoints == null || sourcePoints.Length < 3)
            {
                throw new ArgumentException("not enough source points");
            }
            _sourcePoints = sourcePoints;
            var referenceData = referencePoints.Select(p => new NodeData<Point3D>(p.ToArray(), p)).ToArray();
            if (referenceData.Length < 3)
            {
                throw new ArgumentException("not enough reference points");
            }
            if (rotationEstimate.IsUndefined || translationEstimate.IsUndefined)
            {
                throw new ArgumentException("Invalid rotation / translation estimates: " + rotationEstimate + ", " + translationEstimate);
            }
            _referenceKdTree = new BalancedKdTree<Point3D>(referenceData, 3);
            Rotation = rotationEstimate;
            Translation = translationEstimate;
            // Gaussian weighting with sigma 0.007 is the default: a pair 0.007 apart weighs
            // exp(-1) ≈ 0.37 and one 0.014 apart weighs exp(-4) ≈ 0.018, so only pairs already
            // close count. Assign WeightingFunction before iterating for a wider capture range.
            WeightingFunction = GaussianWeightingFunc(0.007);
        }

        #endregion

        #region Properties and Computed Fields

        public Func<Point3D, Point3D, double> WeightingFunction { get; set; }

        public int IterationCount { get; private set; }

        /// <summary>
        /// Mean weight of the pairs from the last step; with both supplied weighting functions it
        /// lies between 0 and 1, and higher means a closer fit.
        /// </summary>
        public double Correspondence { get; private set; }

        public Matrix3D Rotation { get; private set; }
        /// <summary>
        /// When true, SingleStep updates only Translation and leaves Rotation at its estimate.
        /// </summary>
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
            // Starting from zero makes the first step's gain equal to its whole Correspondence, so
            // a second step runs whenever that first value exceeds correspondenceDelta.
            Correspondence = 0;
            double deltaCorrespondence;
            do
            {
                var previousCorrespondence = Correspondence;
                if (!SingleStep())
                {
                    // A step with no usable pairs leaves Rotation and Translation as they were and
                    // ends the run with false.
                    return false;
                }
                // The loop stops when the gain falls to the threshold or below, which includes a
                // drop in Correspondence, or once IterationCount reaches maxIterations.
                // IterationCount is never reset, so steps from earlier calls count toward that
                // cap. Example with delta 0.02: values 0.40, 0.55 and 0.56 give gains 0.40, 0.15
                // and 0.01, so the loop stops after the third step.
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
            // A near-zero total weight means every moved source point is beyond the weighting
            // function's reach; the centroid normalisation in the updates divides by this total,
            // so the step is refused instead.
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
                // Pairs are formed from the moved source points, so the updates compute a
                // correction relative to the current estimate rather than a transform from
                // scratch.
                var srcPoint = Rotation * _sourcePoints[i] + Translation;
                var referencePoint = _referenceKdTree.NearestNeighbor(srcPoint.ToArray());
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
                // Dividing by the total weight turns these sums into weighted centroids; a pair
                // with weight 0 pulls on neither of them.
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
                // Raw weights are enough here, because scaling the matrix by a positive factor
                // changes only its singular values, not the U and V that give the rotation.
                var weight = match.Weight;
                x11 += pi.X * weight * pf.X; x12 += pi.X * weight * pf.Y; x13 += pi.X * weight * pf.Z;
                x21 += pi.Y * weight * pf.X; x22 += pi.Y * weight * pf.Y; x23 += pi.Y * weight * pf.Z;
                x31 += pi.Z * weight * pf.X; x32 += pi.Z * weight * pf.Y; x33 += pi.Z * weight * pf.Z;
            }

            // The matrix is the weighted cross-covariance of the source and reference offsets from
            // their centroids; with its decomposition U S Vᵀ, V Uᵀ is the rotation that best maps
            // the source offsets onto the reference offsets.
            var svd = new SVD(new[] { new[] { x11, x12, x13 }, new[] { x21, x22, x23 }, new[] { x31, x32, x33 } });
            var matV = new Matrix3D(svd.V);
            var matUT = new Matrix3D(svd.U).Transpose();
            var oldR = Rotation;
            var dr = matV * matUT;
            // A negative determinant means V Uᵀ is a reflection, not a rotation; negating the last
            // column of V turns it back into a proper rotation.
            if (dr.Determinant() < 0.0)
            {
                dr = matV * InvertLastCol * matUT;
            }
            // The step translation moves the rotated source centroid onto the reference centroid.
            var translationDelta = centroidReference - dr * centroidSrc;
            Rotation = dr * oldR;
            Translation = dr * Translation + translationDelta;
            IterationCount++;
            // This is recorded after the update but measured on the pairs from before it, so it
            // describes how well the previous estimate fitted.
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
            // With rotation held, the correction is just the shift between the two weighted
            // centroids; for example, centroids (1,0,0) and (1.2,0,0) add (0.2,0,0) to
            // Translation.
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
            // Weight falls linearly from 1 at zero distance to 0 at maxDistance and stays 0 beyond
            // it; with maxDistance 0.01, a pair 0.004 apart weighs 0.6.
            return (p1, p2) => Math.Max(0.0, 1.0 - Point3D.Distance(p1, p2) / maxDistance);
        }

        public static Func<Point3D, Point3D, double> GaussianWeightingFunc(double sigma)
        {
            if (sigma <= 0.0)
            {
                throw new ArgumentOutOfRangeException();
            }
            // Working on the squared distance avoids a square root for each pair.
            return (p1, p2) => Math.Exp(-Point3D.SquaredDistance(p1, p2) / (sigma * sigma));
        }

        #endregion
    }

    #region Support Classes

    /// <summary>
    /// Pairs a 2D source point with its matched point and weight, in the same layout as Match3D.
    /// </summary>
    internal readonly struct Match2D
    {
        public readonly Point2D Src;
        public readonly Point2D Reference;
        public readonly double Weight;

        public Match2D(Point2D src, Point2D reference, double weight)
        {
            Src = src;
            Reference = reference;
            Weight = weight;
        }

        public override string ToString()
        {
            // The printed offset is the vector from Src to Reference. Numbers use the invariant
            // culture with a sign and three decimals, so output does not depend on locale; the
            // weight is printed with no decimals.
            var delta = new Vector2D(Src, Reference);
            return string.Format(System.Globalization.NumberFormatInfo.InvariantInfo,
                "[{0:+0.000;-0.000} {1:+0.000;-0.000}] + [{2:+0.000;-0.000} {3:+0.000;-0.000}] w={4:F0}",
                Src.X, Src.Y, delta.X, delta.Y, Weight);
        }
    }

    internal readonly struct Match3D
    {
        public readonly Point3D Src;
        public readonly Point3D Reference;
        public readonly double Weight;

        public Match3D(Point3D src, Point3D reference, double weight)
        {
            Src = src;
            Reference = reference;
            Weight = weight;
        }

        public override string ToString()
        {
            var delta = new Vector3D(Src, Reference);
            return string.Format(System.Globalization.NumberFormatInfo.InvariantInfo,
                "[{0:+0.000;-0.000} {1:+0.000;-0.000} {2:+0.000;-0.000}] + [{3:+0.000;-0.000} {4:+0.000;-0.000} {5:+0.000;-0.000}] w={6:F0}",
                Src.X, Src.Y, Src.Z, delta.X, delta.Y, delta.Z, Weight);
        }
    }

    #endregion
}
