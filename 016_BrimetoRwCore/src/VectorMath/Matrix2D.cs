/*
 * Represents an immutable 2x2 matrix as four row-major fields, so every operation returns a new
 * value and copies never share state. It can be built from a diagonal value, four elements, or
 * jagged, rectangular or flat row-major arrays, and Scale and Rotate build common transforms.
 * Invert returns the all-NaN Undefined value instead of throwing when the determinant is near
 * zero, and IsUndefined detects that value. Equality compares the four elements exactly, and
 * GetHashCode is built from the same four fields.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.VectorMath
{
    /// <summary>
    /// Short matrix type (2x2)
    /// </summary>
    public readonly struct Matrix2D : IEquatable<Matrix2D>
    {
        /// <summary>
        /// Row 1, column 1 element
        /// </summary>
        public readonly double M11;

        /// <summary>
        /// Row 1, column 2 element
        /// </summary>
        public readonly double M12;

        /// <summary>
        /// Row 2, column 1 element
        /// </summary>
        public readonly double M21;

        /// <summary>
        /// Row 2, column 2 element
        /// </summary>
        public readonly double M22;

        /// <summary>
        /// Identity matrix
        /// </summary>
        public static readonly Matrix2D Identity = new Matrix2D(1.0);

        /// <summary>
        /// Matrix filled with undefined values
        /// </summary>
        public static readonly Matrix2D Undefined = new Matrix2D(double.NaN, double.NaN, double.NaN, double.NaN);

        #region Construction ==================================================
        /// <summary>
        /// Initialize a diagonal matrix
        /// </summary>
        /// <param name="diagonalValue"></param>
        public Matrix2D(double diagonalValue) { M11 = M22 = diagonalValue; M12 = M21 = 0.0; }

        /// <summary>
        /// Initialize by elements.
        /// </summary>
        /// <param name="m11"></param>
        /// <param name="m12"></param>
        /// <param name="m21"></param>
        /// <param name="m22"></param>
        public Matrix2D(double m11, double m12, double m21, double m22) { M11 = m11; M12 = m12; M21 = m21; M22 = m22; }

        /// <summary>
        /// Initialize from row major array
        /// </summary>
        /// <param name="array"></param>
        public Matrix2D(double[][] array)
        {
            // Both rows must hold exactly two values, so a jagged array with a short or long row
            // is rejected before any element is read; the outer index is the row, so {{1, 2}, {3,
            // 4}} gives M12 = 2 and M21 = 3.
            if (array.Length != 2 || array[0].Length != 2 || array[1].Length != 2)
                throw new ArgumentException("invalid array length");

            M11 = array[0][0]; M12 = array[0][1];
            M21 = array[1][0]; M22 = array[1][1];
        }
        /// <summary>
        /// Initialize from 2D array
        /// </summary>
        /// <param name="array"></param>
        public Matrix2D(double[,] array)
        {
            // GetLength(0) counts rows and GetLength(1) counts columns, and the message reports
            // both, for example "invalid array length 3,2" for a 3x2 array.
            if (array.GetLength(0) != 2 || array.GetLength(1) != 2)
                throw new ArgumentException("invalid array length " 
                    + array.GetLength(0) + "," + array.GetLength(1));

            M11 = array[0, 0]; M12 = array[0, 1];
            M21 = array[1, 0]; M22 = array[1, 1];
        }
        /// <summary>
        /// Initialize from an array which is in row-major order
        /// </summary>
        /// <param name="rowMajor"></param>
        public Matrix2D(double[] rowMajor)
        {
            // Exactly four values are required, read row by row: {1, 2, 3, 4} gives M11 = 1, M12 =
            // 2, M21 = 3 and M22 = 4, the same order that ToRowMajorArray writes back.
            if (rowMajor.Length != 4)
                throw new ArgumentException("invalid array length " + rowMajor.Length);

            M11 = rowMajor[0]; M12 = rowMajor[1];
            M21 = rowMajor[2]; M22 = rowMajor[3];
        }
        /// <summary>
        /// Produces a diagonal scale matrix
        /// </summary>
        public static Matrix2D Scale(double scaleX, double scaleY)
        {
            // Applied to a vector, the result scales x by scaleX and y by scaleY, so Scale(2, 3)
            // maps (1, 1) to (2, 3).
            return new Matrix2D(scaleX, 0, 0, scaleY);
        }
        /// <summary>
        /// Produces a rotation matrix (2D rotation about Z-axis)
        /// </summary>
        /// <param name="theta">Angle in [rad]</param>
        /// <returns></returns>
        public static Matrix2D Rotate(double theta)
        {
            // A positive theta turns counter-clockwise: Rotate(Math.PI / 2) is about [[0, -1], [1,
            // 0]] and maps (1, 0) to about (0, 1). The zeros come out as tiny rounding values
            // rather than exact zeros.
            var sinth = Math.Sin(theta);
            var costh = Math.Cos(theta);
            //               | costh    -sinth |
            //  R(theta)  =  |                 |
            //               | sinth     costh |
            return new Matrix2D(costh, -sinth, sinth, costh);
        }
        #endregion Construction ===============================================

        #region Queries =====================================================
        /// <summary>
        /// Returns true if matrix contains undefined values
        /// </summary>
        /// <returns></returns>
        public bool IsUndefined
        {
            // A single NaN element is enough, so Undefined reports true; infinities do not count
            // as undefined.
            get { return double.IsNaN(M11) || double.IsNaN(M12) || double.IsNaN(M21) || double.IsNaN(M22); }
        }

        /// <summary>
        /// Computes the determinant of the matrix.
        /// </summary>
        public double Determinant() { return M11 * M22 - M12 * M21; }

        /// <summary>
        /// Computes the transpose of this matrix.
        /// </summary>
        public Matrix2D Transpose()
        {
            // Only the off-diagonal elements swap places; for a rotation matrix the transpose is
            // the rotation by the opposite angle.
            return new Matrix2D(M11, M21, M12, M22);
        }

        /// <summary>
        /// Computes the inverse of this matrix or an all-NaN matrix if the matrix is singular.
        /// </summary>
        public Matrix2D Invert()
        {
            // Uses the adjugate formula: the diagonal elements swap, the off-diagonal ones change
            // sign, and all are divided by the determinant. For example, [[4, 7], [2, 6]] has a
            // determinant of 10 and the inverse [[0.6, -0.7], [-0.2, 0.4]].
            var det = Determinant();
            // The 1e-10 threshold is absolute, so Scale(1e-6, 1e-6), with a determinant of 1e-12,
            // is also treated as singular and yields Undefined.
            if (Math.Abs(det) < 1e-10) return Undefined;
            return (1 / det) * new Matrix2D(M22, -M12, -M21, M11);
        }

        /// <summary>
        /// Decomposes a rotation matrix R into R(alpha) where alpha is the angle about the Z axis
        /// </summary>
        /// <returns>angle in [rad]</returns>
        public double RotationAngle()
        {
            // Only matrices whose determinant lies within 1e-10 of 1 are accepted; a mirror with
            // determinant -1, or a scaled rotation, throws with the determinant in the message.
            // Atan2 keeps the quadrant and returns angles between -π and π, so Rotate(3π/2) comes
            // back as about -π/2.
            if (Math.Abs(Determinant() - 1.0) > 1e-10)
                throw new InvalidOperationException("Not a rotation matrix, determinant = " + Determinant() + ", expected det=+1");
            //                | cos(alpha)      -sin(alpha) |
            //  R(alpha)  =   |                             |
            //                | sin(alpha)       cos(alpha) |
            //
            // alpha = atan(sin(alpha) / cos(alpha))
            //       = atan(M21 / M11)
            //
            // Easier to use atan2()
            //
            return Math.Atan2(M21, M11);
        }

        /// <summary>
        /// Returns a new double[4] array initialized to the matrix elements
        /// in row-major order
        /// </summary>
        /// <returns></returns>
        public double[] ToRowMajorArray()
        {
            // Row-major order puts the first row first, so Rotate(theta) gives {cos, -sin, sin,
            // cos}.
            return new[] { M11, M12, M21, M22 };
        }

        /// <summary>
        /// Returns a new double[4] array initialized to the matrix elements
        /// in column-major order
        /// </summary>
        /// <returns></returns>
        public double[] ToColumnMajorArray()
        {
            // Column-major order lists the first column first, so the result equals the row-major
            // array of the transpose.
            return new[] { M11, M21, M12, M22 };
        }

        /// <summary>
        /// Returns a new double[2][2] array initialized to the matrix elements in row-major order
        /// </summary>
        /// <returns></returns>
        public double[][] ToArray()
        {
            // Fresh arrays are built on every call, so callers may change them without affecting
            // this matrix. The layout suits both the jagged-array constructor and new
            // Matrix(double[][]).
            return new double[][] {
                        new[] {M11, M12},
                        new[] {M21, M22},
                    };
        }

        /// <summary>
        /// Returns a new double[2,2] array initialized to the matrix elements in row-major order
        /// </summary>
        /// <returns></returns>
        public double[,] ToArray2D()
        {
            // The first index is the row, matching the double[,] constructor, so the two
            // round-trip exactly.
            return new double[,] { { M11, M12 }, { M21, M22 } };
        }



        /// <summary>
        /// Returns one row 
        /// </summary>
        /// <param name="index">a number between 1 and 2, inclusive</param>
        /// <returns></returns>
        public Vector2D Row(int index)
        {
            // Indices are 1-based, matching the M11 to M22 naming; 0 or 3 throws
            // IndexOutOfRangeException.
            switch (index)
            {
                case 1: return new Vector2D(M11, M12);
                case 2: return new Vector2D(M21, M22);
                default: throw new IndexOutOfRangeException("index must be in [1,2], but got " + index);
            }
        }

        /// <summary>
        /// Returns one column 
        /// </summary>
        /// <param name="index">a number between 1 and 2, inclusive</param>
        /// <returns></returns>
        public Vector2D Column(int index)
        {
            // Column(1) gives (M11, M21), which is the image of the vector (1, 0) under this
            // matrix.
            switch (index)
            {
                case 1: return new Vector2D(M11, M21);
                case 2: return new Vector2D(M12, M22);
                default: throw new IndexOutOfRangeException("index must be in [1,2], but got " + index);
            }
        }

        #endregion Queries ===============================================

        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Only a boxed Matrix2D passes the pattern; null or any other type gives false,
            // including a Matrix holding the same values.
            if (obj is Matrix2D mat)
            {
                return Equals(mat);
            }
            return false;
        }
        /// <summary>
        /// Equatable interface implementation
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(Matrix2D other)
        {
            // The comparison is exact per element, unlike the tolerance used by Matrix, so results
            // that differ only by rounding are unequal here.
            return this == other;
        }
        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        public override int GetHashCode()
        {
            // Each field's double.GetHashCode is folded in with a seed of 391 and a factor of 23,
            // in the order M11, M12, M21, M22.
            return ((((391 + M11.GetHashCode()) * 23 + M12.GetHashCode()) * 23 + M21.GetHashCode()) * 23 + M22.GetHashCode());
        }
        /// <summary>
        /// Returns the string value of the matrix
        /// </summary>
        public override string ToString()
        {
            // Each element is printed with three decimals, right-aligned in six characters, using
            // the invariant culture so the decimal point is always '.'. Identity prints as "[
            // 1.000  0.000]", then a line break, then "[ 0.000  1.000]".
            return string.Format(CultureInfo.InvariantCulture, "[{0,6:F3} {1,6:F3}]\n[{2,6:F3} {3,6:F3}]", M11, M12, M21, M22);
        }

        #region Operators =========================================================
        /// <summary>
        /// Negates the matrix.
        /// </summary>
        public static Matrix2D operator -(Matrix2D matrix) { return new Matrix2D(-matrix.M11, -matrix.M12, -matrix.M21, -matrix.M22); }

        /// <summary>
        /// Returns the same matrix
        /// </summary>
        public static Matrix2D operator +(Matrix2D matrix) { return matrix; }

        #region Comparison Operators
        /// <summary>
        /// Returns true if the matrices are equal.
        /// </summary>
        public static bool operator ==(Matrix2D a, Matrix2D b)
        {
            // double.Equals is used instead of ==, so NaN equals NaN and Undefined compares equal
            // to itself, while 0.1 + 0.2 and 0.3 still differ.
            return a.M11.Equals(b.M11) && a.M12.Equals(b.M12) && a.M21.Equals(b.M21) && a.M22.Equals(b.M22);
        }
        /// <summary>
        /// Returns true if the matrices are not equal.
        /// </summary>
        public static bool operator !=(Matrix2D a, Matrix2D b)
        {
            // Spelled out as the exact negation of the == condition, so the two operators never
            // agree.
            return !(a.M11.Equals(b.M11) && a.M12.Equals(b.M12) && a.M21.Equals(b.M21) && a.M22.Equals(b.M22));
        }
        #endregion

        #region Multiply Operators
        /// <summary>
        /// Computes the  product of a matrix by a scalar.
        /// </summary>
        public static Matrix2D operator *(Matrix2D matrix, double scalar)
        {
            // Every element is scaled, so the determinant scales by the square of the scalar:
            // doubling gives four times the determinant.
            return new Matrix2D(matrix.M11 * scalar, matrix.M12 * scalar, matrix.M21 * scalar, matrix.M22 * scalar);
        }

        /// <summary>
        /// Computes the product of a scalar by a matrix.
        /// </summary>
        public static Matrix2D operator *(double scalar, Matrix2D matrix)
        {
            // Gives the same result as the matrix-first form; Invert relies on this order.
            return new Matrix2D(scalar * matrix.M11, scalar * matrix.M12, scalar * matrix.M21, scalar * matrix.M22);
        }

        /// <summary>
        /// Computes the product of a matrix by a vector.
        /// </summary>
        public static Vector2D operator *(Matrix2D matrix, Vector2D vector)
        {
            // Each component is a row dotted with (x, y): [[1, 2], [3, 4]] times (5, 6) gives (17,
            // 39).
            double x = vector.X;
            double y = vector.Y;
            return new Vector2D( x * matrix.M11 + y * matrix.M12,
                                 x * matrix.M21 + y * matrix.M22);
        }

        /// <summary>
        /// Computes the product of a matrix by a point.
        /// </summary>
        public static Point2D operator *(Matrix2D matrix, Point2D point)
        {
            // Uses the same formula as for vectors, so points are rotated or scaled about the
            // origin and the result stays a Point2D.
            double x = point.X;
            double y = point.Y;
            return new Point2D(x * matrix.M11 + y * matrix.M12,
                                x * matrix.M21 + y * matrix.M22);
        }
        #endregion 

        #region Add Operators
        /// <summary>
        /// Computes the sum of two matrices.
        /// </summary>
        public static Matrix2D operator +(Matrix2D a, Matrix2D b)
        {
                                // The sum is taken element by element, so Identity + Identity
                                // gives the diagonal matrix of 2.
                                return new Matrix2D(a.M11 + b.M11, a.M12 + b.M12,
                                                    a.M21 + b.M21, a.M22 + b.M22);
        }
        #endregion Add Operators

        #region Subtract Operators
        /// <summary>
        /// Computes the difference between two matrices.
        /// </summary>
        public static Matrix2D operator -(Matrix2D a, Matrix2D b)
        {
            // The difference is taken element by element, so a - a gives the zero matrix and a - b
            // equals a + (-b).
            return new Matrix2D(a.M11 - b.M11, a.M12 - b.M12,
                                a.M21 - b.M21, a.M22 - b.M22);
        }
        #endregion Subtract Operators
        #region Multiply Operators
        /// <summary>
        /// Computes the product of two matrices.
        /// </summary>
        public static Matrix2D operator *(Matrix2D a, Matrix2D b)
        {
            // Result element [i, j] is row i of a dotted with column j of b, so order matters: a *
            // b applied to a vector applies b first and then a. For example, [[1, 2], [3, 4]] *
            // [[5, 6], [7, 8]] gives [[19, 22], [43, 50]], and Rotate(x) * Rotate(y) matches
            // Rotate(x + y) up to rounding.
            double a11 = a.M11, a12 = a.M12;
            double a21 = a.M21, a22 = a.M22;
            double b11 = b.M11, b12 = b.M12;
            double b21 = b.M21, b22 = b.M22;
            return new Matrix2D(a11*b11+a12*b21, a11*b12+a12*b22, a21*b11+a22*b21, a21*b12+a22*b22);
        }
        #endregion Multiply Operators
        #endregion Operators

    }
}
