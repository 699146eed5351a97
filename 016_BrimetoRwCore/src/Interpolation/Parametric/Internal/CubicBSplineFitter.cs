/*
 * Fits a cubic B-spline that passes through a list of 3D points. FitPoints removes consecutive
 * duplicates and handles one or two points directly. Otherwise it builds chord-length knots, fills
 * the first and last rows of a tridiagonal system from end tangents, factors the system and solves
 * it for each coordinate. The diagonals and factors live in instance buffers shared by all calls,
 * so CreateBSplineSystemOfEquations must run before LuDecomposition, and both before
 * SolveLUsystem. n points give n + 2 control points and n + 6 knots.
 */
namespace Brimeto.Rw.Core.Interpolation.Parametric.Internal
{
	using System;
	using System.Collections.Generic;
	using Brimeto.Rw.Core.VectorMath;

	/// <summary>
	/// Takes a set of 3D points and returns a fitted natural cubic B-spline
	/// </summary>
	internal class CubicBSplineFitter
	{
		internal const double Tolerance = 0.0001;
		private const int Degree = 3;
		private const int Order = 4;
		internal const double ToleranceSquared = Tolerance * Tolerance;
		/// <summary>
		/// The sub-, main and super-diagonals of the tridiagonal system. Row r solves for control
		/// point r + 1.
		/// </summary>
		private double[] _alpha;
		private double[] _beta;
		private double[] _gamma;
		/// <summary>
		/// The current buffer length. The buffers are only ever grown, never shrunk.
		/// </summary>
		private int _lengthAlphaBetaGamma;
		/// <summary>
		/// _lowerLu holds the elimination multipliers and _upperLu the resulting diagonal. The
		/// upper off-diagonal stays in _gamma.
		/// </summary>
		private double[] _lowerLu;
		private double[] _upperLu;

		/// <summary>
		/// Computes the control points for the spline
		/// </summary>
		/// <param name="points">the input points</param>
		/// <param name="knots">the resulting knots</param>
		/// <returns > the control points </returns>
		internal Point3D[] FitPoints(Point3D[] points, out double[] knots)
		{
			// Consecutive duplicated points must be removed before fitting
			bool ok1 = true;
			// For example, A, A, B becomes A, B. Only neighbouring equal points are merged, so A,
			// B, A is kept as it is.
			for (int i = 1; i < points.Length && ok1; i++)
			{
				if (points[i - 1] == points[i])
				{
					ok1 = false;
				}
			}

			if (!ok1)
			{
				// Filter the duplicates - keep the first occurrence
				List<Point3D> filteredPoints = new List<Point3D>();
				filteredPoints.Add(points[0]);
				for (int i = 1; i < points.Length; i++)
				{
					if (points[i - 1] != points[i])
					{
						filteredPoints.Add(points[i]);
					}
				}

				points = filteredPoints.ToArray();
			}

			int numPoints = points.Length;

			if (numPoints < 1)
			{
				throw new ArgumentException("no points given");
			}

			if (numPoints == 1)
			{
				// NOTE degenerate case (single point)
				knots = new double[] { 0, 0, 0, 0, 1.0, 1.0, 1, 1 };

				// A single point gives a zero-length segment with all four control points on it.
				Point3D[] controlPoints = new Point3D[4];
				controlPoints[0] = new Point3D(points[0].X, points[0].Y, points[0].Z);

				for (int i = 1; i < 4; i++)
				{
					controlPoints[i] = controlPoints[0];
				}

				return controlPoints;
			}
			else if (numPoints == 2)
			{
				// NOTE degenerate case (two points)
				knots = new double[] { 0, 0, 0, 0, 1.0, 1.0, 1, 1 };

				Point3D[] controlPoints = new Point3D[4];
				controlPoints[0] = new Point3D(points[0].X, points[0].Y, points[0].Z);
				controlPoints[3] = new Point3D(points[1].X, points[1].Y, points[1].Z);
				// Two points give a straight segment with its inner points at thirds. For example,
				// 0 and 3 give 1 and 2.
				for (int i = 1; i < 3; i++) // compute midpoints
				{
					double alpha = i / 3.0;
					double x = points[0].X + ((points[1].X - points[0].X) * alpha);
					double y = points[0].Y + ((points[1].Y - points[0].Y) * alpha);
					double z = points[0].Z + ((points[1].Z - points[0].Z) * alpha);
					controlPoints[i] = new Point3D(x, y, z);
				}

				return controlPoints;
			}
			else
			{
				// NOTE normal case, there are two more control points than points
				double[,] data = new double[Math.Max(Order, points.Length + 2), 3];
				knots = GenerateKnotVector(Order, points);
				FitCubicBSpline(points, data, knots);

				Point3D[] controlPoints = new Point3D[data.GetLength(0)];
				for (int i = 0; i < controlPoints.Length; i++)
				{
					controlPoints[i] = new Point3D(data[i, 0], data[i, 1], data[i, 2]);
				}

				return controlPoints;
			}
		}

		/// <summary> Interpolates a cubic B-Spline </summary>
		/// <param name="points"> the points </param>
		/// <param name="cp"> the final control points </param>
		/// <param name="knots"> the knots </param>
		private void FitCubicBSpline(Point3D[] points, double[,] cp, double[] knots)
		{
			// This equals points.Length - 1, the number of spans between points. The system has
			// intervals + 1 rows.
			int intervals = points.Length + Degree - Order;

			if (_lengthAlphaBetaGamma < intervals + 1)
			{
				_lengthAlphaBetaGamma = intervals + 1;
				_alpha = new double[_lengthAlphaBetaGamma];
				_beta = new double[_lengthAlphaBetaGamma];
				_gamma = new double[_lengthAlphaBetaGamma];
				_upperLu = new double[_lengthAlphaBetaGamma];
				_lowerLu = new double[_lengthAlphaBetaGamma];
			}

			// create the system of equations
			CreateBSplineSystemOfEquations(knots, intervals);

			LuDecomposition(intervals);

			// Copy the points to the right hand side array
			// the number of control points is different from that of the curve points
			double[,] rhs = new double[points.Length + 2, 3];
			{
				// Row 0 holds the first point, and the last row holds the last point. Rows 2 to
				// points.Length - 1 hold the interior points. Row 1 and row points.Length are left
				// for the end control points computed below.
				rhs[0, 0] = points[0].X; // NOTE first point of curve
				rhs[0, 1] = points[0].Y;
				rhs[0, 2] = points[0].Z;

				for (int i = 2; i < points.Length; i++)
				{
					// NOTE all middle points of curve (except last)
					rhs[i, 0] = points[i - 1].X;
					rhs[i, 1] = points[i - 1].Y;
					rhs[i, 2] = points[i - 1].Z;
				}

				// NOTE last point of curve
				rhs[points.Length + 1, 0] = points[points.Length - 1].X;         
				rhs[points.Length + 1, 1] = points[points.Length - 1].Y;
				rhs[points.Length + 1, 2] = points[points.Length - 1].Z;
			}

			// compute the end point conditions for the second and the second last control points
			ComputeBesselEndPointConditions(rhs, knots, intervals);

			// Row 1 and row points.Length must be filled before solving, because the system's
			// identity first and last rows return those values unchanged.
			SolveLUsystem(intervals, rhs, cp);
		}

		private void SolveLUsystem(int dim, double[,] rhs, double[,] cp)
		{
			// Ax = b
			// (LU) x = b
			// L y = b : solve for y
			// U x = y : solve for x

			double[] y = new double[_lengthAlphaBetaGamma];

			int dim2 = rhs.GetLength(1); // dimension

			for (int j = 0; j < dim2; j++) // for each dimension
			{
				// Control points 0 and 1 are taken straight from rhs. Because the first row is an
				// identity row, y[0] equals cp[1].
				cp[0, j] = rhs[0, j];
				cp[1, j] = rhs[1, j];
				y[0] = rhs[1, j];
				for (int i = 1; i <= dim; i++)
				{
					// Forward substitution over rows 1 to dim. rhs is read one row ahead because
					// row r solves for control point r + 1.
					y[i] = rhs[i + 1, j] - (_lowerLu[i] * y[i - 1]);
				}

				// Back substitution. It stops at row 1 because cp[1] is already set.
				cp[dim + 1, j] = y[dim] / _upperLu[dim];
				for (int i = dim - 1; i > 0; i--)
				{
					cp[i + 1, j] = (y[i] - (_gamma[i] * cp[i + 2, j])) / _upperLu[i];
				}

				// The last control point is the last data point, held in rhs row dim + 2.
				cp[dim + 2, j] = rhs[dim + 2, j];
			}
		}

		private static void ComputeBesselEndPointConditions(double[,] data, double[] knots, int intervals)
		{
			int dim = data.GetLength(1); // The dimension
			double h1;
			double h2;

			switch (intervals)
			{
				case 0:
					// nothing to compute
					break;
				case 1:
					for (int dimensions = 0; dimensions < dim; dimensions++)
					{
						data[1, dimensions] = ((2 * data[0, dimensions]) + data[3, dimensions]) / 3.0;
						data[2, dimensions] = ((2 * data[3, dimensions]) + data[0, dimensions]) / 3.0;
					}

					break;
				case 2:
					for (int dimensions = 0; dimensions < dim; dimensions++)
					{
						h1 = (knots[5] - knots[4]) / (knots[5] - knots[3]);
						h2 = 1.0 - h1;
						data[1, dimensions] = (data[2, dimensions] - (h1 * h1 * data[0, dimensions]) - (h2 * h2 * data[4, dimensions])) / (2 * h1 * h2);
						data[1, dimensions] = (2 * ((h1 * data[0, dimensions]) + (h2 * data[1, dimensions])) / 3.0) + (data[0, dimensions] / 3.0);
					}

					for (int dimensions = 0; dimensions < dim; dimensions++)
					{
						h1 = (knots[5] - knots[4]) / (knots[5] - knots[3]);
						h2 = 1.0 - h1;
						data[3, dimensions] = (data[2, dimensions] - (h1 * h1 * data[0, dimensions]) - (h2 * h2 * data[4, dimensions])) / (2 * h1 * h2);
						data[3, dimensions] = (2 * ((h1 * data[3, dimensions]) + (h2 * data[4, dimensions])) / 3.0) + (data[4, dimensions] / 3.0);
					}

					break;
				default:
					if (intervals < 0)
					{
						break;
					}

					// start of the curve
					h1 = (knots[5] - knots[4]) / (knots[5] - knots[3]);
					h2 = 1.0 - h1;
					for (int dimensions = 0; dimensions < dim; dimensions++)
					{
						data[1, dimensions] = (data[2, dimensions] - (h1 * h1 * data[0, dimensions]) - (h2 * h2 * data[3, dimensions])) / (2 * h1 * h2);
						data[1, dimensions] = (2 * ((h1 * data[0, dimensions]) + (h2 * data[1, dimensions])) / 3.0) + (data[0, dimensions] / 3.0);
					}

					// end of the curve
					h1 = (knots[3 + intervals] - knots[3 + intervals - 1]) / (knots[3 + intervals] - knots[3 + intervals - 2]);
					// The end mirrors the start using the last three points, writing row intervals
					// + 1 on the end tangent of their parabola.
					h2 = 1.0 - h1;
					for (int dimensions = 0; dimensions < dim; dimensions++)
					{
						data[intervals + 1, dimensions] = (data[intervals, dimensions] - (h1 * h1 * data[intervals - 1, dimensions]) - (h2 * h2 * data[intervals + 2, dimensions])) / (2 * h1 * h2);
						data[intervals + 1, dimensions] = (2 * ((h1 * data[intervals + 1, dimensions]) + (h2 * data[intervals + 2, dimensions])) / 3.0) + (data[intervals + 2, dimensions] / 3.0);
					}

					break;
			}
		}

		private void LuDecomposition(int intervals)
		{
			// Elimination without pivoting for a tridiagonal system. It reads _alpha, _beta and
			// _gamma as built for the current knots, so it must follow
			// CreateBSplineSystemOfEquations.
			_upperLu[0] = _beta[0];
			for (int i = 1; i <= intervals; i++)
			{
				_lowerLu[i] = _alpha[i] / _upperLu[i - 1];
				_upperLu[i] = _beta[i] - (_lowerLu[i] * _gamma[i - 1]);
			}
		}

		private void CreateBSplineSystemOfEquations(double[] knots, int intervals)
		{
			double h1;
			double h2;
			double h3;
			double h;
			int lastInterval = intervals - 1;

			if (intervals == 1)
			{
				_alpha[0] = _alpha[1] = 0;
				_beta[0] = _beta[1] = 1;
				_gamma[0] = _gamma[1] = 0;
				return;
			}
			else if (intervals == 2)
			{
				_beta[0] = 1;
				h1 = knots[4] - knots[3];
				h2 = knots[5] - knots[4];
				h = h1 + h2;
				_alpha[1] = (h2 * h2) / h;
				_beta[1] = (h2 * h1 / h) + (h1 * h2 / h);
				_gamma[1] = (h1 * h1) / h;
				_alpha[1] /= h;
				_beta[1] /= h;
				_gamma[1] /= h;
				_beta[2] = 1;
				_alpha[2] = 0;
				_gamma[2] = 0;
				return;
			}

			// first row
			h1 = knots[4] - knots[3];
			h2 = knots[5] - knots[4];
			h3 = knots[6] - knots[5];
			h = h1 + h2;
			// Row 0 is an identity row, so the solve keeps the computed value of control point 1.
			// Row intervals below does the same at the end.
			_beta[0] = 1;
			_gamma[0] = 0;
			_alpha[1] = (h2 * h2) / h;
			_beta[1] = (h2 * h1 / h) + (h1 * (h2 + h3) / (h + h3));
			_gamma[1] = (h1 * h1) / (h + h3);
			_alpha[1] /= h;
			_beta[1] /= h;
			_gamma[1] /= h;
			// Interior row k makes the curve at knots[3 + k], the parameter of points[k], equal
			// that point. It does this as a weighted sum of control points k, k + 1 and k + 2,
			// with the weights built from the four surrounding knot spacings. With all spacings
			// equal to 1, the weights are 1/6, 2/3 and 1/6.
			for (int k = 2; k < lastInterval; k++)
			{
				h1 = knots[3 + k - 1] - knots[3 + k - 2];
				h2 = knots[3 + k] - knots[3 + k - 1];
				h3 = knots[3 + k + 1] - knots[3 + k];
				double h4 = knots[3 + k + 2] - knots[3 + k + 1];
				h = h2 + h3;
				_alpha[k] = (h3 * h3) / (h1 + h);
				_beta[k] = (h3 * (h1 + h2) / (h1 + h)) + (h2 * (h3 + h4) / (h + h4));
				_gamma[k] = (h2 * h2) / (h + h4);
				_alpha[k] /= h;
				_beta[k] /= h;
				_gamma[k] /= h;
			}

			// last row
			h1 = knots[3 + intervals - 2] - knots[3 + intervals - 3];
			// The last interior row uses only the three spacings that remain before the end.
			h2 = knots[3 + lastInterval] - knots[3 + intervals - 2];
			h3 = knots[3 + intervals] - knots[3 + lastInterval];
			h = h2 + h3;
			_alpha[lastInterval] = (h3 * h3) / (h1 + h);
			_beta[lastInterval] = (h3 * (h1 + h2) / (h1 + h)) + (h2 * h3 / h);
			_gamma[lastInterval] = (h2 * h2) / h;

			_alpha[lastInterval] /= h;
			_beta[lastInterval] /= h;
			_gamma[lastInterval] /= h;

			_alpha[intervals] = 0;
			_beta[intervals] = 1;
			_gamma[intervals] = 0;
		}

		/// <summary>
		/// Generates the knot vector.
		/// </summary>
		/// <param name="order">The order.</param>
		/// <param name="points">The points.</param>
		/// <returns>a knot vector</returns>
		internal static double[] GenerateKnotVector(int order, Point3D[] points)
		{
			if ((points == null) || (points.Length < 1))
			{
				// A null or empty point array gives an empty knot vector.
				return new double[0];
			}

			// For two or more points this is points.Length + 6: four clamped zeros, four clamped
			// ones, and one knot for each interior point.
			int length = Math.Max(order, points.Length + 2) + order;
			var knots = new double[length];
			for (int i = 0; i < order; i++)
			{
				knots[i] = 0; // From zero
				knots[length - 1 - i] = 1; // Always ends with a 1
			}

			double cumSum = 0.0;
            int k = order - 1;
			for (int i = 1; i < points.Length; i++)
			{
				// knots[3 + i] first holds the chord length from point i - 1 to point i. It is
				// then turned into a running fraction of the total length.
				knots[k + i] = Point3D.Distance(points[i - 1], points[i]);
				cumSum += knots[k + i];
			}

			if (Math.Abs(cumSum) > Tolerance)
			{
				for (int i = 1; i < points.Length; i++)
				{
					// For example, points at x = 0, 3 and 4 give chords 3 and 1 and the knots
					// 0,0,0,0,0.75,1,1,1,1.
					knots[k + i] = knots[k + i - 1] + (knots[k + i] / cumSum);
				}

				// Forces the last point's parameter to exactly 1 despite round-off.
				knots[k + points.Length - 1] = 1;
			}
			else
			{
				// When the total chord length is within Tolerance, the interior knots are spaced
				// evenly instead. For three points d is 1/2, which gives 0.5 and 1.
				int end = length - k;
				if (end > order)
				{
					double d = 1.0 / (length - (2.0 * order) + 1.0);
					for (int i = order; i < end; i++)
					{
						knots[i] = knots[i - 1] + d;
					}
				}
			}

			return knots;
		}
	}
}
