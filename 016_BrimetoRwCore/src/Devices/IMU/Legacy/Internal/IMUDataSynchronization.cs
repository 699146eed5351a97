/*
 * Fits a rotation, an odometer scale and an offset that carry rail points measured by the IMU onto
 * the same points as known in the world frame. Each reference point gives its rail inner edge both
 * ways. Two points go through a direction-matching fit. More than two go through a least-squares
 * fit built on a singular value decomposition of the centered point sets. All methods are static,
 * keep no state and return their results through out parameters.
 */
using System;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.IMU.Legacy.Internal
{
    internal static class IMUDataSynchronization
    {
        /// <summary>
        /// Same as the overload below with no leveling data, so it also accepts exactly two
        /// reference points.
        /// </summary>
        public static void ComputeLinearCorrections(DistantReferencePoint[] referencePoints, out Matrix3D rotation, out double odoScale, out Vector3D offset)
        {
            ComputeLinearCorrections(referencePoints, null, out rotation, out odoScale, out offset);
        }

        /// <summary>
        /// Only exactly two points are handled here; any other count, including three or more,
        /// throws, so callers must call the N-point methods directly.
        /// </summary>
        public static void ComputeLinearCorrections(DistantReferencePoint[] referencePoints, LevelingData leveling, out Matrix3D rotation, out double odoScale, out Vector3D offset)
        {
            if (referencePoints.Length == 2)
            {
                ComputeLinear2PointCorrections(referencePoints[0], referencePoints[1], out rotation, out odoScale, out offset);
            }
            else
            {
                throw new ArgumentException("can ony compute linear corrections on two fix points");
            }
        }

        /// <summary>
        /// Fits from the single chord between the two left rail inner edges. The rotation turns the
        /// IMU chord's direction onto the world chord's, the scale is the ratio of their lengths,
        /// and the offset is taken from the start point. Example: a world chord of 250.5 m over an
        /// IMU chord of 250.0 m gives odoScale 1.002.
        /// </summary>
        private static void ComputeLinear2PointCorrections(DistantReferencePoint start, DistantReferencePoint end, out Matrix3D rotation, out double odoScale, out Vector3D offset)
        {
            // the world connection observed with GNSS
            var startOnWorld = start.GetWorldLeftRailInnerEdge();
            var endOnWorld = end.GetWorldLeftRailInnerEdge();
            var connectionOnWorld = new Vector3D(startOnWorld, endOnWorld);

            // the IMU connection observed with GNSS
            var startOnTrack = start.GetIMULeftRailInnerEdge();
            var endOnTrack = end.GetIMULeftRailInnerEdge();
            var connectionOnTrack = new Vector3D(startOnTrack, endOnTrack);
            var connectionOnTrackDist = connectionOnTrack.Length();

            rotation = GetRotationFromConnection(connectionOnTrack, connectionOnWorld);
            // Two IMU points at the same place give a zero-length chord, so the scale falls back
            // to 1 and distances stay unchanged.
            odoScale = connectionOnTrackDist > 0 ? connectionOnWorld.Length() / connectionOnTrackDist : 1;
            offset = start.GetTargetOffset();

        }

        /// <summary>
        /// Builds an orthonormal frame for each vector: the vector itself, its cross product with
        /// the global Z axis (a horizontal side axis), and the up axis completing both. Both frames
        /// order their axes the same way. Because each frame is orthonormal, its transpose is its
        /// inverse. So refRot times actRot transposed undoes the actual frame and applies the
        /// reference one, turning the actual direction onto the reference direction with the side
        /// axis kept horizontal.
        /// </summary>
        internal static Matrix3D GetRotationFromConnection(Vector3D actual, Vector3D reference)
        {
            var xAxisActualN = actual.Normalize();
            var yAxisActualN = Vector3D.CrossProduct(xAxisActualN, Vector3D.ZAxis).Normalize();
            var zAxisActualN = Vector3D.CrossProduct(yAxisActualN, xAxisActualN).Normalize();
            Matrix3D actRot = new Matrix3D(yAxisActualN, xAxisActualN, zAxisActualN);

            var xAxisRefN = reference.Normalize();
            var yAxisRefN = Vector3D.CrossProduct(xAxisRefN, Vector3D.ZAxis).Normalize();
            var zAxisRefN = Vector3D.CrossProduct(yAxisRefN, xAxisRefN).Normalize();
            Matrix3D refRot = new Matrix3D(yAxisRefN, xAxisRefN, zAxisRefN);

            return refRot * actRot.Transpose();
        }

        /// <summary>
        /// Least-squares fit over the left rail inner edges only. Both point sets are centered on
        /// their centroids and their cross-covariance is decomposed; rotation, scale and offset are
        /// then read from the factors. At least three points are required.
        /// </summary>
        public static void ComputeLinearNPointCorrectionsOld(DistantReferencePoint[] referencePoints, out Matrix3D rotation, out double odoScale, out Vector3D offset)
        {
            int N = referencePoints.Length;
            if (N <= 2)
            {
                throw new ArgumentException("not enough reference points n=" + N);
            }

            var actualCenter = new Point3D(0.0, 0.0, 0.0);
            var referenceCenter = new Point3D(0.0, 0.0, 0.0);
            for (int i = 0; i < N; i++)
            {
                var actual = referencePoints[i].GetIMULeftRailInnerEdge();
                var reference = referencePoints[i].GetWorldLeftRailInnerEdge();
                actualCenter += actual;
                referenceCenter += reference;
            }
            // Dividing the summed coordinates by N turns them into centroids; N is at least 3
            // here.
            actualCenter /= N;
            referenceCenter /= N;

            var actualListNp = new double[3, N];
            var referenceListNp = new double[3, N];

            double w = 0;
            for (int i = 0; i < N; i++)
            {
                var actual = referencePoints[i].GetIMULeftRailInnerEdge();
                var reference = referencePoints[i].GetWorldLeftRailInnerEdge();

                var actualRel = new Vector3D(actualCenter, actual);
                var referenceRel = new Vector3D(referenceCenter, reference);

                actualListNp[0, i] = actualRel.X;
                actualListNp[1, i] = actualRel.Y;
                actualListNp[2, i] = actualRel.Z;

                // w sums the squared distances of the actual points from their centroid and
                // becomes the denominator of the scale.
                w += actualRel.SquaredLength();

                referenceListNp[0, i] = referenceRel.X;
                referenceListNp[1, i] = referenceRel.Y;
                referenceListNp[2, i] = referenceRel.Z;
            }

            // Each centered point is one column, so the 3×N by N×3 product is the 3×3
            // cross-covariance of actual against reference.
            SVD svd = new SVD((new Matrix(actualListNp) * new Matrix(referenceListNp).Transpose()).ToArray());

            Matrix U = new Matrix(svd.U);
            Matrix VT = new Matrix(svd.V);

            // correctedVT starts as identity. Its last diagonal entry becomes the determinant of
            // the product of the two orthogonal factors, which is +1 or -1. A fit that would
            // mirror the points is therefore turned back into a proper rotation.
            var correctedVT = Matrix.Identity(VT.Columns, U.Columns);
            correctedVT[2, 2] = (U * VT.Transpose()).ToMatrix3D().Determinant();
            var correctedU = (VT * correctedVT * U.Transpose()).ToMatrix3D();

            rotation = correctedU;
            // The scale is the sum of the singular values, with the last one's sign flipped when a
            // reflection was corrected, divided by w. Example: singular values 9, 4 and 1, no
            // reflection and w of 14 give a scale of 1.
            odoScale = 1.0 / w * (Matrix.Diagonal(svd.W) * correctedVT).Trace();
            // The offset runs from the scaled, rotated actual centroid to the reference centroid,
            // both measured from the first point's IMU left rail edge, so it applies when rotation
            // and scale pivot about that point.
            offset = new Vector3D(odoScale * rotation * (actualCenter - referencePoints[0].GetIMULeftRailInnerEdge()), referenceCenter - referencePoints[0].GetIMULeftRailInnerEdge());
        }

        /// <summary>
        /// Same fit as the method above, but each reference point contributes both its left and its
        /// right rail inner edge, so the fit runs over 2N points. Left edges fill columns 0 to N-1
        /// and right edges columns N to 2N-1; for example, N = 3 gives six columns.
        /// </summary>
        public static void ComputeLinearNPointCorrections(DistantReferencePoint[] referencePoints, out Matrix3D rotation,
            out double odoScale, out Vector3D offset)
        {
            var N = referencePoints.Length;

            if (N <= 2)
                throw new ArgumentException("not enough reference points n=" + N);

            // compute the center of all refernica points
            var actualCenter = new Point3D(0, 0, 0);
            var referenceCenter = new Point3D(0, 0, 0);

            for (var i = 0; i < N; i++)
            {
                var actualLeft = referencePoints[i].GetIMULeftRailInnerEdge();
                var referenceLeft = referencePoints[i].GetWorldLeftRailInnerEdge();
                var actualRight = referencePoints[i].GetIMURightRailInnerEdge();
                var referenceRight = referencePoints[i].GetWorldRightRailInnerEdge();
                actualCenter += actualLeft + actualRight;
                referenceCenter += referenceLeft + referenceRight;
            }

            // Each reference point added two edges to the sums, hence the division by 2N.
            actualCenter /= 2 * N;
            referenceCenter /= 2 * N;

            // compute deviations from center
            var actualListNp = new double[3, 2 * N];
            var referenceListNp = new double[3, 2 * N];

            double w = 0;
            for (var i = 0; i < N; i++)
            {
                var actualLeft = referencePoints[i].GetIMULeftRailInnerEdge();
                var referenceLeft = referencePoints[i].GetWorldLeftRailInnerEdge();
                var actualRight = referencePoints[i].GetIMURightRailInnerEdge();
                var referenceRight = referencePoints[i].GetWorldRightRailInnerEdge();

                var actualRelL = new Vector3D(actualCenter, actualLeft);
                var referenceRelL = new Vector3D(referenceCenter, referenceLeft);

                var actualRelR = new Vector3D(actualCenter, actualRight);
                var referenceRelR = new Vector3D(referenceCenter, referenceRight);

                actualListNp[0, i] = actualRelL.X;
                actualListNp[0, i + N] = actualRelR.X;
                actualListNp[1, i] = actualRelL.Y;
                actualListNp[1, i + N] = actualRelR.Y;
                actualListNp[2, i] = actualRelL.Z;
                actualListNp[2, i + N] = actualRelR.Z;
                w += actualRelL.SquaredLength() + actualRelR.SquaredLength();

                referenceListNp[0, i] = referenceRelL.X;
                referenceListNp[0, i + N] = referenceRelR.X;
                referenceListNp[1, i] = referenceRelL.Y;
                referenceListNp[1, i + N] = referenceRelR.Y;
                referenceListNp[2, i] = referenceRelL.Z;
                referenceListNp[2, i + N] = referenceRelR.Z;
            }

            // compute singular value decomposition of actual measurements
            var svp = new SVD((new Matrix(actualListNp) * new Matrix(referenceListNp).Transpose()).ToArray());

            var U = new Matrix(svp.U);
            var VT = new Matrix(svp.V);
            // Same reflection correction and scale as the left-only method, with w now covering
            // both rails.
            var correctedVT = Matrix.Identity(VT.Columns, U.Columns);
            correctedVT[2, 2] = (U * VT.Transpose()).ToMatrix3D().Determinant();
            var correctedU = (VT * correctedVT * U.Transpose()).ToMatrix3D();
            rotation = correctedU;
            odoScale = 1.0 / w * (Matrix.Diagonal(svp.W) * correctedVT).Trace();
            // The offset is still taken relative to the first point's left IMU edge, not to the
            // two-rail centroid.
            offset = new Vector3D(odoScale * rotation * (actualCenter - referencePoints[0].GetIMULeftRailInnerEdge()),
                referenceCenter - referencePoints[0].GetIMULeftRailInnerEdge());
        }
    }
}
