/// <summary>
/// Eigenvectors and eigenvalues calculations.
/// </summary>
using System;
using System.Numerics;

namespace Brimeto.Rw.Core.VectorMath;

/// <summary>
/// Computes all eigenvalues, and optionally the eigenvectors, of a real square matrix inside the
/// constructor. The steps are balancing, reduction to upper Hessenberg form, shifted QR iteration,
/// back-transformation and sorting. The getters only read _wri and _zz, and their indices count in
/// the sorted order, which is descending by real part.
/// </summary>
public class EigenVectorDecomposition
{
    /// <summary>
    /// yesvec selects whether eigenvectors are produced. hessenb = true declares that the input is
    /// already upper Hessenberg, which skips Elmhes and Eltran. The array passed in becomes the
    /// working matrix, so the caller's array is overwritten.
    /// </summary>
    public EigenVectorDecomposition(double[,] matrix, bool yesvec, bool hessenb)
    {
        this.Initialize(matrix, yesvec, hessenb);
    }

    public EigenVectorDecomposition(double[,] matrix)
    {
        this.Initialize(matrix, true, false);
    }

    public EigenVectorDecomposition(Matrix3D m)
    {
        this.Initialize(m.ToArray2D(), true, false);
    }

    public double GetRealEigenValue(int index)
    {
        // Returns only the real part, so for a member of a complex pair the imaginary part is
        // lost.
        return this._wri[index].Real;
    }

    public Complex GetComplexEigenvalue(int index)
    {
        return this._wri[index];
    }

    /// <summary>
    /// Returns column index of _zz. For a complex pair, that column holds only the real part (first
    /// column of the pair) or the imaginary part (second column) of the pair's shared vector. When
    /// yesvec was false, the column is all zeros.
    /// </summary>
    public double[] GetEigenVector(int index)
    {
        double[] retval = new double[this._n];

        for (int i = 0; i < this._n; i++)
        {
            retval[i] = this._zz[i, index];
        }

        return retval;
    }

    public Complex[] GetComplexEigenVector(int index)
    {
        Complex[] retval = new Complex[this._n];

        for (int i = 0; i < this._n; i++)
        {
            // For a complex pair, the real parts sit in column index and the imaginary parts in
            // column index + 1. Index must therefore be the first column of the pair, and the last
            // index would read past the array.
            retval[i] = new Complex(this._zz[i, index], this._zz[i, index + 1]);
        }

        return retval;
    }

    /// <summary>
    /// The dimension is taken from the row count, so the matrix must be square.
    /// </summary>
    private int _n;

    /// <summary>
    /// This is the same array the caller passed, overwritten in turn by balancing, Hessenberg
    /// reduction and QR. After Hqr2Cpp it also holds the back-substituted vectors in its upper
    /// triangle.
    /// </summary>
    private double[,]? _a;

    /// <summary>
    /// Starts as the identity, collects the Elmhes transform and the QR rotations, and finally
    /// holds the eigenvectors as columns.
    /// </summary>
    private double[,]? _zz;

    /// <summary>
    /// Eigenvalues, written by Hqr or Hqr2Cpp at the row where they deflate and then reordered by
    /// the sort.
    /// </summary>
    private Complex[]? _wri;

    /// <summary>
    /// Per-row power-of-two factors chosen by Balance; each starts at 1, so untouched rows keep
    /// factor 1.
    /// </summary>
    private double[]? _scale;

    /// <summary>
    /// Pivot row chosen by Elmhes at step m. Only entries 1 to n - 2 are set, and Eltran replays
    /// them.
    /// </summary>
    private int[]? _perm;

    private void Initialize(double[,] matrix, bool yesvec, bool hessenb)
    {
        this._n = matrix.GetLength(0);
        this._a = matrix;
        this._zz = new double[this._n, this._n];
        this._wri = new Complex[this._n];
        this._scale = new double[this._n];
        this._perm = new int[this._n];

        for (int i = 0; i < this._n; i++)
        {
            this._scale[i] = 1.0;
            for (int j = 0; j < this._n; j++)
            {
                this._zz[i, j] = 0.0;
            }
        }

        // Balancing runs on both paths. Diagonal scaling keeps zero entries zero, so a Hessenberg
        // input stays Hessenberg.
        this.Balance(); // balance matrix
        if (!hessenb)
        {
            this.Elmhes(); // reduce to Hessenberg form
        }

        if (yesvec)
        {
            for (int i = 0; i < this._n; i++)
            {
                // The identity start lets Eltran and Hqr2Cpp build their transforms into _zz;
                // Balbak applies the scale factors last.
                this._zz[i, i] = 1.0; // initialize eigenvector matrix
            }

            if (!hessenb)
            {
                this.Eltran(); // accumulates similarity transformations
            }

            // Rounds the leading 3x3 block of the array that _a refers to, so the rounding reaches
            // the Hessenberg matrix that Hqr2Cpp works on. A smaller matrix is rounded whole.
            for (int i = 0; i < Math.Min(3, this._n); i++)
            {
                for (int j = 0; j < Math.Min(3, this._n); j++)
                {
                    matrix[i, j] = Math.Round(matrix[i, j], 10);
                }
            }

            this.Hqr2Cpp();   // reduces to quasi-triangular form
            this.Balbak();    // back-transform eigenvectors
            // Sortvecs moves each eigenvalue and its _zz column together, so indices stay matched.
            this.Sortvecs();  // sort
        }
        else
        {
            // On the eigenvalue-only path _zz stays all zero, and Sort moves only _wri.
            this.Hqr(); // reduces to quasi-triangular form
            this.Sort();
        }
    }

    private void Balance()
    {
        //   Balance transforms the matrix by rows and columns (similarity transformation)
        //   to have approximately the same norms over corresponding rows and columns.
        bool off = false;

        // Full sweeps over all rows repeat until one sweep changes nothing.
        while (!off)
        {
            off = true;
            for (int i = 0; i < this._n; i++)
            {
                double c = 0.0;
                double r = 0.0;
                for (int j = 0; j < this._n; j++)
                {
                    if (j == i)
                    {
                        continue;
                    }

                    r += Math.Abs(this._a![j, i]);
                    c += Math.Abs(this._a![i, j]);
                }

                // A row or column with no off-diagonal weight cannot be balanced by scaling. With
                // r = 0 the doubling loop below would never end, so it is skipped.
                if (r.Equals(0.0) || c.Equals(0.0))
                {
                    continue;
                }

                // f is a power of two. Each doubling of f multiplies r by 4, so r holds the column
                // sum times f². The loops stop once r·f² lies between c/2 and 2c. Powers of two
                // keep the scaling exact in binary floating point.
                double g = c / 2.0;
                double f = 1.0;
                double s = r + c;

                while (r < g)
                {
                    f *= 2.0;
                    r *= 4.0;
                }

                g = c * 2.0;
                while (r > g)
                {
                    f /= 2.0;
                    r /= 4.0;
                }

                // A scale is only kept when the new column sum r·f plus the new row sum c/f drops
                // below 95% of the old total. For example, r = 1 and c = 16 give f = 4, new sums 4
                // + 4 = 8 < 0.95·17, so row i is divided by 4 and column i is multiplied by 4.
                if ((r + c) / f < 0.95 * s)
                {
                    off = false;
                    g = 1.0 / f;
                    this._scale![i] *= f;
                    for (int j = 0; j < this._n; j++)
                    {
                        this._a[i, j] *= g;
                    }

                    for (int j = 0; j < this._n; j++)
                    {
                        this._a[j, i] *= f;
                    }
                }
            }
        }
    }

    private void Balbak()
    {
        //   Back transform the eigenvectors from the rebalanced to the original
        for (int i = 0; i < this._n; i++)
        {
            for (int j = 0; j < this._n; j++)
            {
                // Balance replaced A by D⁻¹AD with D = diag(_scale). An eigenvector x of the
                // balanced matrix is D·x for the original one, so row i is multiplied by
                // _scale[i].
                this._zz![i, j] *= this._scale![i];
            }
        }
    }

    /// <summary>
    /// Reduces _a to upper Hessenberg form by Gaussian elimination with pivoting, one column at a
    /// time. Each multiplier is left in the entry it zeros, and each pivot row is recorded in _perm
    /// for Eltran.
    /// </summary>
    private void Elmhes()
    {
        //   Reduces a matrix to upper Hessenberg form
        for (int m = 1; m < this._n - 1; m++)
        {
            // The pivot is the largest-magnitude entry of column m - 1 on or below row m.
            double x = 0;
            int i = m;
            for (int j = m; j < this._n; j++)
            {
                if (Math.Abs(this._a![j, m - 1]) <= Math.Abs(x))
                {
                    continue;
                }

                x = this._a[j, m - 1];
                i = j;
            }

            this._perm![m] = i;
            // Swapping rows i and m and then columns i and m keeps the step a similarity
            // transform. Rows start at column m - 1 because the entries to the left are already
            // zero.
            if (i != m)
            {
                for (int j = m - 1; j < this._n; j++)
                {
                    Swap(ref this._a[i, j], ref this._a[m, j]);
                }

                for (int j = 0; j < this._n; j++)
                {
                    Swap(ref this._a[j, i], ref this._a[j, m]);
                }
            }

            // If every candidate is zero, the column is already reduced and no elimination is
            // needed.
            if (x.Equals(0.0))
            {
                continue;
            }

            i = m + 1;

            while (i < this._n)
            {
                double y = this._a![i, m - 1];
                if (!y.Equals(0.0))
                {
                    // The multiplier y is stored where the zero would be, in a[i, m-1], for
                    // Eltran. Subtracting y·row m from row i and adding y·column i to column m
                    // form the matching similarity pair.
                    y /= x;
                    this._a[i, m - 1] = y;
                    for (int j = m; j < this._n; j++)
                    {
                        this._a[i, j] -= y * this._a[m, j];
                    }

                    for (int j = 0; j < this._n; j++)
                    {
                        this._a[j, m] += y * this._a[j, i];
                    }
                }

                i++;
            }
        }
    }

    /// <summary>
    /// Rebuilds the combined Elmhes transform in _zz from the stored multipliers and _perm, walking
    /// the steps backward from n - 2 to 1.
    /// </summary>
    private void Eltran()
    {
        //   Accumulates the transformations that were carried out by Elmhes
        for (int mp = this._n - 2; mp > 0; mp--)
        {
            for (int i = mp + 1; i < this._n; i++)
            {
                // The multipliers of step mp fill column mp of _zz below the diagonal.
                this._zz![i, mp] = this._a![i, mp - 1];
            }

            int j = this._perm![mp];
            if (j == mp)
            {
                continue;
            }

            // Replays the pivot swap of step mp: row j's entries from column mp move to row mp and
            // are cleared, and the unit entry moves to (j, mp).
            for (int i = mp; i < this._n; i++)
            {
                this._zz![mp, i] = this._zz[j, i];
                this._zz[j, i] = 0.0;
            }

            this._zz![j, mp] = 1.0;
        }
    }

    /// <summary>
    /// Finds the eigenvalues of the Hessenberg matrix by Francis double-shift QR. The work is
    /// confined to the active block from row l to row n, and roots deflate off the bottom one or
    /// two at a time.
    /// </summary>
    private void Hqr()
    {
        //   Determine eigenvalues of an upper Hessenberg matrix (no transformation Matrix)
        int k, l, m;

        double p = 0;
        double s = 0;
        double r = 0;
        double q = 0;

        // Sums entries on or above the sub-diagonal. It serves as the scale when both diagonal
        // neighbours of a sub-diagonal entry are zero.
        double anorm = 0;
        for (int i = 0; i < this._n; i++)
        {
            for (int j = Max(i - 1, 0); j < this._n; j++)
            {
                anorm += Math.Abs(this._a![i, j]);
            }
        }

        int n = this._n - 1;
        double t = 0;
        while (n >= 0)
        {
            int its = 0;
            // its counts sweeps for the current block. The do loop exits after any deflation,
            // because l + 1 < n then fails, so its restarts at 0 for each new root. t holds the
            // total exceptional shift subtracted so far.
            do
            {
                for (l = n; l > 0; l--)
                {
                    // Searches upward for the lowest row l whose sub-diagonal entry is negligible
                    // next to its diagonal neighbours. That entry is zeroed, and rows l to n then
                    // form an independent block.
                    double x = Math.Abs(this._a![l - 1, l - 1]) + Math.Abs(this._a[l, l]);
                    if (x.Equals(0.0))
                    {
                        x = anorm;
                    }

                    if (Math.Abs(this._a[l, l - 1]) <= 2.220446049250313E-16 * x)
                    {
                        this._a[l, l - 1] = 0.0;
                        break;
                    }
                }

                double y = this._a![n, n];
                if (l == n)
                {
                    //   One root found
                    this._wri![n--] = y + t;

                    continue;
                }

                double w = this._a[n - 1, n - 1];
                double x2 = this._a![n, n - 1] * this._a[n - 1, n];
                double z;
                // The 2x2 block [[w, a], [b, y]] with x2 = a·b has roots y + p ± √q, where p = (w
                // - y)/2 and q = p² + x2 is the discriminant.
                if (l == n - 1)
                {
                    //   Two roots found
                    p = 0.5 * (w - y);
                    q = (p * p) + x2;
                    z = Math.Sqrt(Math.Abs(q));
                    y += t;

                    if (q >= 0.0)
                    {
                        //   Real pair
                        z = p + Sign(z, p);
                        // Adding √q with p's sign avoids cancellation. The second root follows
                        // from (p + √q)(p - √q) = -x2. For example, w = 3, y = 1 and x2 = 0 give p
                        // = 1, z = 2, and roots 3 and 1.
                        this._wri![n - 1] = this._wri[n] = y + z;
                        if (!z.Equals(0.0))
                        {
                            this._wri[n] = y - (x2 / z);
                        }
                    }
                    else
                    {
                        //   Complex pair
                        this._wri![n] = new Complex(y + p, -z);
                        // For a complex pair y + p ± i√|q|, _wri[n] gets the negative imaginary
                        // part and _wri[n - 1] gets its conjugate.
                        this._wri[n - 1] = Complex.Conjugate(this._wri[n]);
                    }

                    n -= 2;
                    continue;
                }

                // Stops with an exception after 30 sweeps on one block without deflation.
                if (its == 30)
                {
                    throw new Exception("Too many iterations in hqr");
                }

                // At sweeps 10 and 20, the diagonal of the active block is shifted by y, which is
                // added into t, and the shift values are replaced by a fixed multiple of the last
                // two sub-diagonal magnitudes.
                if (its == 10 || its == 20)
                {
                    //   Form exceptional shift
                    t += y;
                    for (int i = 0; i < n + 1; i++)
                    {
                        this._a[i, i] -= y;
                    }

                    z = Math.Abs(this._a![n, n - 1]) + Math.Abs(this._a[n - 1, n - 2]);

                    w = y = 0.75 * z;
                    x2 = -0.4375 * z * z;
                }

                its++;

                // p, q and r are the scaled first column of the product of the two shifted
                // matrices, formed at row m. m moves up from n - 2 until two adjacent small
                // sub-diagonal entries let the sweep start there rather than at l.
                for (m = n - 2; m >= l; m--)
                {
                    //   Form shift and then look for 2 consecutive small sub-diagonal elements
                    z = this._a![m, m];
                    r = y - z;
                    s = w - z;
                    p = (((r * s) - x2) / this._a[m + 1, m]) + this._a[m, m + 1];
                    q = this._a[m + 1, m + 1] - z - r - s;
                    r = this._a[m + 2, m + 1];

                    s = Math.Abs(p) + Math.Abs(q) + Math.Abs(r);

                    p /= s;
                    q /= s;
                    r /= s;

                    if (m == l)
                    {
                        //   One consecutive pair found
                        break;
                    }

                    double u = Math.Abs(this._a[m, m - 1]) * (Math.Abs(q) + Math.Abs(r));
                    double v = Math.Abs(p) * (Math.Abs(this._a[m - 1, m - 1]) + Math.Abs(z) + Math.Abs(this._a[m + 1, m + 1]));
                    if (u <= 2.220446049250313E-16 * v)
                    {
                        break;
                    }
                }

                // Clears the entries two and three below the diagonal in the sweep range. This
                // way, Elmhes multipliers or fill from earlier sweeps are not read as matrix
                // entries.
                for (int i = m; i < n - 1; i++)
                {
                    //   Determine one row transformation
                    this._a![i + 2, i] = 0.0;
                    if (i != m)
                    {
                        this._a[i + 2, i - 1] = 0.0;
                    }
                }

                // Chases the bulge down from k = m to n - 1 with 3-element Householder
                // reflections. At k = n - 1, r stays 0, giving a 2-element reflection. For k > m,
                // the vector is read from the bulge in column k - 1 and normalized by its 1-norm
                // y.
                for (k = m; k < n; k++)
                {
                    //  Determine one column transformation
                    if (k != m)
                    {
                        p = this._a![k, k - 1];
                        q = this._a[k + 1, k - 1];
                        r = 0.0;
                        if (k + 1 != n)
                        {
                            r = this._a[k + 2, k - 1];
                        }

                        y = Math.Abs(p) + Math.Abs(q) + Math.Abs(r);
                        if (!y.Equals(0.0))
                        {
                            p /= y;
                            q /= y;
                            r /= y;
                        }
                    }

                    // s takes p's sign so that p + s cannot cancel; s = 0 means there is nothing
                    // to reflect at this k.
                    s = Sign(Math.Sqrt(p * p + q * q + r * r), p);

                    if (s.Equals(0.0))
                    {
                        continue;
                    }

                    // At k = m the existing sub-diagonal entry is only negated, and it is left
                    // alone when m = l. Later k write -s·y, the reflected bulge length, which
                    // removes the bulge below it.
                    if (k == m)
                    {
                        if (l != m)
                        {
                            this._a![k, k - 1] = -this._a[k, k - 1];
                        }
                    }
                    else
                    {
                        this._a![k, k - 1] = -s * y;
                    }

                    p += s;
                    y = p / s;
                    w = q / s;
                    z = r / s;
                    q /= p;
                    r /= p;
                    // The row update covers only columns k to n of the active block.
                    for (int j = k; j < n + 1; j++)
                    {
                        //  Row modification
                        p = this._a[k, j] + q * this._a[k + 1, j];
                        if (k + 1 != n)
                        {
                            p += r * this._a[k + 2, j];
                            this._a[k + 2, j] -= p * z;
                        }

                        this._a[k + 1, j] -= p * w;
                        this._a[k, j] -= p * y;
                    }

                    // Rows below k + 3 are zero in columns k to k + 2, so the column update stops
                    // at min(n, k + 3).
                    int mmin = (n < k + 3) ? n : k + 3;
                    for (int i = l; i < mmin + 1; i++)
                    {
                        //  Column modification
                        p = (y * this._a![i, k]) + (w * this._a[i, k + 1]);
                        if (k + 1 != n)
                        {
                            p += z * this._a[i, k + 2];
                            this._a[i, k + 2] -= p * r;
                        }

                        this._a[i, k + 1] -= p * q;
                        this._a[i, k] -= p;
                    }
                }
            }
            while (l + 1 < n);
        }
    }

    /// <summary>
    /// Runs the same double-shift sweep as Hqr, with three differences. Every transform is applied
    /// to the full matrix and collected into _zz. Each deflated real 2x2 block is rotated to upper
    /// triangular form. A back-substitution then turns the quasi-triangular result into
    /// eigenvectors.
    /// </summary>
    private void Hqr2Cpp()
    {
        //   Determine eigenvalues/vectors of an upper Hessenberg matrix
        double w, x, y;
        double p = 0.0;
        double q = 0.0;
        double r = 0.0;
        double s = 0.0;
        double z = 0.0;
        double anorm = 0.0;

        int i, j, k;
        int l, m;

        // This norm also scales the zero-pivot and complex-divisor replacements in the
        // back-substitution.
        for (i = 0; i < this._n; i++)
        {
            // compute matrix norm for possible use in locating single small subdiagonal element
            for (j = Max(i - 1, 0); j < this._n; j++)
            {
                anorm += Math.Abs(this._a![i, j]);
            }
        }

        int n = this._n - 1;
        double t = 0.0;

        while (n >= 0)
        {
            int its = 0;

            do
            {
                // look for small sub-diagonal element
                for (l = n; l > 0; l--)
                {
                    s = Math.Abs(this._a![l - 1, l - 1]) + Math.Abs(this._a[l, l]);
                    if (s.Equals(0.0))
                    {
                        s = anorm;
                    }

                    // A NaN sum stops the search at the current l instead of testing further rows.
                    if (double.IsNaN(s))
                    {
                        break;
                    }

                    // Here the tolerance is 2e-10 of the diagonal sum.
                    if (Math.Abs(this._a[l, l - 1]) <= 2e-10 * s)
                    {
                        this._a[l, l - 1] = 0.0;
                        break;
                    }
                }

                x = this._a![n, n];
                // For a single root, the unshifted value is also written back to a[n, n], because
                // the back-substitution reads eigenvalues from the diagonal as a[i, i] - p.
                if (l == n)
                {
                    // found one root
                    this._wri![n] = this._a[n, n] = x += t;
                    n--;
                }
                else
                {
                    y = this._a[n - 1, n - 1];
                    w = this._a[n, n - 1] * this._a[n - 1, n];

                    if (l == n - 1)
                    {
                        // found more roots
                        p = 0.5 * (y - x);
                        q = (p * p) + w;
                        z = Math.Sqrt(Math.Abs(q));

                        x += t;

                        // Both diagonal entries get t back for the same reason as for a single
                        // root.
                        this._a[n, n] = x;
                        this._a[n - 1, n - 1] = y + t;

                        if (q >= 0.0)
                        {
                            // real pair
                            z = p + Sign(z, p);
                            this._wri![n - 1] = this._wri[n] = x + z;
                            if (!z.Equals(0.0))
                            {
                                this._wri[n] = x - (w / z);
                            }

                            // A Givens rotation, normalized so p² + q² = 1, is built from the
                            // sub-diagonal entry and z and makes the block upper triangular. It is
                            // applied to rows n - 1 and n through the last column, to columns n -
                            // 1 and n for rows 0 to n, and to _zz.
                            x = this._a[n, n - 1];
                            s = Math.Abs(x) + Math.Abs(z);
                            p = x / s;
                            q = z / s;
                            r = Math.Sqrt((p * p) + (q * q));
                            p /= r;
                            q /= r;

                            //   Do row modification
                            for (j = n - 1; j < this._n; j++)
                            {
                                z = this._a[n - 1, j];
                                this._a[n - 1, j] = (q * z) + (p * this._a[n, j]);
                                this._a[n, j] = (q * this._a[n, j]) - (p * z);
                            }

                            //   Do column modification
                            for (i = 0; i <= n; i++)
                            {
                                z = this._a[i, n - 1];
                                this._a[i, n - 1] = (q * z) + (p * this._a[i, n]);
                                this._a[i, n] = (q * this._a[i, n]) - (p * z);
                            }

                            // accumulate transformations
                            for (i = 0; i < this._n; i++)
                            {
                                z = this._zz![i, n - 1];
                                this._zz[i, n - 1] = (q * z) + (p * this._zz[i, n]);
                                this._zz[i, n] = (q * this._zz[i, n]) - (p * z);
                            }
                        }
                        else
                        {
                            //   Complex pair
                            this._wri![n] = new Complex(x + p, -z);

                            this._wri[n - 1] = Complex.Conjugate(this._wri[n]);
                        }

                        n -= 2;
                    }
                    else
                    {
                        //   No roots found; continue iteration
                        if (its > 1000000)
                        {         // prevent an infinite loop
                            // Allows up to a million sweeps per block before giving up.
                            throw new System.Exception("Too many iterations in hqr");
                        }

                        // Exceptional shifts happen at sweeps 10 and 30 here.
                        if (its == 10 || its == 30)
                        {
                            // now form exceptional shift
                            t += x;
                            for (i = 0; i < n + 1; i++)
                            {
                                this._a![i, i] -= x;
                            }

                            s = Math.Abs(this._a![n, n - 1]) + Math.Abs(this._a[n - 1, n - 2]);
                            y = x = 0.75 * s;
                            w = -0.4375 * s * s;
                        }

                        its++;

                        //   Form shift
                        for (m = n - 2; m >= l; m--)
                        {
                            // This forms the same shift and start-row search as Hqr, with 2e-10 as
                            // the tolerance.
                            z = this._a![m, m];

                            r = x - z;
                            s = y - z;
                            p = (((r * s) - w) / this._a[m + 1, m]) + this._a[m, m + 1];
                            q = this._a[m + 1, m + 1] - z - r - s;
                            r = this._a[m + 2, m + 1];

                            s = Math.Abs(p) + Math.Abs(q) + Math.Abs(r);
                            p /= s;
                            q /= s;
                            r /= s;
                            if (m == l)
                            {
                                //   One pair of consecutive small sub-diagonal elements has been found
                                break;
                            }

                            double u = Math.Abs(this._a[m, m - 1]) * (Math.Abs(q) + Math.Abs(r));
                            double v = Math.Abs(p) * (Math.Abs(this._a[m - 1, m - 1]) + Math.Abs(z) + Math.Abs(this._a[m + 1, m + 1]));
                            if (u <= 2e-10 * v)
                            {
                                break;
                            }
                        }

                        // Clears leftover entries below the sub-diagonal, as in Hqr.
                        for (i = m; i < n - 1; i++)
                        {
                            // determine one row modification
                            this._a![i + 2, i] = 0.0;
                            if (i != m)
                            {
                                this._a[i + 2, i - 1] = 0.0;
                            }
                        }

                        // This is the same reflection sweep as Hqr, but applied to the whole
                        // matrix.
                        for (k = m; k < n; k++)
                        {
                            // determine one column modification
                            if (k != m)
                            {
                                p = this._a![k, k - 1];
                                q = this._a[k + 1, k - 1];
                                r = 0.0;
                                if (k + 1 != n)
                                {
                                    r = this._a[k + 2, k - 1];
                                }

                                x = Math.Abs(p) + Math.Abs(q) + Math.Abs(r);
                                if (!x.Equals(0.0))
                                {
                                    p /= x;
                                    q /= x;
                                    r /= x;
                                }
                            }

                            s = Sign(Math.Sqrt((p * p) + (q * q) + (r * r)), p);

                            if (s.Equals(0.0))
                            {
                                continue;
                            }

                            if (k == m)
                            {
                                if (l != m)
                                {
                                    this._a![k, k - 1] = -this._a[k, k - 1];
                                }
                            }
                            else
                            {
                                this._a![k, k - 1] = -s * x;
                            }

                            p += s;
                            x = p / s;
                            y = q / s;
                            z = r / s;
                            q /= p;
                            r /= p;

                            // Rows are updated through the last column, not just to n, because the
                            // full triangular matrix is needed for the eigenvectors.
                            for (j = k; j < this._n; j++)
                            {
                                // row modification
                                p = this._a[k, j] + (q * this._a[k + 1, j]);
                                if (k + 1 != n)
                                {
                                    p += r * this._a[k + 2, j];
                                    this._a[k + 2, j] -= p * z;
                                }

                                this._a[k + 1, j] -= p * y;
                                this._a[k, j] -= p * x;
                            }

                            // The column update starts at row 0 rather than at l, for the same
                            // reason.
                            int mmin = (n < k + 3) ? n : k + 3;
                            for (i = 0; i < mmin + 1; i++)
                            {
                                // column modification
                                p = (x * this._a![i, k]) + (y * this._a[i, k + 1]);
                                if (k + 1 != n)
                                {
                                    p += z * this._a[i, k + 2];
                                    this._a[i, k + 2] -= p * r;
                                }

                                this._a[i, k + 1] -= p * q;
                                this._a[i, k] -= p;
                            }

                            // accumulate transformations
                            for (i = 0; i < this._n; i++)
                            {
                                // Each reflection is also applied to the columns of _zz, so _zz
                                // stays the product of all transforms.
                                p = (x * this._zz![i, k]) + (y * this._zz[i, k + 1]);
                                if (k + 1 != n)
                                {
                                    p += z * this._zz[i, k + 2];
                                    this._zz[i, k + 2] -= p * r;
                                }

                                this._zz[i, k + 1] -= p * q;
                                this._zz[i, k] -= p;
                            }
                        }
                    }
                }
            }
            while (l + 1 < n);
        }

        // A zero Hessenberg norm means every eigenvalue is zero. _zz is then left as accumulated,
        // and no back-substitution runs.
        if (anorm.Equals(0.0))
        {
            return;
        }

        //      Determine eigenvectors of real upper Hessenberg matrix
        for (n = this._n - 1; n >= 0; n--)
        {
            // Walks n from the last eigenvalue up and solves (T - λI)x = 0 upward in column n of
            // _a, or in columns na and n for a complex λ, where T is the quasi-triangular matrix.
            // An eigenvalue with q > 0 takes neither branch, because its vector is built together
            // with its partner at n.
            p = this._wri![n].Real;
            q = this._wri[n].Imaginary;
            int na = n - 1;

            if (q.Equals(0.0))
            {
                //   Real vector
                m = n;
                // The last component is set to 1 and the rest are solved upward; m marks the first
                // row already solved in column n.
                this._a![n, n] = 1.0;
                for (i = n - 1; i >= 0; i--)
                {
                    w = this._a[i, i] - p;
                    r = 0.0;
                    for (j = m; j <= n; j++)
                    {
                        r += this._a[i, j] * this._a[j, n];
                    }

                    // A negative imaginary part marks the lower row of a 2x2 block. Its values are
                    // saved in z and s and solved together with the row above on the next pass.
                    if (this._wri[i].Imaginary < 0.0)
                    {
                        // solve real equations
                        z = w;
                        s = r;
                    }
                    else
                    {
                        m = i;
                        t = this._wri[i].Imaginary;
                        if (t.Equals(0.0))
                        {
                            x = w;

                            // A zero pivot, as from a repeated eigenvalue, is replaced by
                            // 2e-10·anorm so the division stays finite.
                            if (x.Equals(0.0))
                            {
                                x = 2e-10 * anorm;
                            }

                            this._a[i, n] = -r / x;
                        }
                        else
                        {
                            // solve complex equations
                            x = this._a[i, i + 1];
                            // For the 2x2 block, both unknowns are solved together. The second one
                            // is divided by the larger of x and z.
                            y = this._a[i + 1, i];
                            q = Sqr(this._wri[i].Real - p) + Sqr(this._wri[i].Imaginary);
                            t = ((x * s) - (z * r)) / q;
                            this._a[i, n] = t;
                            if (Math.Abs(x) > Math.Abs(z))
                            {
                                this._a[i + 1, n] = (-r - (w * t)) / x;
                            }
                            else
                            {
                                this._a[i + 1, n] = (-s - (y * t)) / z;
                            }
                        }

                        // overflow control
                        t = Math.Abs(this._a[i, n]);
                        // Entries i to n are divided by t when 2e-10·t² > 1, which means t above
                        // about 70711, so later products stay in range. Scaling the vector does
                        // not change its direction.
                        if ((2e-10 * t * t) <= 1.0)
                        {
                            continue;
                        }

                        for (j = i; j <= n; j++)
                        {
                            this._a[j, n] /= t;
                        }
                    }
                }
            }
            else if (q < 0.0)
            {
                //  Complex eigenvector
                m = na;
                // For λ = p + iq with q < 0, column na holds real parts and column n holds
                // imaginary parts. The na component is taken from whichever off-diagonal of the
                // block is larger, to avoid a small divisor.
                if (Math.Abs(this._a![n, na]) > Math.Abs(this._a[na, n]))
                {
                    // build complex eigenvector
                    this._a[na, na] = q / this._a[n, na];
                    this._a[na, n] = -(this._a[n, n] - p) / this._a[n, na];
                }
                else
                {
                    Complex cdiv = new Complex(0.0, -this._a[na, n]) / new Complex(this._a[na, na] - p, q);
                    this._a[na, na] = cdiv.Real;
                    this._a[na, n] = cdiv.Imaginary;
                }

                // The last component is set to i, that is real 0 and imaginary 1.
                this._a[n, na] = 0.0;
                this._a[n, n] = 1.0;

                for (i = n - 2; i >= 0; i--)
                {
                    w = this._a[i, i] - p;
                    double ra = 0.0;
                    double sa = 0.0;
                    for (j = m; j <= n; j++)
                    {
                        ra += this._a[i, j] * this._a[j, na];
                        sa += this._a[i, j] * this._a[j, n];
                    }

                    // As in the real case, a negative imaginary part defers the lower row of a 2x2
                    // block to the next pass.
                    if (this._wri[i].Imaginary < 0.0)
                    {
                        // complex equations
                        z = w;
                        r = ra;
                        s = sa;
                    }
                    else
                    {
                        m = i;
                        t = this._wri[i].Imaginary;
                        if (t.Equals(0.0))
                        {
                            // real eigenvector
                            // real equations
                            Complex cdiv = new Complex(-ra, -sa) / new Complex(w, q);
                            this._a[i, na] = cdiv.Real;
                            this._a[i, n] = cdiv.Imaginary;
                        }
                        else
                        {
                            // complex eigenvector
                            // complex equations
                            x = this._a[i, i + 1];
                            y = this._a[i + 1, i];
                            double vr = Sqr(this._wri[i].Real - p) + Sqr(this._wri[i].Imaginary) - (q * q);
                            double vi = 2.0 * q * (this._wri[i].Real - p);
                            // If vr and vi are both zero, the complex divisor would be zero, so a
                            // small multiple of anorm takes its place.
                            if (vr.Equals(0.0) && vi.Equals(0.0))
                            {
                                vr = 2e-10 * anorm * (Math.Abs(w) + Math.Abs(q) + Math.Abs(x) + Math.Abs(y) + Math.Abs(z));
                            }

                            Complex cdiv = new Complex((x * r) - (z * ra) + (q * sa), (x * s) - (z * sa) - (q * ra)) / new Complex(vr, vi);
                            this._a[i, na] = cdiv.Real;
                            this._a[i, n] = cdiv.Imaginary;
                            if (Math.Abs(x) > (Math.Abs(z) + Math.Abs(q)))
                            {
                                this._a[i + 1, na] = (-ra - (w * this._a[i, na]) + (q * this._a[i, n])) / x;
                                this._a[i + 1, n] = (-sa - (w * this._a[i, n]) - (q * this._a[i, na])) / x;
                            }
                            else
                            {
                                cdiv = new Complex(-r - (y * this._a[i, na]), -s - (y * this._a[i, n])) / new Complex(z, q);
                                this._a[i + 1, na] = cdiv.Real;
                                this._a[i + 1, n] = cdiv.Imaginary;
                            }
                        }
                    }

                    // overflow control
                    t = Max(Math.Abs(this._a[i, na]), Math.Abs(this._a[i, n]));
                    // Same overflow guard as for real vectors, applied to both columns and using
                    // the larger magnitude.
                    if ((2e-10 * t * t) > 1.0)
                    {
                        for (j = i; j <= n; j++)
                        {
                            this._a[j, na] /= t;
                            this._a[j, n] /= t;
                        }
                    }
                }   // end back substitution for vectors of isolated roots
            }

            // end Complex vector
        }

        //   End back substitution. Vectors of isolated roots
        //   Multiply by transformation matrix to give vectors of original full Matrix.
        //   Save eigenvectors and continue with the next one
        for (j = this._n - 1; j >= 0; j--)
        {
            // The final vectors are _zz times the upper triangular vector matrix in _a, and k
            // stops at j because _a is zero below that. The enclosing loop runs j downward so the
            // product can be done in place: column j needs only columns 0 to j of _zz, which are
            // not yet overwritten.
            for (i = 0; i < this._n; i++)
            {
                z = 0.0;
                for (k = 0; k <= j; k++)
                {
                    z += this._zz![i, k] * this._a![k, j];
                }

                this._zz![i, j] = z;
            }
        }

        // end eigenvectors
    }

    private void Sort()
    {
        // Stable insertion sort of _wri, descending by real part. Equal real parts keep their
        // order, so a conjugate pair whose real part no other eigenvalue shares stays adjacent and
        // in order.
        for (int i = 1; i < this._n; i++)
        {
            Complex temp = this._wri![i];
            int j = i - 1;
            while (j >= 0)
            {
                if (this._wri![j].Real >= temp.Real)
                {
                    break;
                }

                this._wri![j + 1] = this._wri[j];
                j--;
            }

            this._wri![j + 1] = temp;
        }
    }

    private void Sortvecs()
    {
        // Holds the column being placed, since shifting the larger ones right overwrites its slot.
        double[] temp = new double[this._n];

        // Same insertion sort, moving _zz columns with their eigenvalues. For example, real parts
        // [1, 3, 2] become [3, 1, 2] and then [3, 2, 1].
        for (int i = 1; i < this._n; i++)
        {
            Complex wTemp = this._wri![i];
            for (int k = 0; k < this._n; k++)
            {
                temp[k] = this._zz![k, i];
            }

            int j = i - 1;
            while (j >= 0)
            {
                if (this._wri![j].Real >= wTemp.Real)
                {
                    break;
                }

                this._wri![j + 1] = this._wri[j];
                for (int k = 0; k < this._n; k++)
                {
                    this._zz![k, j + 1] = this._zz[k, j];
                }

                j--;
            }

            this._wri![j + 1] = wTemp;
            for (int k = 0; k < this._n; k++)
            {
                this._zz![k, j + 1] = temp[k];
            }
        }
    }

    /// <summary>
    /// Returns the magnitude of a with the sign of b; b = 0 counts as positive. NaN is handled
    /// first and returns a unchanged.
    /// </summary>
    private static double Sign(double a, double b)
    {
        if (double.IsNaN(b))
        {
            return a;
        }

        return b >= 0 ? Math.Abs(a) : -Math.Abs(a);
    }

    private static int Max(int a, int b)
    {
        return (a > b) ? a : b;
    }

    private static double Max(double a, double b)
    {
        return (a > b) ? a : b;
    }

    /// <summary>
    /// Exchanges two matrix entries in place through ref parameters.
    /// </summary>
    private static void Swap(ref double a, ref double b)
    {
        double swap = b;
        double temp = a;
        a = swap;
        b = temp;
    }

    private static double Sqr(double x)
    {
        return x * x;
    }
}
