/*
 * Fits y as a linear combination of the x columns, optionally plus a constant, by having the SVD
 * helper solve the design matrix in the constructor, which also stores one residual per
 * observation. Every other member only reads the stored coefficients and residuals. Evaluate
 * applies the coefficients to a new point, the variance and standard deviation summarize the
 * residuals, and ToString prints the fitted equation with the residual quartiles.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Brimeto.Rw.Core.Utils;

namespace Brimeto.Rw.Core.Regression
{
    public class MultivariateLinearRegression
    {
        #region Construction

        public MultivariateLinearRegression(double[,] xs, double[] ys, bool withOffset = true)
        {
            if (xs == null)
                throw new ArgumentNullException("xs");
            if (ys == null)
                throw new ArgumentNullException("ys");

            // Each row of xs is one observation and each column one variable; at least one column
            // is required, and ys must have exactly one value per row.
            int numberOfObservations = xs.GetLength(0);
            int dimensionOfXs = xs.GetLength(1);
            if (dimensionOfXs == 0)
                throw new ArgumentException(dimensionOfXs.ToString(), "xs");
            if (numberOfObservations == 0 || ys.Length != numberOfObservations)
                throw new ArgumentException(ys.Length.ToString(), "ys");

            double[][] coefficientMatrix = new double[numberOfObservations][];
            for (int i = 0; i < numberOfObservations; i++)
            {
                // With an offset every design row gets an extra trailing column fixed at 1, so the
                // last coefficient becomes the intercept; for 3 variables the rows have length 4
                // and Coefficients[3] is the constant term.
                coefficientMatrix[i] = withOffset ? new double[dimensionOfXs + 1] : new double[dimensionOfXs];
                for (int j = 0; j < dimensionOfXs; j++)
                    coefficientMatrix[i][j] = xs[i,j];
                if (withOffset)
                    coefficientMatrix[i][dimensionOfXs] = 1;
            }

            var svd = new VectorMath.SVD(coefficientMatrix);

            Coefficients = svd.Solve(ys);


            DimensionXs = dimensionOfXs;
            HasOffset = withOffset;
            Residuals = new double[numberOfObservations];
            for (int i = 0; i < numberOfObservations; i++)
            {
                // Residuals are fitted value minus observed value, so a positive residual means
                // the model overshoots that observation.
                double val = withOffset ? Coefficients[dimensionOfXs] : 0;
                for (int j = 0; j < dimensionOfXs; j++)
                    val += Coefficients[j] * xs[i,j];
                Residuals[i] = val - ys[i];
            }
        }

        #endregion

        public int DimensionXs { get; private set; }
        public double[] Coefficients { get; private set; }
        public bool HasOffset { get; private set; }

        /// <summary>
        /// Takes exactly DimensionXs values, without the constant term. Example: Coefficients {2,
        /// -1, 5} with an offset and input (3, 4) give 5 + 2*3 - 1*4 = 7.
        /// </summary>
        public double Evaluate(params double[] xs)
        {
            if (xs == null || xs.Length != DimensionXs)
                throw new ArgumentException(DimensionXs.ToString(), "xs");

            double result = HasOffset ? Coefficients[DimensionXs] : 0;
            for (int i = 0; i < DimensionXs; i++)
                result += Coefficients[i] * xs[i];
            return result;
        }

        public double[] Residuals { get; private set; }

        public double ResidualsVariance
        {
            get
            {
                // Divides the sum of squared residuals by n - 1; residuals {1, -1, 2} give (1 + 1
                // + 4) / 2 = 3.
                return Residuals.Sum(s => s * s) / (Residuals.Length - 1);
            }
        }

        public double ResidualsStandardDeviation
        {
            get
            {
                return Math.Sqrt(ResidualsVariance);
            }
        }

        /// <summary>
        /// A new Quartiles is built from the residuals on every access, which is why ToString reads
        /// it once into a local.
        /// </summary>
        public Quartiles ResidualQuartilesAndOutliers
        {
            get
            {
                return new Quartiles(Residuals);
            }
        }

        /// <summary>
        /// The custom formats give every coefficient after the first an explicit sign, so terms
        /// read as "+ 0.5*x1" or "- 2.0*x2". The residual lines use a third format section so that
        /// exact zeros print as "~0.0". Invariant culture keeps the decimal point independent of
        /// machine settings.
        /// </summary>
        public override string ToString()
        {
            var format = NumberFormatInfo.InvariantInfo;
            var sb = new StringBuilder();
            sb.AppendFormat(format, "{0}D {1} and n={2}, std err: {3:F3}", DimensionXs, (HasOffset ? "with offset" : "without offset"), Residuals.Length, ResidualsStandardDeviation);
            sb.AppendLine();
            sb.AppendFormat(format, " {0:0.0##}*x0", Coefficients[0]);
            for (int i = 1; i < DimensionXs; i++)
                sb.AppendFormat(format, " {0:+ 0.0##;- 0.0##}*x{1}", Coefficients[i], i);
            if (HasOffset)
                sb.AppendFormat(format, " {0:+ 0.0##;- 0.0##}", Coefficients[DimensionXs]);
            sb.AppendLine();
            var qt = ResidualQuartilesAndOutliers;
            if (qt.Outliers.Length > 0)
            {
                sb.AppendFormat(format, " !! outliers[{0}] > 1.5 IQR !!", string.Join(" ", qt.Outliers));
                sb.AppendLine();
            }
            sb.AppendFormat(format, "Err Max    {0,7:+0.000;-0.000;~0.0  }", qt.Max);
            sb.AppendLine();
            sb.AppendFormat(format, "Err Q3     {0,7:+0.000;-0.000;~0.0  }", qt.Q3);
            sb.AppendLine();
            sb.AppendFormat(format, "Err Median {0,7:+0.000;-0.000;~0.0  }", qt.Median);
            sb.AppendLine();
            sb.AppendFormat(format, "Err Q1     {0,7:+0.000;-0.000;~0.0  }", qt.Q1);
            sb.AppendLine();
            sb.AppendFormat(format, "Err Min    {0,7:+0.000;-0.000;~0.0  }", qt.Min);
            return sb.ToString();
        }
    }
}
