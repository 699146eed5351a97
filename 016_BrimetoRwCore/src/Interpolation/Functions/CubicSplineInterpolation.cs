/*
 * Builds a cubic spline through ordered samples, treating every output dimension as its own curve
 * over the same xs. The constructor solves once for the second derivative at each knot and stores
 * it in _y2. Evaluate then only finds the interval through the base class's Locate and blends the
 * two neighbouring samples, adding a cubic correction from their second derivatives. The ends are
 * natural (zero curvature) when requested or when there are fewer than four points; otherwise they
 * are clamped to end slopes estimated from the four outermost points on each side.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace Brimeto.Rw.Core.Interpolation.Functions {
	/// <summary>
	/// N-dimensional interpolation using cubic splines (n-dimensional input and n-dimensional output)
	/// </summary>
	public class CubicSplineInterpolation: InterpolationBase {
		/// <summary>
		/// Second derivative of the spline at each knot, indexed [knot][dimension]; every row is
		/// filled during construction, so it is complete before any Evaluate call.
		/// </summary>
		private readonly double[][] _y2;

		/// <summary>
		/// Initialize a <see cref="CubicSplineInterpolation"/> based on the given input data xs and ys
		/// </summary>
		/// <param name="xs">Array (size N) of input parameters</param>
		/// <param name="ys">2D-Array (size [N,Dim]) of output values representing an Dim-dimensional curve</param>
		[ExcludeFromCodeCoverage]
		public CubicSplineInterpolation(double[] xs, double[,] ys) : this(xs, ys, false) { }

		/// <summary>
		/// Initialize a <see cref="CubicSplineInterpolation"/> based on the given input data xs and ys
		/// </summary>
		/// <param name="xs">Array (size N) of input parameters</param>
		/// <param name="ys">2D-Array (size [N,Dim]) of output values representing an Dim-dimensional curve</param>
		/// <param name="naturalSpline">Flag indicating whether to create a natural spline</param>
		public CubicSplineInterpolation(double[] xs, double[,] ys, bool naturalSpline) : base(xs, ys) {
			_y2 = new double[NumDataPoints][];
			// The slope estimate reads four consecutive points from each end, so with fewer than
			// four points only the natural spline can be built.
			if (naturalSpline || NumDataPoints < 4) {
				InitializeSecondDerivatives(xs, ys);
			} else {
				var yp1 = EstimateEndpointDerivative(xs, ys, true);
				var ypn = EstimateEndpointDerivative(xs, ys, false);
				InitializeSecondDerivatives(xs, ys, yp1, ypn);
			}
		}

		/// <summary>
		/// Evaluates the interpolation at value x. 
		/// </summary>
		public override double[] Evaluate(double x) {
			int low, hi;
			low = Locate(x);
			hi = low + 1;

			// Locate clamps low to 0..NumDataPoints-2, so hi is always a valid index; for
			// descending xs h is negative, which a and b absorb because both divide by it.
			var h = Xs[hi] - Xs[low];
			if (h.Equals(0) ) { throw new InvalidOperationException("two subsequent x's have the same value"); }
			
			// a and b weight the lower and upper sample and always sum to 1; e.g. Xs[low]=0,
			// Xs[hi]=2, x=0.5 gives a=0.75, b=0.25. Outside the data range one weight turns
			// negative and the end interval's cubic is extended.
			var a = (Xs[hi]-x)/h;
			var b = (x-Xs[low])/h;
			var result = new double[Dim];
			for (var i=0;i<Dim;i++) {
				// At x = Xs[low] a=1 and b=0, so a³-a and b³-b both vanish and the result equals
				// Ys[low]: the curve passes through every sample.
				result[i] = a*Ys[low,i] + b*Ys[hi,i] + ((a*a*a-a)*_y2[low][i] + (b*b*b-b)*_y2[hi][i])*(h*h)/6.0;
			}

			return result;
		}
		
		private void InitializeSecondDerivatives(double[] xs, double[,] ys) {
			InitializeSecondDerivatives(xs, ys, null, null);
		}

		/// <summary>
		/// Solves the tridiagonal system for the knot second derivatives by forward elimination and
		/// back substitution, for all dimensions at once. During the forward pass _y2 holds
		/// elimination factors and u the modified right-hand sides; the last loop overwrites _y2
		/// with the real second derivatives. A null yp1 or ypn gives a natural end; otherwise that
		/// first derivative clamps the end.
		/// </summary>
		private void InitializeSecondDerivatives(double[] xs, double[,] ys, [CanBeNull] double [] yp1, [CanBeNull] double[] ypn) {
			var u = new double[NumDataPoints][];
			u[0] = new double[Dim];
			_y2[0] = new double[Dim];
			// Natural start: a zero factor and a zero right-hand side make the first second
			// derivative come out as 0 after back substitution.
			if (yp1 == null) {
				for (var j=0;j<Dim;j++) {
					_y2[0][j] = u[0][j] = 0.0;
				}
			} else {
				for (var j=0;j<Dim;j++) {
					// Clamped start: this row encodes the difference between the first segment's
					// secant slope and the requested slope yp1.
					_y2[0][j] = -0.5;
					u[0][j] = (3.0/(xs[1]-xs[0]))*( (ys[1,j]-ys[0,j])/(xs[1]-xs[0]) - yp1[j]);
				}
			}
			
			for (var i=1;i<NumDataPoints-1;i++) {
				u[i] = new double[Dim];
				_y2[i] = new double[Dim];
				// sig is where xs[i] sits between its neighbours; with equal spacing it is 0.5,
				// giving p = 0.5·_y2[i-1] + 2.
				var sig = (xs[i] - xs[i-1]) / (xs[i+1] - xs[i-1]);
				for (var j = 0; j < Dim; j++) {
					var p = sig * _y2[i - 1][j] + 2.0;
					_y2[i][j] = (sig-1.0)/p;
					// Change of secant slope across knot i, which is the curvature the spline must
					// produce there.
					u[i][j] = (ys[i+1,j]-ys[i,j])/(xs[i+1]-xs[i]) - (ys[i,j]-ys[i-1,j])/(xs[i]-xs[i-1]);
					// Scales by 6 over the two-segment span and removes what row i-1 carried
					// forward.
					u[i][j] = (6.0*u[i][j]/(xs[i+1]-xs[i-1])-sig*u[i-1][j])/p;
				}
			}
			
			// In the natural case u for the last knot is never allocated; back substitution reads
			// u only up to index NumDataPoints-2.
			_y2[NumDataPoints-1] = new double[Dim];
			if (ypn == null) {
				for (var j = 0; j < Dim; j++) { 
					_y2[NumDataPoints - 1][j] = 0.0;
				}
			} else {
				u[NumDataPoints-1] = new double[Dim];
				for (var j=0;j<Dim;j++) {
					// Clamped end: mirrors the start row with ypn and the last secant slope, then
					// solves the last row directly.
					u[NumDataPoints-1][j] = (3.0/(xs[NumDataPoints-1]-xs[NumDataPoints-2]))*(ypn[j] - (ys[NumDataPoints-1,j]-ys[NumDataPoints-2,j])/(xs[NumDataPoints-1]-xs[NumDataPoints-2]));
					_y2[NumDataPoints - 1][j] = (u[NumDataPoints - 1][j] - 0.5 * u[NumDataPoints - 2][j]) / (0.5 * _y2[NumDataPoints - 2][j] + 1.0);
				}
			}
			
			// Runs from the end because each value depends on the already final second derivative
			// at k+1.
			for (var k=NumDataPoints-2;k>=0;k--) {
				for (var j=0;j<Dim;j++) { 
					_y2[k][j] = _y2[k][j]*_y2[k+1][j]+u[k][j];
				}
			}
		}
		
		/// <summary>
		/// Slope at the first (starpoint true) or last sample, taken as the derivative of the cubic
		/// through that sample and its three nearest neighbours; a, b and c are the endpoint's
		/// offsets from them. For xs 0,1,2,3 they are -1,-2,-3 and the sum reduces to (-11·y0 +
		/// 18·y1 - 9·y2 + 2·y3)/6, which gives exactly 1 when y equals x.
		/// </summary>
		[ExcludeFromCodeCoverage]
		private double[] EstimateEndpointDerivative(double[] xs, double[,] ys, bool starpoint) {
			double a, b, c;
			double[] y3, y2, y1, y0;
			if (starpoint) {
				a = xs[0] - xs[1];
				b = xs[0] - xs[2];
				c = xs[0] - xs[3];
				y0 = RowCopy(ys, 0);
				y1 = RowCopy(ys, 1);
				y2 = RowCopy(ys, 2);
				y3 = RowCopy(ys, 3);
			} else {
				var num = xs.Length;
				a = xs [num - 1] - xs [num -2];
				b = xs [num - 1] - xs [num -3];
				c = xs [num - 1] - xs [num -4];
				y0 = RowCopy(ys, num - 1);
				y1 = RowCopy(ys, num - 2);
				y2 = RowCopy(ys, num - 3);
				y3 = RowCopy(ys, num - 4);
			}
			var ab = a - b;
			var ac = a - c;
			var bc = b - c;
			var result = new double[Dim];
			for (var i=0; i<Dim; i++) {
				result[i] = -(a * b / (ac * bc * c)) * y3[i] + (a * c / (ab * b * bc)) * y2[i] -
				            (b * c / (a * ab * ac)) * y1[i] + (1 / a + 1 / b + 1 / c) * y0[i];
			}
			return result;
		}

		/// <summary>
		/// Copies one sample's values in every dimension out of the 2D table into a new array.
		/// </summary>
		private static double[] RowCopy(double[,] source, int index) {
			var num = source.GetLength(1);
			var result = new double[num];
			for (var i = 0; i < num; i++) {
				result[i] = source[index, i];
			}
			return result;
		}

	}
}
