/*
 * Factors a rows × cols matrix A into U·diag(W)·Vᵀ in the constructor, then answers least-squares
 * solves, the pseudo-inverse, the condition number, rank, range and null space from the stored
 * factors. Decompose reduces A to bidiagonal form with Householder reflections, builds V and U
 * from them, and diagonalises with shifted QR sweeps of Givens rotations. Reorder then sorts W in
 * descending order, moving the matching U and V columns with it. Every query treats singular
 * values at or below a threshold scaled by the largest one as zero.
 */
using System;

namespace Brimeto.Rw.Core.VectorMath
{
    /// <summary>
    /// An implementation of the Singular Value Decomposition (SVD), or factorization
    /// algorithm given in "Numerical Recipes in C", Second Edition
    /// </summary>
    public class SVD
    {
        /// <summary>
        /// Relative tolerance used for the convergence tests in Decompose and, scaled by the
        /// largest singular value, for the zero threshold.
        /// </summary>
        private const double Eps = 1e-15;

        private readonly int _rows;
        private readonly int _cols;
        private readonly double _threshold;

        /// <summary>
        /// Initialises a new instance of the SVD class for 3x3 matrix
        /// </summary>
        /// <param name="a">Matrix to decompose</param>
        public SVD(Matrix3D a) : this(a.ToArray())
        {
        }

        /// <summary>
        /// The three vectors become the columns of a 3×3 matrix, so their span and null space can
        /// be read from Rank, Range and Nullspace.
        /// </summary>
        public SVD(Vector3D c1, Vector3D c2, Vector3D c3) : this(new[]
        {
            new[] { c1.X, c2.X, c3.X },
            new[] { c1.Y, c2.Y, c3.Y },
            new[] { c1.Z, c2.Z, c3.Z },
        })
        {
        }

        /// <summary>
        /// Initialises a new instance of the SVD class
        /// </summary>
        /// <param name="a">Matrix to decompose</param>
        public SVD(double[][] a)
        {
            _rows = a.Length;
            _cols = a[0].Length;

            // U holds the caller's array itself, not a copy, so the input matrix is replaced by
            // the left factor during construction.
            U = a;
            V = Mat(_cols, _cols);
            W = new double[_cols];

            // Reorder must run before the threshold is set, because the threshold reads W[0] as
            // the largest singular value.
            Decompose();
            Reorder();

            // Example: a 3×3 matrix whose largest singular value is 2 gives 0.5·√7·2·1e-15 ≈
            // 2.6e-15; any W at or below this counts as zero.
            _threshold = 0.5 * Math.Sqrt(_rows + _cols + 1) * W[0] * Eps;
        }

        /// <summary>
        /// Returns matrix U with dimensions Rows x Cols, containing the left orthogonal matrix
        /// of the decomposition
        /// </summary>
        /// <value>Matrix U</value>
        public double[][] U { get; }

        /// <summary>
        /// Returns vector W with dimensions Cols x 1, containing the diagonal of the W matrix
        /// (zero-valued matrix elements are not returned)
        /// </summary>
        /// <value>Vector W</value>
        public double[] W { get; }

        /// <summary>
        /// Returns matrix V with dimensions Cols x Cols, containing the right orthogonal matrix
        /// of the decomposition
        /// </summary>
        /// <value>Matrix V</value>
        public double[][] V { get; }

        /// <summary>
        /// Solves AX = B for the matrix X using the current decomposition of A
        /// </summary>
        /// <param name="b">Vector B in the equation</param>
        /// <returns>Matrix X, the solution of the equation</returns>
        public double[] Solve(double[] b)
        {
            if (b.Length != _rows)
            {
                throw new ArgumentException("solve bad sizes");
            }

            int i;
            double s;
            var x = new double[_cols];

            // First forms x = diag(1/W)·Uᵀb, leaving a 0 for each zero singular value instead of
            // dividing by a near-zero number. The result is the least-squares solution of smallest
            // length when A is singular or not square.
            for (i = 0; i < _cols; i++)
            {
                s = 0;
                if (W[i] > _threshold)
                {
                    for (var j = 0; j < _rows; j++)
                    {
                        s += U[j][i] * b[j];
                    }

                    s /= W[i];
                }

                x[i] = s;
            }

            // Multiplying by V maps x back to the cols unknowns.
            var result = new double[_cols];
            for (i = 0; i < _cols; i++)
            {
                s = 0;
                for (var j = 0; j < _cols; j++)
                {
                    s += V[i][j] * x[j];
                }

                result[i] = s;
            }

            return result;
        }

        /// <summary>
        /// Calculates the 'Moore-Penrose pseudoinverse of A', a matrix which acts like an
        /// inverse even if A is singular
        /// </summary>
        /// <returns>An inverse (or pseudoinverse) of the current decomposition</returns>
        public double[][] PseudoInverse()
        {
            // minv = V·diag(1/W), with the reciprocal set to 0 for singular values under the
            // threshold; the product with Uᵀ below gives a cols × rows matrix.
            var minv = new double[_cols][];

            for (var i = 0; i < _cols; i++)
            {
                minv[i] = new double[_cols];
                for (var j = 0; j < _cols; j++)
                {
                    minv[i][j] = 0;
                    if (W[j] > _threshold)
                    {
                        minv[i][j] = 1 / W[j] * V[i][j];
                    }
                }
            }

            var result = new double[_cols][];
            for (var i = 0; i < _cols; i++)
            {
                result[i] = new double[_rows];
                for (var j = 0; j < _rows; j++)
                {
                    var sum = 0.0;
                    for (var k = 0; k < _cols; k++)
                    {
                        sum += minv[i][k] * U[j][k];
                    }

                    result[i][j] = sum;
                }
            }

            return result;
        }

        /// <summary>
        /// Calculates an aproximation to the reciprocal condition number
        /// </summary>
        /// <returns>Reciprocal condition number</returns>
        public double ConditionNumberReciprocal()
        {
            // W is sorted in descending order, so this is the smallest value over the largest; W =
            // (4, 2, 0.5) gives 0.125, and a zero smallest value gives 0.
            if (W[0] <= 0 || W[_cols - 1] <= 0)
            {
                // RCOND for singular matrix is 0
                return 0;
            }

            return W[_cols - 1] / W[0]; // Min/Max W
        }

        /// <summary>
        /// Gets the rank of the current decomposition, or alternatively, the dimension of
        /// its range
        /// </summary>
        /// <returns>Rank of decomposition</returns>
        public int Rank()
        {
            var r = 0;

            // Rank and Nullity split the cols singular values at the same threshold, so they
            // always add up to cols.
            for (var i = 0; i < _cols; i++)
            {
                if (W[i] > _threshold)
                {
                    r++;
                }
            }

            return r;
        }

        /// <summary>
        /// Gets the nullity of the current decomposition, or alternatively, the dimension
        /// of its nullspace
        /// </summary>
        /// <returns>Nullity of decomposition</returns>
        public int Nullity()
        {
            var n = 0;

            for (var i = 0; i < _cols; i++)
            {
                if (W[i] <= _threshold)
                {
                    n++;
                }
            }

            return n;
        }

        /// <summary>
        /// Returns a matrix whose columns form an orthonormal basis for the range of the
        /// decomposition
        /// </summary>
        /// <returns>Matrix representing range of decomposition</returns>
        public double[][] Range()
        {
            int i;

            var j = 0;

            // Copies the U columns that belong to nonzero singular values into a rows × Rank()
            // matrix, ordered from the largest singular value down.
            var r = Mat(_rows, Rank());
            for (i = 0; i < _cols; i++)
            {
                if (W[i] > _threshold)
                {
                    for (var k = 0; k < _rows; k++)
                    {
                        r[k][j] = U[k][i];
                    }

                    j++;
                }
            }

            return r;
        }

        /// <summary>
        /// Gets a matrix whose columns form an orthonormal basis for the nullspace of the
        /// decomposition
        /// </summary>
        /// <returns>Matrix representing nullspace of decomposition</returns>
        public double[][] Nullspace()
        {
            int i;

            var j = 0;
            // Takes the V columns that belong to singular values at or below the threshold; these
            // are the input directions that A maps to near zero. The result is cols × Nullity().
            var r = Mat(_cols, Nullity());
            for (i = 0; i < _cols; i++)
            {
                if (W[i] <= _threshold)
                {
                    for (var k = 0; k < _cols; k++)
                    {
                        r[k][j] = V[k][i];
                    }

                    j++;
                }
            }

            return r;
        }

        /// <summary>
        /// Runs four phases over shared arrays. Householder bidiagonalisation writes the diagonal
        /// into W and the superdiagonal into rv1; V is then built from the right reflections, U is
        /// built in place from the left ones, and the last phase diagonalises. anorm, the largest
        /// |W[i]| + |rv1[i]| seen, scales the negligibility tests of that phase.
        /// </summary>
        private void Decompose()
        {
            int flag;
            int jj;
            double c;
            int i;

            var l = 0;
            var nm = 0;
            var rv1 = new double[_cols];
            var anorm = 0.0;
            var g = 0.0;
            var scale = 0.0;
            double f;
            double s;
            double h;
            double y;
            double z;
            for (i = 0; i < _cols; i++)
            {
                // l − 1 = i + 1 is the first column right of the diagonal, where both the column
                // updates and the row reflection start.
                l = i + 2;
                rv1[i] = scale * g;
                g = s = scale = 0;
                if (i < _rows)
                {
                    // Dividing the column by the sum of its absolute values before squaring guards
                    // the sum of squares against overflow and underflow; the scale is multiplied
                    // back in after the reflection.
                    for (jj = i; jj < _rows; jj++)
                    {
                        scale += Math.Abs(U[jj][i]);
                    }

                    if (scale != 0)
                    {
                        for (jj = i; jj < _rows; jj++)
                        {
                            U[jj][i] = U[jj][i] / scale;
                            s += U[jj][i] * U[jj][i];
                        }

                        f = U[i][i];
                        // Sign gives g the opposite sign to f, so f − g adds magnitudes instead of
                        // cancelling; the loop then applies the reflection to the columns on the
                        // right, and W[i] = scale·g is the new diagonal entry.
                        g = -Sign(Math.Sqrt(s), f);
                        h = f * g - s;
                        U[i][i] = f - g;

                        for (var j = l - 1; j < _cols; j++)
                        {
                            s = 0;
                            for (jj = i; jj < _rows; jj++)
                            {
                                s += U[jj][i] * U[jj][j];
                            }

                            f = s / h;
                            for (jj = i; jj < _rows; jj++)
                            {
                                U[jj][j] += f * U[jj][i];
                            }
                        }

                        for (jj = i; jj < _rows; jj++)
                        {
                            U[jj][i] *= scale;
                        }
                    }
                }

                W[i] = scale * g;

                g = s = scale = 0.0;
                // The row reflection clears row i beyond the superdiagonal and stores its vector
                // in rv1; it is skipped for the last column, which has no superdiagonal entry.
                if (i + 1 <= _rows && i + 1 != _cols)
                {
                    for (jj = l - 1; jj < _cols; jj++)
                    {
                        scale += Math.Abs(U[i][jj]);
                    }

                    if (scale != 0)
                    {
                        for (jj = l - 1; jj < _cols; jj++)
                        {
                            U[i][jj] = U[i][jj] / scale;
                            s += U[i][jj] * U[i][jj];
                        }

                        f = U[i][l - 1];
                        g = -Sign(Math.Sqrt(s), f);
                        h = f * g - s;
                        U[i][l - 1] = f - g;
                        for (jj = l - 1; jj < _cols; jj++)
                        {
                            rv1[jj] = U[i][jj] / h;
                        }

                        for (var j = l - 1; j < _rows; j++)
                        {
                            s = 0.0;
                            for (jj = l - 1; jj < _cols; jj++)
                            {
                                s += U[j][jj] * U[i][jj];
                            }

                            for (jj = l - 1; jj < _cols; jj++)
                            {
                                U[j][jj] += s * rv1[jj];
                            }
                        }

                        for (jj = l - 1; jj < _cols; jj++)
                        {
                            U[i][jj] *= scale;
                        }
                    }
                }

                anorm = Math.Max(anorm, Math.Abs(W[i]) + Math.Abs(rv1[i]));
            }

            // Builds V backwards from the last column, applying each stored right reflection from
            // row i of U to the trailing block already built; g carries rv1 of the row handled in
            // the previous pass.
            for (i = _cols - 1; i >= 0; i--)
            {
                if (i < _cols - 1)
                {
                    if (g != 0)
                    {
                        for (jj = l; jj < _cols; jj++)
                        {
                            V[jj][i] = U[i][jj] / U[i][l] / g;
                        }

                        for (jj = l; jj < _cols; jj++)
                        {
                            s = 0;
                            for (var j = l; j < _cols; j++)
                            {
                                s += U[i][j] * V[j][jj];
                            }

                            for (var j = l; j < _cols; j++)
                            {
                                V[j][jj] += s * V[j][i];
                            }
                        }
                    }

                    for (jj = l; jj < _cols; jj++)
                    {
                        V[i][jj] = V[jj][i] = 0;
                    }
                }

                // Each pass leaves a 1 on V's diagonal after zeroing the rest of row and column i
                // beyond it, so untouched parts of V stay as the identity.
                V[i][i] = 1;
                g = rv1[i];
                l = i;
            }

            // Builds U in place from the left reflections, walking back over min(rows, cols)
            // columns; a zero singular value leaves a zero column, and ++U[i][i] adds the identity
            // part of each reflection.
            for (i = Math.Min(_rows, _cols) - 1; i >= 0; i--)
            {
                l = i + 1;
                g = W[i];

                for (jj = l; jj < _cols; jj++)
                {
                    U[i][jj] = 0;
                }

                if (g != 0)
                {
                    g = 1 / g;
                    for (jj = l; jj < _cols; jj++)
                    {
                        s = 0;
                        for (var j = l; j < _rows; j++)
                        {
                            s += U[j][i] * U[j][jj];
                        }

                        f = s / U[i][i] * g;
                        for (var j = i; j < _rows; j++)
                        {
                            U[j][jj] += f * U[j][i];
                        }
                    }

                    for (jj = i; jj < _rows; jj++)
                    {
                        U[jj][i] *= g;
                    }
                }
                else
                {
                    for (jj = i; jj < _rows; jj++)
                    {
                        U[jj][i] = 0;
                    }
                }

                ++U[i][i];
            }

            // Diagonalises one singular value at a time from the last one upward; each k gets at
            // most 30 sweeps before an exception.
            for (var k = _cols - 1; k >= 0; k--)
            {
                int its;
                for (its = 0; its < 30; its++)
                {
                    flag = 1;
                    // Scans upward for the first negligible superdiagonal rv1[l], with l = 0
                    // always counting, which splits off the block l..k; a negligible W[nm] stops
                    // the scan with flag still set, so rv1[l] is cancelled below.
                    for (l = k; l >= 0; l--)
                    {
                        nm = l - 1;
                        if (l == 0 || Math.Abs(rv1[l]) <= Eps * anorm)
                        {
                            flag = 0;
                            break;
                        }

                        if (Math.Abs(W[nm]) <= Eps * anorm)
                        {
                            break;
                        }
                    }

                    // With a zero diagonal at nm, Givens rotations on U columns nm and i chase
                    // rv1[l] out of the matrix, so the block splits cleanly.
                    if (flag != 0)
                    {
                        c = 0;
                        s = 1;
                        for (i = l; i < k + 1; i++)
                        {
                            f = s * rv1[i];
                            rv1[i] = c * rv1[i];

                            if (Math.Abs(f) <= Eps * anorm)
                            {
                                break;
                            }

                            g = W[i];
                            h = Pythag(f, g);
                            W[i] = h;
                            h = 1 / h;
                            c = g * h;
                            s = -f * h;
                            for (jj = 0; jj < _rows; jj++)
                            {
                                y = U[jj][nm];
                                z = U[jj][i];
                                U[jj][nm] = y * c + z * s;
                                U[jj][i] = z * c - y * s;
                            }
                        }
                    }

                    z = W[k];
                    // When l == k, W[k] has converged; a negative value is made positive by
                    // negating V's column k, which leaves U·diag(W)·Vᵀ unchanged.
                    if (l == k)
                    {
                        if (z < 0.0)
                        {
                            W[k] = -z;
                            for (jj = 0; jj < _cols; jj++)
                            {
                                V[jj][k] = -V[jj][k];
                            }
                        }

                        break;
                    }

                    if (its == 29)
                    {
                        throw new InvalidOperationException("no convergence in 30 svdcmp iterations");
                    }

                    var x = W[l];
                    nm = k - 1;
                    y = W[nm];
                    g = rv1[nm];
                    h = rv1[k];
                    // Computes a shift from the trailing 2×2 block (diagonals x = W[l], y and z,
                    // superdiagonals g and h) so the sweep converges quickly toward W[k].
                    f = ((y - z) * (y + z) + (g - h) * (g + h)) / (2 * h * y);
                    g = Pythag(f, 1);
                    f = ((x - z) * (x + z) + h * (y / (f + Sign(g, f)) - h)) / x;
                    c = s = 1;

                    // Each step applies a right rotation to V columns jj and i and a left rotation
                    // to the same U columns, chasing the bulge down the bidiagonal while rv1 and W
                    // take the updated entries.
                    for (jj = l; jj <= nm; jj++)
                    {
                        i = jj + 1;
                        g = rv1[i];
                        y = W[i];
                        h = s * g;
                        g = c * g;
                        z = Pythag(f, h);
                        rv1[jj] = z;
                        c = f / z;
                        s = h / z;
                        f = x * c + g * s;
                        g = g * c - x * s;
                        h = y * s;
                        y *= c;
                        for (var j = 0; j < _cols; j++)
                        {
                            x = V[j][jj];
                            z = V[j][i];
                            V[j][jj] = x * c + z * s;
                            V[j][i] = z * c - x * s;
                        }

                        z = Pythag(f, h);
                        W[jj] = z;
                        // A zero z keeps the previous c and s instead of dividing by zero.
                        if (z != 0)
                        {
                            z = 1 / z;
                            c = f * z;
                            s = h * z;
                        }

                        f = c * g + s * y;
                        x = c * y - s * g;
                        for (var j = 0; j < _rows; j++)
                        {
                            y = U[j][jj];
                            z = U[j][i];
                            U[j][jj] = y * c + z * s;
                            U[j][i] = z * c - y * s;
                        }
                    }

                    // After the sweep the bulge has reached k; its new superdiagonal and diagonal
                    // are stored before the next convergence test.
                    rv1[l] = 0;
                    rv1[k] = f;
                    W[k] = x;
                }
            }
        }

        /// <summary>
        /// Shell sort of W into descending order that moves each U and V column with its singular
        /// value, followed by a sign fix for each column pair.
        /// </summary>
        private void Reorder()
        {
            int i;
            int j;
            int k;
            var gap = 1;
            var buffer = new double[_rows];
            var colBuffer = new double[_cols];

            // Find number of iterations
            do
            {
                // Gaps follow 1, 4, 13, 40…; this loop stops at the first gap above cols, and the
                // division by 3 below steps back through the smaller gaps. For cols = 3 it stops
                // at 4, so only the gap-1 pass runs, a plain insertion sort.
                gap *= 3;
                ++gap;
            } while (gap <= _cols);

            // loop over iterations ...
            do
            {
                gap /= 3;
                for (i = gap; i < _cols; i++)
                {
                    var biggie = W[i];
                    for (k = 0; k < _rows; k++)
                    {
                        buffer[k] = U[k][i];
                    }

                    for (k = 0; k < _cols; k++)
                    {
                        colBuffer[k] = V[k][i];
                    }

                    j = i;
                    // Shifts entries with smaller values up by one gap; the j < gap test stops
                    // before the index could go negative.
                    while (W[j - gap] < biggie)
                    {
                        W[j] = W[j - gap];
                        for (k = 0; k < _rows; k++)
                        {
                            U[k][j] = U[k][j - gap];
                        }

                        for (k = 0; k < _cols; k++)
                        {
                            V[k][j] = V[k][j - gap];
                        }

                        j -= gap;
                        if (j < gap)
                        {
                            break;
                        }
                    }

                    W[j] = biggie;
                    for (k = 0; k < _rows; k++)
                    {
                        U[k][j] = buffer[k];
                    }

                    for (k = 0; k < _cols; k++)
                    {
                        V[k][j] = colBuffer[k];
                    }
                }
            } while (gap > 1);

            // main loop
            for (k = 0; k < _cols; k++)
            {
                // Counts the negative entries in U and V column k; when more than (rows + cols) /
                // 2 in integer division are negative, both columns are negated. Negating both
                // keeps U·diag(W)·Vᵀ the same and picks one of the two equal sign choices
                // consistently. For a 3×3 matrix, at least 4 of the 6 entries must be negative.
                var s = 0;
                for (i = 0; i < _rows; i++)
                {
                    if (U[i][k] < 0)
                    {
                        s++;
                    }
                }

                for (j = 0; j < _cols; j++)
                {
                    if (V[j][k] < 0)
                    {
                        s++;
                    }
                }

                if (s > (_rows + _cols) / 2)
                {
                    for (i = 0; i < _rows; i++)
                    {
                        U[i][k] = -U[i][k];
                    }

                    for (j = 0; j < _cols; j++)
                    {
                        V[j][k] = -V[j][k];
                    }
                }
            }
        }

        private static double Pythag(double a, double b)
        {
            // Returns √(a² + b²) without squaring the larger value, avoiding overflow: Pythag(3,
            // 4) gives 4·√1.5625 = 5, and two zeros give 0.
            double absA = Math.Abs(a);
            double absB = Math.Abs(b);

            if (absA > absB)
            {
                return absA * Math.Sqrt(1.0 + Sqr(absB / absA));
            }

            return absB.Equals(0.0) ? 0.0 : absB * Math.Sqrt(1.0 + Sqr(absA / absB));
        }

        private static double Sqr(double x)
        {
            return x * x;
        }

        private static double Sign(double a, double b)
        {
            // Returns |a| with the sign of b, a zero b counting as positive: Sign(3, −1) = −3 and
            // Sign(−3, 0) = 3.
            return b >= 0.0 ? (a >= 0.0 ? a : -a) : (a >= 0.0 ? -a : a);
        }

        private static double[][] Mat(int rows, int cols)
        {
            // Builds a zero-filled jagged array of rows arrays with cols entries each, indexed
            // [row][column] as U and V are throughout.
            var result = new double[rows][];
            for (var i = 0; i < rows; i++)
            {
                result[i] = new double[cols];
            }

            return result;
        }
    }
}
