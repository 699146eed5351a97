/*
 * Holds a matrix of any shape as an array of row arrays and builds a new matrix for every
 * operation, leaving the inputs unchanged. Identity, Zero and Diagonal fill fresh row arrays and
 * pass them to the row-array constructor, which keeps them as given. The arithmetic operators
 * check for null and for matching shapes first, then loop over lines and columns through the
 * indexer. Equality compares the shapes and then every element within an absolute tolerance.
 * Invert copies the data before handing it to SVD.
 */
using System;

namespace Brimeto.Rw.Core.VectorMath
{
    /// <summary>
    /// General matrix class
    /// </summary>
    public sealed class Matrix : IEquatable<Matrix>
    {
        /// <summary>
        /// Indexed content
        /// </summary>
        private readonly double[][] _content;

        /// <summary>
        /// Amount of lines
        /// </summary>
        public int Lines { get; private set; }

        /// <summary>
        /// Amount of columns
        /// </summary>
        public int Columns { get; private set; }

        /// <summary>
        /// Constructor taking data as a two dimensional array
        /// </summary>
        /// <param name="content">Two dimensional array of values</param>
        public Matrix(double[,] content)
        {
            // A null array is rejected with ArgumentException. Any other rectangular array is
            // accepted and copied, even one with zero lines or columns.
            if (content == null)
            {
                throw new ArgumentException(@"Cant create Matrix with empty content");
            }

            Lines = content.GetLength(0);
            Columns = content.GetLength(1);
            _content = new double[Lines][];

            for (var k = 0; k < Lines; k++)
            {
                _content[k] = new double[Columns];

                for (var j = 0; j < Columns; j++)
                {
                    // Each element is copied, so later changes to the caller's array never reach
                    // this matrix.
                    _content[k][j] = content[k, j];
                }
            }
        }

        /// <summary>
        /// Constructor taking data as an array of rows
        /// </summary>
        /// <param name="content">Array of rows</param>
        public Matrix(double[][] content)
        {
            // Unlike the rectangular-array constructor, this one keeps the caller's array itself,
            // so a caller that holds on to the array shares it with the matrix. This lets the
            // factory methods, Transpose and the matrix product pass their freshly built rows
            // straight in without a second copy.
            if (content == null)
            {
                throw new ArgumentException(@"Cant create Matrix with empty content");
            }

            Lines = content.Length;
            // Columns is taken from the first row only; the indexer, the loops and ToString all
            // assume that every other row has this same length.
            Columns = content[0].Length;
            _content = content;
        }

        /// <summary>
        /// Indexed access to matrix elements
        /// </summary>
        /// <param name="index1">Index specifiying line</param>
        /// <param name="index2">Index specifying column</param>
        /// <returns></returns>
        public double this[int index1, int index2]
        {
            // Both indices are zero-based and go straight to the row arrays, so an index outside
            // [0, Lines) or [0, Columns) throws IndexOutOfRangeException from the array access;
            // the setter changes this matrix in place.
            get { return _content[index1][index2]; }
            set { _content[index1][index2] = value; }
        }

        /// <summary>
        /// Make a n-dimensional identity matrix
        /// </summary>
        /// <param name="lines">Amount of lines</param>
        /// <param name="columns">Amount of columns</param>
        /// <returns></returns>
        public static Matrix Identity(int lines, int columns)
        {
            // Only square sizes are accepted: Identity(3, 3) yields ones at [0,0], [1,1] and [2,2]
            // and zeros elsewhere, while Identity(2, 3) throws InvalidOperationException.
            if (lines != columns)
            {
                throw new InvalidOperationException("Identity matrix has to be square");
            }

            var tempContent = new double[lines][];
            for (var k = 0; k < columns; k++)
            {
                tempContent[k] = new double[columns];
                for (var j = 0; j < lines; j++)
                {
                    tempContent[k][j] = k == j ? 1.0 : 0.0;
                }
            }

            return new Matrix(tempContent);
        }

        /// <summary>
        /// Make a diagonal matrix from an "array" of values
        /// </summary>
        /// <param name="values">Diagonal values</param>
        /// <returns></returns>
        public static Matrix Diagonal(double[] values)
        {
            // Null and single-value arrays throw, so the smallest diagonal matrix is 2x2; the
            // values {2, 5} give [[2, 0], [0, 5]].
            if (values == null || values.Length < 2)
            {
                throw new InvalidOperationException("To few values for diagonal matrix");
            }

            var dim = values.Length;
            // Starting from Zero leaves every off-diagonal element at 0, so only the diagonal
            // needs to be written.
            var matrix = Zero(dim, dim);
            for (var k = 0; k < dim; k++)
            {
                matrix[k, k] = values[k];
            }

            return matrix;
        }

        /// <summary>
        /// Make a n-dimensional zero matrix
        /// </summary>
        /// <param name="lines">Amount of lines</param>
        /// <param name="columns">Amount of columns</param>
        /// <returns></returns>
        public static Matrix Zero(int lines, int columns)
        {
            // Every row is its own new array, so writing one element of the result never affects
            // another row.
            var tempContent = new double[lines][];
            for (var k = 0; k < lines; k++)
            {
                tempContent[k] = new double[columns];
                for (var j = 0; j < columns; j++)
                {
                    tempContent[k][j] = 0.0;
                }
            }

            return new Matrix(tempContent);
        }

        /// <summary>
        /// Transpose matrix
        /// </summary>
        /// <returns></returns>
        public Matrix Transpose()
        {
            // The result swaps the shape, with element [k][j] read from [j][k]; the 2x3 matrix
            // [[1, 2, 3], [4, 5, 6]] becomes the 3x2 matrix [[1, 4], [2, 5], [3, 6]].
            var tempContent = new double[Columns][];

            for (var k = 0; k < Columns; k++)
            {
                tempContent[k] = new double[Lines];
                for (var j = 0; j < Lines; j++)
                {
                    tempContent[k][j] = _content[j][k];
                }
            }

            return new Matrix(tempContent);
        }

        /// <summary>
        /// Calculates the trace of a square matrix.
        /// </summary>
        /// <returns>Trace</returns>
        public double Trace()
        {
            // Non-square matrices throw; for [[1, 2], [3, 4]] the diagonal sum is 1 + 4 = 5.
            if (Lines != Columns)
            {
                throw new InvalidOperationException(@"Can't calculate the trace of a non square matrix");
            }

            var trace = 0.0;
            for (int i = 0; i < Lines; i++)
            {
                trace += this[i, i];
            }

            return trace;
        }

        /// <summary>
        /// Convert matrix to an array of arrays
        /// </summary>
        /// <returns></returns>
        public double[][] ToArray()
        {
            // The internal row array is returned as it is, so writing into it changes this matrix
            // as well.
            return _content;
        }

        /// <summary>
        /// Converts a 2x2 matrix to a Matrix2D.
        /// </summary>
        /// <returns></returns>
        public Matrix2D ToMatrix2D()
        {
            // Only a 2x2 shape passes. Matrix2D copies the four values into its own fields, so the
            // struct does not follow later changes to this matrix.
            if (Lines != 2 || Columns != 2)
            {
                throw new InvalidOperationException("Can not convert. Matrix is not 2x2");
            }
            return new Matrix2D(_content);
        }

        /// <summary>
        /// Converts a 3x3 matrix to a Matrix3D.
        /// </summary>
        /// <returns></returns>
        public Matrix3D ToMatrix3D()
        {
            // Only a 3x3 shape reaches the Matrix3D constructor; any other shape throws
            // InvalidOperationException.
            if (Lines != 3 || Columns != 3)
            {
                throw new InvalidOperationException("Can not convert. Matrix is not 3x3");
            }
            return new Matrix3D(_content);
        }

        /// <summary>
        /// Invert matrix using the pseudo inverse of a singular value decomposition
        /// </summary>
        /// <returns></returns>
        public Matrix Invert()
        {
            // We only take local copy because SVD class is running in place...
            var matrixData = new double[Lines][];
            // The element-by-element copy gives SVD rows of its own; passing _content or ToArray()
            // would hand it the live rows of this matrix.
            for (var i = 0; i < Lines; i++)
            {
                matrixData[i] = new double[Columns];
                for (var j = 0; j < Columns; j++)
                {
                    matrixData[i][j] = _content[i][j];
                }
            }
            return new Matrix(new SVD(matrixData).PseudoInverse());
        }

        /// <summary>
        /// Multiply matrix and vector from the right
        /// </summary>
        /// <param name="matrix">Matrix</param>
        /// <param name="vector">Vector</param>
        /// <returns></returns>
        public static Vector operator *(Matrix matrix, Vector vector)
        {
            // Null arguments throw ArgumentException, and the vector's dimension must equal
            // Columns.
            if (matrix == null || vector == null)
            {
                throw new ArgumentException(@"Undefined matrix or vector can not be multiplied");
            }
            if (matrix.Columns != vector.Dimension())
            {
                throw new ArgumentException(@"Size of matrix and vector does not fit for multiplication");
            }

            // Each result entry is the dot product of one matrix line with the vector, so a Lines
            // x Columns matrix maps a Columns-dimensional vector to a Lines-dimensional one. For
            // example, [[1, 2], [3, 4]] times (5, 6) gives (1*5 + 2*6, 3*5 + 4*6) = (17, 39).
            var result = new double[matrix.Lines];
            for (int line = 0; line < matrix.Lines; line++)
            {
                result[line] = 0.0;
                for (int column = 0; column < matrix.Columns; column++)
                {
                    result[line] += vector[column] * matrix[line, column];
                }
            }
            return new Vector(result);
        }

        /// <summary>
        /// Multiply matrix with scalar
        /// </summary>
        /// <param name="matrix">Matrix</param>
        /// <param name="scalar">Scalar</param>
        /// <returns></returns>
        public static Matrix operator *(Matrix matrix, double scalar)
        {
            // Every element is scaled into a new rectangular array, which the copying constructor
            // turns into a new matrix, so the input is left unchanged.
            if (matrix == null)
            {
                throw new ArgumentException(@"Undefined matrix can not be multiplied");
            }

            var result = new double[matrix.Lines, matrix.Columns];
            for (int line = 0; line < matrix.Lines; line++)
            {
                for (int column = 0; column < matrix.Columns; column++)
                {
                    result[line, column] = scalar * matrix[line, column];
                }
            }
            return new Matrix(result);
        }

        /// <summary>
        /// Multiply scalar with matrix
        /// </summary>
        /// <param name="scalar">Scalar</param>
        /// <param name="matrix">Matrix</param>
        /// <returns></returns>
        public static Matrix operator *(double scalar, Matrix matrix)
        {
            // Scalar multiplication commutes, so this order reuses the matrix-first operator,
            // including its null check.
            return matrix * scalar;
        }

        /// <summary>
        /// Multiply matrix and matrix
        /// </summary>
        /// <param name="matrix1">Matrix</param>
        /// <param name="matrix2">Matrix</param>
        /// <returns></returns>
        public static Matrix operator *(Matrix matrix1, Matrix matrix2)
        {
            // The inner dimensions must match: an m x n matrix times an n x p matrix gives an m x
            // p result, and any other combination throws ArgumentException.
            if (matrix1 == null || matrix2 == null)
            {
                throw new ArgumentException(@"Undefined matrix can not be multiplied");
            }
            if (matrix1.Columns != matrix2.Lines)
            {
                throw new ArgumentException(@"Size of Matrizes does not fit for multiplication");
            }

            var result = Zero(matrix1.Lines, matrix2.Columns);

            for (var line = 0; line < matrix1.Lines; line++)
            {
                for (var column = 0; column < matrix2.Columns; column++)
                {
                    // Each entry sums n products along one line of the first matrix and one column
                    // of the second. For [[1, 2], [3, 4]] times [[5, 6], [7, 8]], entry [0, 0] is
                    // 1*5 + 2*7 = 19 and entry [1, 1] is 3*6 + 4*8 = 50.
                    var value = 0.0;
                    for (var col = 0; col < matrix1.Columns; col++)
                    {
                        value += matrix1[line, col] * matrix2[col, column];
                    }
                    result[line, column] = value;
                }
            }

            return result;
        }

        /// <summary>
        /// Add matrix to matrix
        /// </summary>
        /// <param name="matrix1">Matrix</param>
        /// <param name="matrix2">Matrix</param>
        /// <returns></returns>
        public static Matrix operator +(Matrix matrix1, Matrix matrix2)
        {
            // Null arguments throw ArgumentException, while a shape mismatch throws
            // InvalidOperationException, unlike the product operator, which uses ArgumentException
            // for both.
            if (matrix1 == null || matrix2 == null)
            {
                throw new ArgumentException(@"Undefined matrix can not be added");
            }
            if (matrix1.Lines != matrix2.Lines || matrix1.Columns != matrix2.Columns)
            {
                throw new InvalidOperationException(@"Matrizes are not the same size and can not be added");
            }

            // After the shape check both matrices have the same size, so sizing by matrix1.Lines
            // and matrix2.Columns gives their common shape.
            var result = new double[matrix1.Lines, matrix2.Columns];
            for (var line = 0; line < matrix1.Lines; line++)
            {
                for (var column = 0; column < matrix1.Columns; column++)
                {
                    result[line, column] = matrix1[line, column] + matrix2[line, column];
                }
            }
            return new Matrix(result);
        }

        /// <summary>
        /// Subtract matrix with matrix
        /// </summary>
        /// <param name="matrix1">Matrix</param>
        /// <param name="matrix2">Matrix</param>
        /// <returns></returns>
        public static Matrix operator -(Matrix matrix1, Matrix matrix2)
        {
            // Uses the same checks as addition; the result is matrix1 minus matrix2 element by
            // element, so [[5, 5]] - [[1, 2]] gives [[4, 3]].
            if (matrix1 == null || matrix2 == null)
            {
                throw new ArgumentException(@"Undefined matrix can not be subtracted");
            }
            if (matrix1.Lines != matrix2.Lines || matrix1.Columns != matrix2.Columns)
            {
                throw new InvalidOperationException(@"Matrizes are not the same size and can not be subtracted");
            }

            var result = new double[matrix1.Lines, matrix2.Columns];
            for (var line = 0; line < matrix1.Lines; line++)
            {
                for (var column = 0; column < matrix1.Columns; column++)
                {
                    result[line, column] = matrix1[line, column] - matrix2[line, column];
                }
            }
            return new Matrix(result);
        }

        /// <summary>
        /// Equal operator
        /// </summary>
        /// <param name="matrix1">Matrix</param>
        /// <param name="matrix2">Matrix</param>
        /// <returns></returns>
        public static bool operator ==(Matrix matrix1, Matrix matrix2)
        {
            // Two nulls are equal and a single null is not; ReferenceEquals is used because == on
            // two Matrix values would call this operator again and recurse.
            if (ReferenceEquals(matrix1, null) && ReferenceEquals(matrix2, null))
            {
                return true;
            }

            if (ReferenceEquals(matrix1, null) || ReferenceEquals(matrix2, null))
            {
                return false;
            }

            // Matrices of different shapes are never equal, whatever their values.
            if (matrix1.Lines != matrix2.Lines || matrix1.Columns != matrix2.Columns)
            {
                return false;
            }

            for (var i = 0; i < matrix1.Lines; i++)
            {
                for (var j = 0; j < matrix1.Columns; j++)
                {
                    // Elements count as equal when they differ by at most 1e-06 in absolute terms,
                    // so 1.0 and 1.0000005 match but 1.0 and 1.00001 do not; the tolerance does
                    // not scale with the size of the values.
                    if (Math.Abs(matrix1[i, j] - matrix2[i, j]) > 1e-06)
                    {
                        return false;
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Unequal operator
        /// </summary>
        /// <param name="matrix1">Matrix</param>
        /// <param name="matrix2">Matrix</param>
        /// <returns></returns>
        public static bool operator !=(Matrix matrix1, Matrix matrix2)
        {
            // Defined as the negation of ==, so the two operators always agree, including in the
            // null cases and on the tolerance.
            return !(matrix1 == matrix2);
        }

        /// <summary>
        /// Returns true when objects are equal
        /// </summary>
        /// <param name="obj">Matrix object</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Because Matrix is sealed, this type comparison only lets Matrix instances through to
            // the typed Equals.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((Matrix)obj);
        }

        /// <summary>
        /// Checks if a given matrix is equal to the current matrix
        /// </summary>
        /// <param name="other">Matrix object</param>
        /// <returns></returns>
        public bool Equals(Matrix other)
        {
            // Delegates to ==, so IEquatable callers get the same tolerance-based comparison and
            // the same null handling.
            return this == other;
        }

        /// <summary>
        /// Get hashcode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash mixes only the two dimensions, not the element values, so matrices that
            // are equal within the tolerance always share a hash code.
            return (Lines * 397) ^ Columns;
        }

        /// <summary>
        /// Convert to string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Each line is written as "[ ", then its values each followed by a space, then "] ".
            // For example, [[1, 2], [3, 4]] gives "[ 1 2 ] [ 3 4 ] ", with the numbers in the
            // default double text form of the current culture.
            var result = "";
            for (var k = 0; k < Lines; k++)
            {
                result += "[ ";
                for (var j = 0; j < Columns; j++)
                {
                    result += _content[k][j] + " ";
                }
                result += "] ";
            }
            return result;
        }
    }
}
