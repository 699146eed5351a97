/*
 * Estimates transformations that carry source points onto target points. The weighted methods
 * average the pairs into weighted centroids, form a cross-product matrix of the centred points,
 * take its SVD and read off rotation, scale and offset, so that a target is about scale * rotation
 * * source + offset; the 2D variants use only X and Y. AdjustWeightWithInnerGeometry lowers or
 * zeroes the Weight of pairs whose mutual distances disagree between source and target, and those
 * weights then feed the centroids. Heights are handled by EstimateElevation and the
 * linear-elevation variant, EvaluateQuality rates the horizontal layout, and the
 * GetOptimalTransform methods fit an unweighted rotation and translation without scale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Regression.RigidBody;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.Regression.RigidBody
{
    public static class RigidBodyRegression
    {
        #region 3D
        public static void GetTransformation3D(IEnumerable<RigidBodyRotationPointDoublet> doublets, out Matrix3D rotation, out double scale, out Vector3D offset)
        {
            if (doublets == null)
                throw new ArgumentNullException("doublets");

            // Null entries are dropped here, so n counts only real pairs; at least three are
            // required.
            RigidBodyRotationPointDoublet[] points = doublets.Where(p => p != null).ToArray();
            int n = points.Length;

            if (n <= 2)
                throw new ArgumentException("not enough reference points n=" + n);

            Point3D center_of_gravity_x = new Point3D(0, 0, 0);
            Point3D center_of_gravity_y = new Point3D(0, 0, 0);

            for (int i = 0; i < n; i++)
            {
                Point3D x = points[i].SourcePoint;
                Point3D y = points[i].TargetPoint;

                center_of_gravity_x += points[i].Weight * x;
                center_of_gravity_y += points[i].Weight * y;
            }
            // The centroids are weight-averaged, so a pair with Weight 0 does not move them.
            double sumOfWeights = points.Sum(p => p.Weight);
            center_of_gravity_x /= sumOfWeights;
            center_of_gravity_y /= sumOfWeights;

            // inner_product_XY = X*Y.transpose()
            double[,] x_trans = new double[3, n];
            double[,] y_trans = new double[3, n];

            double sum_squaredXmXM = 0;

            for (int i = 0; i < n; i++)
            {
                Point3D x = points[i].SourcePoint;
                Point3D y = points[i].TargetPoint;

                // A Vector3D built from two points is the vector from the first to the second, so
                // these are the centred coordinates, each scaled by the pair's weight. Because
                // both sides are scaled, each pair contributes weight squared to the cross
                // products and to sum_squaredXmXM alike, which keeps the scale ratio below
                // consistent.
                Vector3D x_trans_buf = points[i].Weight * new Vector3D(center_of_gravity_x, x);
                Vector3D y_trans_buf = points[i].Weight * new Vector3D(center_of_gravity_y, y);

                x_trans[0, i] = x_trans_buf.X;
                x_trans[1, i] = x_trans_buf.Y;
                x_trans[2, i] = x_trans_buf.Z;

                sum_squaredXmXM += x_trans_buf.SquaredLength();

                y_trans[0, i] = y_trans_buf.X;
                y_trans[1, i] = y_trans_buf.Y;
                y_trans[2, i] = y_trans_buf.Z;
            }


            // inner_M is the 3x3 sum over all pairs of a centred source column times a centred
            // target row.
            Matrix inner_M = ((new Matrix(x_trans)) * ((new Matrix(y_trans)).Transpose()));


            // SVD (M=U*S*V.transpose)
            SVD svdM = new SVD(inner_M.ToArray());
            Matrix U = new Matrix(svdM.U);
            Matrix V = new Matrix(svdM.V);


            // Cor is the identity except for its last diagonal entry, which takes the sign of
            // det(U * V^T). When the best orthogonal fit would be a reflection, this flips the
            // axis of the smallest singular value, so the result is a proper rotation with
            // determinant +1.
            Matrix Cor = Matrix.Identity(V.Columns, U.Columns);
            Cor[2, 2] = (U * V.Transpose()).ToMatrix3D().Determinant();

            // inner_M is source times target transposed, so the rotation that maps source onto
            // target is V * Cor * U^T rather than U * Cor * V^T.
            rotation = (V * Cor * U.Transpose()).ToMatrix3D();


            // Scale is the sign-corrected sum of singular values divided by the weighted source
            // spread. Example: with targets exactly twice the sources and no rotation, the
            // singular values sum to 2 * sum_squaredXmXM, which gives scale 2.
            scale = 1.0 / sum_squaredXmXM * (Matrix.Diagonal(svdM.W) * Cor).Trace();



            // The offset is the vector from the scaled, rotated source centroid to the target
            // centroid, so the full transform maps the source centroid exactly onto the target
            // centroid.
            offset = new Vector3D((scale * rotation) * center_of_gravity_x, center_of_gravity_y);

        }
        #endregion

        /// <summary>
        /// The better a point connection is related to the inner geometry of the point cloud, the greater the weight is - this leads to a 
        /// robust registration result, because a point pair that produces a significant jump in the registration result will get a major 
        /// uncertainty and thus a very small weight for output signals of the Kalman filter. Analog to the quality check of GRADINT the servo 
        /// gradients are used for this methodology.
        /// </summary>
        public static void AdjustWeightWithInnerGeometry(IEnumerable<RigidBodyRotationPointDoublet> points)
        {
            if (points == null)
                throw new ArgumentNullException("points");

            // The array holds the caller's doublet objects, so the Weight changes below are
            // visible to the caller.
            IList<RigidBodyRotationPointDoublet> pointList = points.Where(p => p != null).ToArray();

            //----1. the number of the points is n. It will be n sub-matrixes.
            double[][] subErrorMatrixes = new double[pointList.Count][];
            List<double> allServoGradients = new List<double>();

            for (int i = 0; i < pointList.Count; i++)
            {
                // For point i, entry k is |source distance - target distance| / target distance
                // between points k and i, a relative distortion; the self entry is 0/0 = NaN and
                // is set to 0. Example: a source distance of 10.1 and a target distance of 10 give
                // 0.01.
                RigidBodyRotationPointDoublet doublet = pointList[i];

                //-------------the error dimension is 1xn because each point has n servo gradients; therefore they are n*n sub-matrixes. 
                subErrorMatrixes[i] =
                    pointList.Select(d =>
                        Math.Abs(new Vector3D(d.SourcePoint, doublet.SourcePoint).Length() - new Vector3D(d.TargetPoint, doublet.TargetPoint).Length()) /
                        new Vector3D(d.TargetPoint, doublet.TargetPoint).Length())
                             .Select(p => double.IsNaN(p) ? 0 : p)
                             .ToArray();
                // Only the entries after i are collected, so every pair enters the global list
                // once. The weight is then multiplied by 1 / (1 + 10000 * sum of squared
                // distortions) before any outlier test, and this holds even if the method returns
                // early. A sum of 0.0001 halves the weight, and a point with no distortion keeps
                // it.
                allServoGradients.AddRange(subErrorMatrixes[i].Skip(i + 1));

                //------------the servo index of current point is i, so get the sum of squares of its servo gradients without nan
                double weightIndex = subErrorMatrixes[i].Sum(p => p * p);
                //------------the adjusted weight should multiply the original weight 1
                doublet.Weight *= 1 / (1 + 10000 * weightIndex);
            }
            //----2.1 sorting and recording thr servo gradients
            allServoGradients = allServoGradients.OrderBy(p => p).ToList();

            //----2.2 if the gradient error is too small , do not handle the weight 
            if (allServoGradients.Count == 0 || allServoGradients.Last() < 0.0001)
                return;

            // Index Round(Count / 2.0) takes the middle of the sorted gradients, for example index
            // 3 of 6 values. This point is reached only when the largest gradient is at least
            // 0.0001.
            double median = allServoGradients[(int)Math.Round(allServoGradients.Count / 2.0)];
            var outlierIndexes = new List<int>();

            for (int i = 0; i < subErrorMatrixes.Length; i++)
            {
                //----2.3 if most servo gradients values of one point are more than 1.5 times of the median , this point is an outlier
                //--------First,select the gradient values; second, count the number of them which are > 1.5*median; third: if this amount > half the number of the points,it is an outlier.
                if (subErrorMatrixes[i].Select(p => p).Count(p => p > 1.5 * median) > pointList.Count() / 2)
                    outlierIndexes.Add(i);
            }

            // Outliers are zeroed only when at least three pairs remain outside the outlier list;
            // otherwise the weights stay as scaled in the first loop.
            if (pointList.Count - outlierIndexes.Count < 3)
                return;

            foreach (int outlierIndex in outlierIndexes)
                pointList[outlierIndex].Weight = 0;
        }

        /// <summary>
        /// Planar counterpart of GetTransformation3D: only X and Y of each point are used, and two
        /// pairs are the minimum.
        /// </summary>
        public static void GetTransformation2D(IEnumerable<RigidBodyRotationPointDoublet> doublets, out Matrix2D rotation, out double scale, out Vector2D offset)
        {
            if (doublets == null)
                throw new ArgumentNullException("doublets");

            RigidBodyRotationPointDoublet[] points = doublets.ToArray();
            Point2D[] input = points.Select(p => new Point2D(p.SourcePoint.X, p.SourcePoint.Y)).ToArray();
            Point2D[] output = points.Select(p => new Point2D(p.TargetPoint.X, p.TargetPoint.Y)).ToArray();
            int n = points.Length;

            if (n <= 1)
                throw new ArgumentException("not enough reference points n=" + n);

            Point2D center_of_gravity_x = new Point2D(0, 0);
            Point2D center_of_gravity_y = new Point2D(0, 0);

            for (int i = 0; i < n; i++)
            {
                Point2D x = input[i];
                Point2D y = output[i];

                center_of_gravity_x += points[i].Weight * x;
                center_of_gravity_y += points[i].Weight * y;
            }
            double sumOfWeights = points.Sum(p => p.Weight);
            center_of_gravity_x /= sumOfWeights;
            center_of_gravity_y /= sumOfWeights;

            // inner_product_XY = X*Y.transpose()
            double[,] x_trans = new double[2, n];
            double[,] y_trans = new double[2, n];

            double sum_squaredXmXM = 0;

            for (int i = 0; i < n; ++i)
            {
                Point2D x = input[i];
                Point2D y = output[i];

                Vector2D x_trans_buf = points[i].Weight * new Vector2D(center_of_gravity_x, x);
                Vector2D y_trans_buf = points[i].Weight * new Vector2D(center_of_gravity_y, y);

                x_trans[0, i] = x_trans_buf.X;
                x_trans[1, i] = x_trans_buf.Y;

                sum_squaredXmXM += x_trans_buf.SquaredLength();

                y_trans[0, i] = y_trans_buf.X;
                y_trans[1, i] = y_trans_buf.Y;
            }


            Matrix inner_M = ((new Matrix(x_trans)) * ((new Matrix(y_trans)).Transpose()));


            // SVD (M=U*S*V.transpose)
            SVD svdM = new SVD(inner_M.ToArray());
            var U = new Matrix(svdM.U);
            var V = new Matrix(svdM.V);


            // As in 3D, the last diagonal entry of cor carries det(U * V^T), which turns a
            // reflection into a proper rotation. Rotation, scale and offset then follow the same
            // formulas as in the 3D case.
            Matrix cor = Matrix.Identity(V.Columns, U.Columns);
            cor[1, 1] = (U * V.Transpose()).ToMatrix2D().Determinant();

            rotation = (V * cor * U.Transpose()).ToMatrix2D();


            scale = 1.0 / sum_squaredXmXM * (Matrix.Diagonal(svdM.W) * cor).Trace();



            offset = new Vector2D((scale * rotation) * center_of_gravity_x, center_of_gravity_y);

        }

        /// <summary>
        /// Returns a weighted mean of target Z minus source Z. Each pair's weight depends only on
        /// the horizontal distance of its source point from the origin, as minLength /
        /// length^weightExponent; the doublets' Weight property is not used.
        /// </summary>
        public static double EstimateElevation(RigidBodyRotationPointDoublet[] points, double minLength, int weightExponent)
        {
            if (points == null)
                throw new ArgumentNullException("points");

            double tot = 0;
            double totWeight = 0;

            foreach (RigidBodyRotationPointDoublet p in points)
            {
                double length = Math.Sqrt(p.SourcePoint.X * p.SourcePoint.X + p.SourcePoint.Y * p.SourcePoint.Y);
                double weight = minLength / Math.Pow(length, weightExponent);
                // The cap gives weight 1 to every point within distance minLength when the
                // exponent is 1. Example: with minLength 10 and exponent 1, a point at distance 20
                // gets 0.5 and one at distance 5 gets 1. A source point at the origin gives an
                // infinite ratio for positive minLength and exponent, and the cap turns that into
                // 1 as well.
                if (weight > 1.0) weight = 1.0;
                tot += weight * (p.TargetPoint.Z - p.SourcePoint.Z);
                totWeight += weight;
            }

            tot = tot / totWeight;

            return tot;
        }

        /// <summary>
        /// Converts each point to a Vector3D and delegates to the vector overload.
        /// </summary>
        public static double EvaluateQuality(Point3D[] pointSet)
        {
            return EvaluateQuality(pointSet.Select(p => (Vector3D)p).ToArray());
        }

        /// <summary>
        /// Fewer than three points score 0. Otherwise each point in turn becomes the origin of
        /// horizontal connection vectors to all points, with Z dropped. MaxQuality scores each such
        /// set, and the best score over all origins, divided by 10, is returned.
        /// </summary>
        public static double EvaluateQuality(Vector3D[] pointSet)
        {
            if (pointSet.Length < 3)
            {
                return 0;
            }

            double max = 0;
            for (int j = 0; j < pointSet.Length; j++)
            {
                // Vectors between points in the point set
                Vector2D[] connections = pointSet.Select(p => new Vector2D(p.X - pointSet[j].X, p.Y - pointSet[j].Y)).ToArray();
                max = Math.Max(max, MaxQuality(connections));
            }
            return max / 10;

        }

        /// <summary>
        /// For a single start point computing the maximum optimization possibility for position error
        /// treating +/- 90° metal surfaces and 180° metal surface jumps differently
        /// using no units, but a quality measure for an optimization
        /// </summary>
        private static double MaxQuality(Vector2D[] connections)
        {
            double quality = 0;

            for (int i = 0; i < connections.Length; ++i)
            {
                // A pair counts only when connection j is no longer than connection i and at most
                // 90 degrees away from it. The result is the largest perpendicular offset found,
                // or 0 if no pair yields a positive one.
                for (int j = 0; j < connections.Length; ++j)
                {
                    //compute the higher optimization potential
                    if ((connections[j].Length() <= connections[i].Length()) &&
                       (connections[j].InnerAngle(connections[i]) <= Math.PI / 2)
                       )
                    {
                        // e is connection i divided by its squared length, so (cj·ci) * e is the
                        // projection of connection j onto connection i, and potential is the
                        // length of the perpendicular remainder. Example: ci = (4, 0) and cj = (2,
                        // 3) give e = (0.25, 0), projection (2, 0) and potential 3.
                        Vector2D e = connections[i] * 1 / connections[i].SquaredLength();
                        double potential = (connections[j] - ((connections[j].DotProduct(connections[i])) * e)).Length();

                        if (potential > quality)
                            quality = potential;
                    }
                }

            }
            return quality;
        }
        /// <summary>
        /// Calculation of matrix with x-y rotation and offset and matrix with x-y-z rotation and offset with z move in elevationGradientDirection
        /// </summary>
        /// <param name="doublets">object with all points</param>
        /// <param name="elevationGradientDirection">Line on which offset value (z rotation) is computed</param>
        /// <param name="rotation">x-y-z rotation matrix</param>
        /// <param name="offset">x-y-z offset vector</param>
        public static void GetTransformation2DWithLinearElevation(IEnumerable<RigidBodyRotationPointDoublet> doublets, Line3D elevationGradientDirection, out Matrix3D rotation, out Vector3D offset)
        {
            if (doublets == null)
                throw new ArgumentNullException("doublets");

            if (elevationGradientDirection == null)
                throw new ArgumentNullException("elevationGradientDirection");

            RigidBodyRotationPointDoublet[] points = doublets.ToArray();
            int n = points.Length;

            if (n <= 1)
                throw new ArgumentException("not enough reference points n=" + n);

            Point3D center_of_gravity_x = new Point3D(0, 0, 0);
            Point3D center_of_gravity_y = new Point3D(0, 0, 0);

            double sumOfWeights = 0;

            for (int i = 0; i < n; ++i)
            {
                RigidBodyRotationPointDoublet point = points[i];
                center_of_gravity_x += point.Weight * point.SourcePoint;
                center_of_gravity_y += point.Weight * point.TargetPoint;
                sumOfWeights += point.Weight;
            }

            center_of_gravity_x /= sumOfWeights;
            center_of_gravity_y /= sumOfWeights;

            // Here the centred points in the sums are not weighted; the weights shape only the
            // centroids. num collects the cross products and denum the dot products of source and
            // target, and both are divided by the source spread den below.
            double num = 0;
            double denum = 0 * 0;
            double den = 0;

            for (int i = 0; i < n; ++i)
            {
                RigidBodyRotationPointDoublet point = points[i];
                Point3D p1 = point.SourcePoint - center_of_gravity_x;
                Point3D p2 = point.TargetPoint - center_of_gravity_y;

                double p1x = p1.X;
                double p1y = p1.Y;
                double p2x = p2.X;
                double p2y = p2.Y;


                num += p1x * p2y - p1y * p2x;
                denum += p1x * p2x + p1y * p2y;
                den += p1x * p1x + p1y * p1y;

            }

            denum /= den;
            num /= den;

            // Dividing by factor turns (denum, num) into a cosine and sine, so the shared division
            // by den cancels out. Example: targets that are the sources turned by 90 degrees give
            // denum 0 and num equal to den, hence cosine 0 and sine 1.
            double factor = Math.Sqrt(denum * denum + num * num);

            var rot = new Matrix2D(denum / factor, -num / factor, num / factor, denum / factor);
            // This first estimate leaves Z unchanged; its offset serves only to let
            // CreateHeightErrorRegression map targets back into source coordinates.
            rotation = new Matrix3D(rot.M11, rot.M12, 0, rot.M21, rot.M22, 0, 0, 0, 1d);
            offset = new Vector3D(rotation * center_of_gravity_x, center_of_gravity_y);

            // The regression slope, which is the height error per unit of horizontal distance
            // along the line, times the horizontal unit direction gives the planar gradient (a, b)
            // of the height error.
            Vector2D m = CreateHeightErrorRegression(points, rotation, offset, elevationGradientDirection).Slope * elevationGradientDirection.Direction.ToVector2D().Normalize();

            double a = m.X;
            double b = m.Y;
            double c = -a;
            double d = -b;
            // a and b fill the third row and their negatives the third column. f is the value that
            // makes the full 3x3 determinant exactly 1, given the planar rotation, (a, b) and (c,
            // d).
            double f = (1 - rot.M12 * d * a - c * rot.M21 * b + c * rot.M22 * a + rot.M11 * d * b) / (rot.M11 * rot.M22 - rot.M12 * rot.M21);

            rotation = new Matrix3D(rot.M11, rot.M12, c, rot.M21, rot.M22, d, a, b, f);
            // The offset is recomputed with the final matrix so that the source centroid still
            // maps onto the target centroid.
            offset = new Vector3D(rotation * center_of_gravity_x, center_of_gravity_y);
        }

        private static LinearRegression CreateHeightErrorRegression(IList<RigidBodyRotationPointDoublet> points, Matrix3D r, Vector3D t, Line3D elevationGradientSrcDirection)
        {
            // Builds the samples for a one-dimensional fit. X is the signed distance of each
            // source point along the horizontal direction of the line, measured from the line's
            // point. Y is the pair's weight times the height of the back-mapped target above its
            // source.
            var start = elevationGradientSrcDirection.Point;
            var dir = elevationGradientSrcDirection.Direction;
            dir = new Vector3D(dir.X, dir.Y, 0).Normalize();

            double[] X = new double[points.Count];
            double[] Y = new double[points.Count];

            for (int i = 0; i < points.Count; i++)
            {
                var p = points[i];
                Point3D ps = p.SourcePoint;
                // The transpose serves as the inverse, which holds because r is the orthonormal
                // planar rotation built just before this call.
                Point3D pt = r.Transpose() * (p.TargetPoint - t);
                X[i] = Vector3D.DotProduct(new Vector3D(start, ps), dir);
                Y[i] = p.Weight * (pt.Z - ps.Z);
            }

            return new LinearRegression(X, Y);
        }
        /// <summary>
        /// http://igl.ethz.ch/projects/ARAP/svd_rot.pdf
        /// https://stackoverflow.com/questions/25067127/optimal-3d-transformation-matrix-between-two-sets-of-3d-points
        /// https://cs.stackexchange.com/questions/74020/finding-non-unitary-scale-of-rotation-matrix-with-translation
        /// </summary>
        public static AffineTransform3D GetOptimalTransform3D(IList<Point3D> sourcePoints, IList<Point3D> targetPoints)
        {
            if (sourcePoints == null || targetPoints == null)
                throw new ArgumentNullException("sourcePoints");

            int n = sourcePoints.Count;
            if (n == 0 || targetPoints.Count != n)
                throw new ArgumentException(n.ToString());

            Point3D sourceCM = default(Point3D);
            Point3D targetCM = default(Point3D);
            for (int i = 0; i < n; i++)
            {
                // Each point is divided by n while summing, which gives unweighted centroids.
                sourceCM += sourcePoints[i] / n;
                targetCM += targetPoints[i] / n;
            }


            Matrix3D covMat = default(Matrix3D);
            for (int i = 0; i < n; i++)
            {
                Point3D sourcePoint = sourcePoints[i] - sourceCM;
                Point3D targetPoint = targetPoints[i] - targetCM;

                // Each term is the outer product of the centred target (rows) with the centred
                // source (columns), the reverse order of GetTransformation3D, which is why the
                // rotation below is U * Cor * V^T.
                covMat += new Matrix3D(targetPoint.X * sourcePoint.X, targetPoint.X * sourcePoint.Y, targetPoint.X * sourcePoint.Z,
                                        targetPoint.Y * sourcePoint.X, targetPoint.Y * sourcePoint.Y, targetPoint.Y * sourcePoint.Z,
                                        targetPoint.Z * sourcePoint.X, targetPoint.Z * sourcePoint.Y, targetPoint.Z * sourcePoint.Z);
            }

            SVD svdM = new SVD(covMat);
            Matrix3D U = new Matrix3D(svdM.U);
            Matrix3D V = new Matrix3D(svdM.V);

            // The last diagonal entry is det(U) * det(V), which equals det(U * V^T); a value of -1
            // turns a reflection into a proper rotation.
            Matrix3D Cor = new Matrix3D(1, 0, 0,
                                        0, 1, 0,
                                        0, 0, U.Determinant() * V.Determinant());

            Matrix3D R = U * Cor * V.Transpose();
            Vector3D t = new Vector3D(R * sourceCM, targetCM);

            // No scale is estimated here, so targets are modelled as R * source + t.
            return new AffineTransform3D(R, t);

        }

        public static void GetOptimalTransform2D(IList<Point2D> sourcePoints, IList<Point2D> targetPoints, out Matrix2D rotation, out Vector2D translation)
        {
            if (sourcePoints == null || targetPoints == null)
                throw new ArgumentNullException("sourcePoints");

            int n = sourcePoints.Count;
            if (n == 0 || targetPoints.Count != n)
                throw new ArgumentException(n.ToString());

            Point2D sourceCM = default(Point2D);
            Point2D targetCM = default(Point2D);
            for (int i = 0; i < n; i++)
            {
                sourceCM += sourcePoints[i] / n;
                targetCM += targetPoints[i] / n;
            }


            Matrix2D covMat = default(Matrix2D);
            for (int i = 0; i < n; i++)
            {
                Point2D sourcePoint = sourcePoints[i] - sourceCM;
                Point2D targetPoint = targetPoints[i] - targetCM;

                covMat += new Matrix2D(targetPoint.X * sourcePoint.X, targetPoint.X * sourcePoint.Y,
                                        targetPoint.Y * sourcePoint.X, targetPoint.Y * sourcePoint.Y);
            }

            // Same construction as the 3D version, in the plane: centroids, target-by-source
            // products, a sign correction on the last diagonal entry, and no scale.
            SVD svdM = new SVD(covMat.ToArray());
            Matrix2D U = new Matrix2D(svdM.U);
            Matrix2D V = new Matrix2D(svdM.V);

            Matrix2D Cor = new Matrix2D(1, 0,
                                        0, U.Determinant() * V.Determinant());

            rotation = U * Cor * V.Transpose();
            translation = new Vector2D(rotation * sourceCM, targetCM);

        }
    }
}
