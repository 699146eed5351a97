/*
 * Represents an immutable 3x3 matrix as nine row-major fields, the 3D sister of Matrix2D. Rotate
 * builds counter-clockwise (right-hand rule) rotations about an axis; RotateIntrinsic3D and
 * RotateExtrinsic3D compose three axis rotations in the order a RotationConvention names.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.VectorMath
{
    /// <summary>
    /// Order of the axes of three successive rotations (Tait-Bryan angles)
    /// </summary>
    public enum RotationConvention
    {
        XYZ,
        XZY,
        YXZ,
        YZX,
        ZXY,
        ZYX,
    }

    /// <summary>
    /// Short matrix type (3x3)
    /// </summary>
    [Serializable]
    public readonly struct Matrix3D : IEquatable<Matrix3D>
    {
        public readonly double M11, M12, M13;
        public readonly double M21, M22, M23;
        public readonly double M31, M32, M33;

        public static readonly Matrix3D Identity = new Matrix3D(1, 0, 0, 0, 1, 0, 0, 0, 1);

        public static readonly Matrix3D Undefined = new Matrix3D(double.NaN, double.NaN, double.NaN,
            double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN);

        #region Construction
        public Matrix3D(double m11, double m12, double m13, double m21, double m22, double m23, double m31, double m32, double m33)
        {
            M11 = m11; M12 = m12; M13 = m13;
            M21 = m21; M22 = m22; M23 = m23;
            M31 = m31; M32 = m32; M33 = m33;
        }

        /// <summary>
        /// Initialize from a row major jagged array
        /// </summary>
        public Matrix3D(double[][] array)
        {
            if (array.Length != 3 || array[0].Length != 3 || array[1].Length != 3 || array[2].Length != 3)
                throw new ArgumentException("invalid array length");
            M11 = array[0][0]; M12 = array[0][1]; M13 = array[0][2];
            M21 = array[1][0]; M22 = array[1][1]; M23 = array[1][2];
            M31 = array[2][0]; M32 = array[2][1]; M33 = array[2][2];
        }

        /// <summary>
        /// Initialize from a 2D array, first index is the row
        /// </summary>
        public Matrix3D(double[,] array)
        {
            if (array.GetLength(0) != 3 || array.GetLength(1) != 3)
                throw new ArgumentException("invalid array length " + array.GetLength(0) + "," + array.GetLength(1));
            M11 = array[0, 0]; M12 = array[0, 1]; M13 = array[0, 2];
            M21 = array[1, 0]; M22 = array[1, 1]; M23 = array[1, 2];
            M31 = array[2, 0]; M32 = array[2, 1]; M33 = array[2, 2];
        }

        /// <summary>
        /// Initialize from three column vectors, e.g. the axes of a coordinate system
        /// </summary>
        public Matrix3D(Vector3D column1, Vector3D column2, Vector3D column3)
            : this(column1.X, column2.X, column3.X, column1.Y, column2.Y, column3.Y, column1.Z, column2.Z, column3.Z)
        {
        }

        /// <summary>
        /// Rotation counter-clockwise (right-hand rule) about <paramref name="axis"/> by <paramref name="angle"/> [rad]
        /// </summary>
        public static Matrix3D Rotate(Vector3D axis, double angle)
        {
            var n = axis.Normalize();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double x = n.X, y = n.Y, z = n.Z;
            return new Matrix3D(
                t * x * x + c, t * x * y - s * z, t * x * z + s * y,
                t * x * y + s * z, t * y * y + c, t * y * z - s * x,
                t * x * z - s * y, t * y * z + s * x, t * z * z + c);
        }

        /// <summary>
        /// Rotation that turns the direction of <paramref name="from"/> into the direction of <paramref name="to"/>
        /// </summary>
        public static Matrix3D Rotate(Vector3D from, Vector3D to)
        {
            var axis = Vector3D.CrossProduct(from, to);
            var angle = Vector3D.Angle(from, to);
            if (axis.Length() > 1e-12 * from.Length() * to.Length())
                return Rotate(axis, angle);
            if (angle < Math.PI / 2)
                return Identity;
            // opposite directions: half a turn about any axis perpendicular to from
            var perpendicular = Vector3D.CrossProduct(from, Vector3D.XAxis);
            if (perpendicular.Length() < 1e-6 * from.Length())
                perpendicular = Vector3D.CrossProduct(from, Vector3D.YAxis);
            return Rotate(perpendicular, Math.PI);
        }

        /// <summary>
        /// Rotations about moving axes: the first angle about the first axis of the convention,
        /// then the second angle about the rotated second axis and so on (R = R1 * R2 * R3).
        /// </summary>
        public static Matrix3D RotateIntrinsic3D(RotationConvention convention, double angle1, double angle2, double angle3)
        {
            GetAxes(convention, out var a1, out var a2, out var a3);
            return Rotate(a1, angle1) * Rotate(a2, angle2) * Rotate(a3, angle3);
        }

        /// <summary>
        /// Rotations about fixed axes: the first angle about the first axis of the convention,
        /// then the second about the fixed second axis and so on (R = R3 * R2 * R1).
        /// </summary>
        public static Matrix3D RotateExtrinsic3D(RotationConvention convention, double angle1, double angle2, double angle3)
        {
            GetAxes(convention, out var a1, out var a2, out var a3);
            return Rotate(a3, angle3) * Rotate(a2, angle2) * Rotate(a1, angle1);
        }

        private static void GetAxes(RotationConvention convention, out Vector3D a1, out Vector3D a2, out Vector3D a3)
        {
            var name = convention.ToString();
            a1 = Axis(name[0]); a2 = Axis(name[1]); a3 = Axis(name[2]);
        }

        private static Vector3D Axis(char c)
        {
            switch (c)
            {
                case 'X': return Vector3D.XAxis;
                case 'Y': return Vector3D.YAxis;
                default: return Vector3D.ZAxis;
            }
        }
        #endregion

        #region Queries
        public bool IsUndefined
        {
            get
            {
                return double.IsNaN(M11) || double.IsNaN(M12) || double.IsNaN(M13) || double.IsNaN(M21) || double.IsNaN(M22)
                       || double.IsNaN(M23) || double.IsNaN(M31) || double.IsNaN(M32) || double.IsNaN(M33);
            }
        }

        public double Determinant()
        {
            return M11 * (M22 * M33 - M23 * M32) - M12 * (M21 * M33 - M23 * M31) + M13 * (M21 * M32 - M22 * M31);
        }

        public Matrix3D Transpose() { return new Matrix3D(M11, M21, M31, M12, M22, M32, M13, M23, M33); }

        /// <summary>
        /// Computes the inverse of this matrix or Undefined if the matrix is singular.
        /// </summary>
        public Matrix3D Invert()
        {
            var det = Determinant();
            if (Math.Abs(det) < 1e-10) return Undefined;
            return (1 / det) * new Matrix3D(
                M22 * M33 - M23 * M32, M13 * M32 - M12 * M33, M12 * M23 - M13 * M22,
                M23 * M31 - M21 * M33, M11 * M33 - M13 * M31, M13 * M21 - M11 * M23,
                M21 * M32 - M22 * M31, M12 * M31 - M11 * M32, M11 * M22 - M12 * M21);
        }

        /// <summary>
        /// Returns one row, index between 1 and 3
        /// </summary>
        public Vector3D Row(int index)
        {
            switch (index)
            {
                case 1: return new Vector3D(M11, M12, M13);
                case 2: return new Vector3D(M21, M22, M23);
                case 3: return new Vector3D(M31, M32, M33);
                default: throw new IndexOutOfRangeException("index must be in [1,3], but got " + index);
            }
        }

        /// <summary>
        /// Returns one column, index between 1 and 3
        /// </summary>
        public Vector3D Column(int index)
        {
            switch (index)
            {
                case 1: return new Vector3D(M11, M21, M31);
                case 2: return new Vector3D(M12, M22, M32);
                case 3: return new Vector3D(M13, M23, M33);
                default: throw new IndexOutOfRangeException("index must be in [1,3], but got " + index);
            }
        }

        /// <summary>
        /// Angles [rx, ry, rz] of a rotation R = Rz(rz) * Ry(ry) * Rx(rx)
        /// </summary>
        public double[] EulerAnglesFromRotationMatrix()
        {
            return EulerAnglesFromRotationZyx();
        }

        /// <summary>
        /// Angles [rx, ry, rz] of a rotation R = Rz(rz) * Ry(ry) * Rx(rx)
        /// </summary>
        public double[] EulerAnglesFromRotationZyx()
        {
            var ry = Math.Asin(Math.Max(-1.0, Math.Min(1.0, -M31)));
            return new[] { Math.Atan2(M32, M33), ry, Math.Atan2(M21, M11) };
        }

        /// <summary>
        /// Angles [rx, ry, rz] of a rotation R = Rx(rx) * Rz(rz) * Ry(ry)
        /// </summary>
        public double[] EulerAnglesFromRotationMatrixXzy()
        {
            var rz = Math.Asin(Math.Max(-1.0, Math.Min(1.0, -M12)));
            return new[] { Math.Atan2(M32, M22), Math.Atan2(M13, M11), rz };
        }

        /// <summary>
        /// Returns a new double[3][3] array initialized to the matrix elements in row-major order
        /// </summary>
        public double[][] ToArray()
        {
            return new double[][] { new[] { M11, M12, M13 }, new[] { M21, M22, M23 }, new[] { M31, M32, M33 } };
        }

        /// <summary>
        /// Returns a new double[3,3] array initialized to the matrix elements in row-major order
        /// </summary>
        public double[,] ToArray2D()
        {
            return new double[,] { { M11, M12, M13 }, { M21, M22, M23 }, { M31, M32, M33 } };
        }
        #endregion

        public override bool Equals(object obj) { return obj is Matrix3D m && Equals(m); }

        public bool Equals(Matrix3D other)
        {
            return M11.Equals(other.M11) && M12.Equals(other.M12) && M13.Equals(other.M13)
                   && M21.Equals(other.M21) && M22.Equals(other.M22) && M23.Equals(other.M23)
                   && M31.Equals(other.M31) && M32.Equals(other.M32) && M33.Equals(other.M33);
        }

        public override int GetHashCode()
        {
            var h = 391;
            foreach (var v in new[] { M11, M12, M13, M21, M22, M23, M31, M32, M33 })
                h = h * 23 + v.GetHashCode();
            return h;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                "[{0,6:F3} {1,6:F3} {2,6:F3}]\n[{3,6:F3} {4,6:F3} {5,6:F3}]\n[{6,6:F3} {7,6:F3} {8,6:F3}]",
                M11, M12, M13, M21, M22, M23, M31, M32, M33);
        }

        #region Operators
        public static bool operator ==(Matrix3D a, Matrix3D b) { return a.Equals(b); }
        public static bool operator !=(Matrix3D a, Matrix3D b) { return !a.Equals(b); }

        public static Matrix3D operator -(Matrix3D m)
        {
            return new Matrix3D(-m.M11, -m.M12, -m.M13, -m.M21, -m.M22, -m.M23, -m.M31, -m.M32, -m.M33);
        }

        public static Matrix3D operator *(Matrix3D m, double s)
        {
            return new Matrix3D(m.M11 * s, m.M12 * s, m.M13 * s, m.M21 * s, m.M22 * s, m.M23 * s, m.M31 * s, m.M32 * s, m.M33 * s);
        }

        public static Matrix3D operator *(double s, Matrix3D m) { return m * s; }

        public static Vector3D operator *(Matrix3D m, Vector3D v)
        {
            return new Vector3D(m.M11 * v.X + m.M12 * v.Y + m.M13 * v.Z,
                                m.M21 * v.X + m.M22 * v.Y + m.M23 * v.Z,
                                m.M31 * v.X + m.M32 * v.Y + m.M33 * v.Z);
        }

        public static Point3D operator *(Matrix3D m, Point3D p)
        {
            return new Point3D(m.M11 * p.X + m.M12 * p.Y + m.M13 * p.Z,
                               m.M21 * p.X + m.M22 * p.Y + m.M23 * p.Z,
                               m.M31 * p.X + m.M32 * p.Y + m.M33 * p.Z);
        }

        public static Matrix3D operator +(Matrix3D a, Matrix3D b)
        {
            return new Matrix3D(a.M11 + b.M11, a.M12 + b.M12, a.M13 + b.M13, a.M21 + b.M21, a.M22 + b.M22, a.M23 + b.M23,
                                a.M31 + b.M31, a.M32 + b.M32, a.M33 + b.M33);
        }

        public static Matrix3D operator -(Matrix3D a, Matrix3D b) { return a + -b; }

        public static Matrix3D operator *(Matrix3D a, Matrix3D b)
        {
            return new Matrix3D(
                a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31, a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32, a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33,
                a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31, a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32, a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33,
                a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31, a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32, a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33);
        }
        #endregion
    }
}
