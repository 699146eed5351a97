/*
 * A dense matrix of doubles for the least-squares and transformation code: rows x columns, zero
 * filled, with transpose, Gauss-Jordan inversion (partial pivoting; a singular matrix throws
 * ArithmeticException), product and difference.
 */
using System;

namespace RenlaRex
{
   /// <summary>
   /// Values live in one rectangular array that is allocated once, so a matrix keeps its size; only
   /// the indexer changes its entries.
   /// </summary>
   public class Matrix
   {
      private readonly double[,] m;

      public Matrix(int rows, int cols)
      {
         m = new double[rows, cols];
      }

      public int Rows { get { return m.GetLength(0); } }

      public int Cols { get { return m.GetLength(1); } }

      public double this[int row, int col]
      {
         get { return m[row, col]; }
         set { m[row, col] = value; }
      }

      /// <summary>
      /// Builds a new Cols x Rows matrix and leaves this one unchanged; a 2x3 input gives a 3x2
      /// result with t[j, i] = m[i, j].
      /// </summary>
      public Matrix Transpose()
      {
         Matrix t = new Matrix(Cols, Rows);
         for (int i = 0; i < Rows; i++)
            for (int j = 0; j < Cols; j++)
               t[j, i] = m[i, j];
         return t;
      }

      /// <summary>
      /// Row operations run on a clone, so this matrix is left unchanged; inv starts as the
      /// identity and receives every operation applied to a, so once a has become the identity, inv
      /// holds the inverse.
      /// </summary>
      public Matrix Invert()
      {
         if (Rows != Cols)
            throw new ArithmeticException("Matrix is not square");
         int n = Rows;
         double[,] a = (double[,])m.Clone();
         Matrix inv = new Matrix(n, n);
         for (int i = 0; i < n; i++)
            inv[i, i] = 1;
         for (int c = 0; c < n; c++)
         {
            // Picks the row at or below c with the largest magnitude in column c, which keeps the
            // division by the pivot as stable as possible.
            int p = c;
            for (int r = c + 1; r < n; r++)
               if (Math.Abs(a[r, c]) > Math.Abs(a[p, c]))
                  p = r;
            // A pivot below 1e-300 in magnitude counts as zero.
            if (Math.Abs(a[p, c]) < 1e-300)
               throw new ArithmeticException("Matrix is singular");
            // Swaps whole rows in both a and inv so that they stay in step.
            for (int j = 0; j < n; j++)
            {
               double t = a[c, j]; a[c, j] = a[p, j]; a[p, j] = t;
               t = inv[c, j]; inv[c, j] = inv[p, j]; inv[p, j] = t;
            }
            double d = a[c, c];
            for (int j = 0; j < n; j++)
            {
               a[c, j] /= d;
               inv[c, j] /= d;
            }
            // Clears column c in every other row, above as well as below, so no back substitution
            // is needed; rows already zero in column c are skipped.
            for (int r = 0; r < n; r++)
            {
               if (r == c || a[r, c] == 0)
                  continue;
               double f = a[r, c];
               for (int j = 0; j < n; j++)
               {
                  a[r, j] -= f * a[c, j];
                  inv[r, j] -= f * inv[c, j];
               }
            }
         }
         // For [[0,2],[1,0]]: column 0 pivots on row 1 and the rows swap, column 1 divides row 1
         // by 2, and the result is [[0,1],[0.5,0]].
         return inv;
      }

      /// <summary>
      /// Each entry is the dot product of a row of a with a column of b; a 2x3 times a 3x1 gives a
      /// 2x1.
      /// </summary>
      public static Matrix operator *(Matrix a, Matrix b)
      {
         if (a.Cols != b.Rows)
            throw new ArithmeticException("Matrix dimensions do not match");
         Matrix r = new Matrix(a.Rows, b.Cols);
         for (int i = 0; i < a.Rows; i++)
            for (int j = 0; j < b.Cols; j++)
            {
               double s = 0;
               for (int k = 0; k < a.Cols; k++)
                  s += a[i, k] * b[k, j];
               r[i, j] = s;
            }
         return r;
      }

      /// <summary>
      /// Subtracts entry by entry, so both operands need the same shape.
      /// </summary>
      public static Matrix operator -(Matrix a, Matrix b)
      {
         if (a.Rows != b.Rows || a.Cols != b.Cols)
            throw new ArithmeticException("Matrix dimensions do not match");
         Matrix r = new Matrix(a.Rows, a.Cols);
         for (int i = 0; i < a.Rows; i++)
            for (int j = 0; j < a.Cols; j++)
               r[i, j] = a[i, j] - b[i, j];
         return r;
      }
   }
}
