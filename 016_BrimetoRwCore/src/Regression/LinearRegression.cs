/*
 * Fits a straight line y = a + b·x by least squares and keeps the intercept, slope, their standard
 * errors and the residual sum of squares.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.Regression
{
    public class LinearRegression
    {
        public LinearRegression(double[] xs, double[] ys)
        {
            int n = xs.Length;
            if (ys.Length != n) {
                throw new ArgumentException("xs.Length == " + n + " != " + ys.Length + " == ys.Length");
            }

            if (n < 2) {
                throw new ArgumentException("not enough data, n=" + n);
            }

            // first pass
            double sumx = 0.0, sumy = 0.0;
            // Example: xs 0, 1, 2 and ys 1, 3, 5 give a mean x of 1, a squared-deviation sum of 2,
            // a cross sum of 4, a slope of 2, an intercept of (9 − 3·2)/3 = 1 and a residual sum
            // of 0.
            for (int i = 0; i < n; i++) {
                sumx += xs[i];
                sumy += ys[i];
            }

            double xbar = sumx / n;

            double yybar = 0d;
            double b = 0d;
            for (int i = 0; i < n; i++) {
                double dx = xs[i] - xbar;
                yybar += dx * dx;
                b += dx * ys[i];
            }

            // yybar holds the sum of squared x deviations; if all xs are equal, it is 0 and the
            // slope comes out NaN or infinite.
            b /= yybar;
            double a = (sumy - sumx * b) / n;

            // second pass: compute summary statistics
            double fit = 0.0;
            for (int i = 0; i < n; i++) {
                double fi = ys[i] - a - b * xs[i];
                fit += fi * fi;
            }

            double sigmaB = Math.Sqrt(1.0 / yybar);
            // The residual standard error uses n − 2 degrees of freedom; with exactly two points
            // it is set to 0, so both sigmas are 0.
            double df = n > 2 ? Math.Sqrt(fit / (n - 2)) : 0;
            // This equals the residual error times √(1/n + mean x² / yybar).
            double sigmaA = Math.Sqrt((1.0 + sumx * sumx / (n * yybar)) / n) * df;
            sigmaB *= df;
            this.Intercept = a;
            this.Slope = b;
            this.SigmaIntercept = sigmaA;
            this.SigmaSlope = sigmaB;
            this.Chi2 = fit;
        }

        public double Intercept { get; }

        public double Slope { get; }

        public double SigmaIntercept { get; }

        public double SigmaSlope { get; }

        public double Chi2 { get; }

        public double Evaluate(double x)
        {
            return this.Intercept + this.Slope * x;
        }

        public override string ToString()
        {
            // Uses the invariant culture with two decimals, and the slope always shows its sign,
            // as in y=1.00+2.00*x.
            return string.Format(NumberFormatInfo.InvariantInfo, "y={0:F}{1:+0.00;-0.00}*x  with chi²={2:F} sigA={3:F} sigB={4:F}",
                this.Intercept, this.Slope, this.Chi2, this.SigmaIntercept, this.SigmaSlope);
        }
    }
}
