/*
 * Smooths a 3D polyline by splitting it into two interleaved subsequences that both keep the first
 * and last point. A BSpline is fitted to each, and the two curves are averaged at every knot of
 * either spline. The Point3D and double[][] paths differ only in input conversion and output
 * shape. The one-argument overloads pass a minimum point distance of 3.0 to the BSpline
 * constructor, while FilterWithoutMinDistance uses the constructor without it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Brimeto.Rw.Core.Interpolation.Parametric;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Filter
{
	/// <summary>
	/// Filters input points by constructing two BSpline objects from
	/// the even- and odd- indexed points. Returns the Euclidean-3D average
	/// position between the two splines at the same t-parameter.
	/// </summary>
	public class DoubleBSplineFilter
	{
		/// <summary>
		/// Uses a default minimum distance value of 3.0 (for backwards compatibility)
		/// </summary>
		public Point3D[] Filter(Point3D[] points)
		{
			return Filter(points, 3.0);
		}

		/// <summary>
		/// Uses a default minimum distance value of 3.0 (for backwards compatibility)
		/// </summary>
		public double[][] Filter(double[][] points)
		{
			return Filter(points, 3.0);
		}

		/// <summary>
		/// Constructs two BSpline objects from the even and odd points,
		/// then generates a new Point3D[] containing the averages over all points
		/// of the two splines.
		/// </summary>
		public Point3D[] Filter(Point3D[] points, double minimumPointDistance)
		{
			// With exactly two points, both subsequences are just [p0, p1].
			if (points.Length < 2)
				throw new ArgumentException("not enough points to filter");

			SplitEvenOddIndices(points, out Point3D[] even, out Point3D[] odd);

			BSpline bsEven = new BSpline(even, minimumPointDistance);
			BSpline bsOdd = new BSpline(odd, minimumPointDistance);
			// The output has one point per distinct knot, so its length follows the knot vectors,
			// not the input length.
			return MergeSplinesToPoint3D(bsEven, bsOdd);
		}

		/// <summary>
		/// Constructs two BSpline objects from the even and odd points,
		/// then generates a new double[][] containing the averages over all points
		/// of the two splines.
		/// </summary>
		public double[][] Filter(double[][] points, double minimumPointDistance)
		{
			if (points.Length < 2)
				throw new ArgumentException("not enough points to filter");

			SplitEvenOddIndices(points, out Point3D[] even, out Point3D[] odd);

			BSpline bsEven = new BSpline(even, minimumPointDistance);
			BSpline bsOdd = new BSpline(odd, minimumPointDistance);
			return MergeSplinesToDouble(bsEven, bsOdd);
		}

		/// <summary>
		/// Constructs two BSpline objects from the even and odd points,
		/// then generates a new Point3D[] containing the averages over all points
		/// of the two splines.
		/// </summary>
		public Point3D[] FilterWithoutMinDistance(Point3D[] points)
		{
			if (points.Length < 2)
				throw new ArgumentException("not enough points to filter");

			SplitEvenOddIndices(points, out Point3D[] even, out Point3D[] odd);

			BSpline bsEven = new BSpline(even);
			BSpline bsOdd = new BSpline(odd);
			return MergeSplinesToPoint3D(bsEven, bsOdd);
		}

		private static void SplitEvenOddIndices(Point3D[] points, out Point3D[] even, out Point3D[] odd)
		{
			// Example with 6 points: even gets p0, p2, p4, p5 and odd gets p0, p1, p3, p5.
			// Interior points alternate by index parity, while both ends go to both lists.
			int n = points.Length;
			List<Point3D> listEven = new List<Point3D>((n / 2) + 1);
			List<Point3D> listOdd = new List<Point3D>((n / 2) + 2);

			listEven.Add(points[0]);
			listOdd.Add(points[0]);

			for (int i = 1; i < n - 1; i++)
			{
				if (i % 2 == 0)
					listEven.Add(points[i]);
				else
					listOdd.Add(points[i]);
			}

			listEven.Add(points[n - 1]);
			listOdd.Add(points[n - 1]);

			even = listEven.ToArray();
			odd = listOdd.ToArray();
		}

		private static void SplitEvenOddIndices(double[][] points, out Point3D[] even, out Point3D[] odd)
		{
			// Same split as the Point3D overload, converting each row to Point3D on the way, so a
			// row whose length is not 3 throws before any spline is built.
			int n = points.Length;
			List<Point3D> listEven = new List<Point3D>((n / 2) + 1);
			List<Point3D> listOdd = new List<Point3D>((n / 2) + 2);

			listEven.Add(ToPoint3D(points[0]));
			listOdd.Add(ToPoint3D(points[0]));

			for (int i = 1; i < n - 1; i++)
			{
				if (i % 2 == 0)
					listEven.Add(ToPoint3D(points[i]));
				else
					listOdd.Add(ToPoint3D(points[i]));
			}

			listEven.Add(ToPoint3D(points[n - 1]));
			listOdd.Add(ToPoint3D(points[n - 1]));

			even = listEven.ToArray();
			odd = listOdd.ToArray();
		}

		private static Point3D ToPoint3D(double[] point)
		{
			if (point.Length == 3)
				return new Point3D(point);
			else
				throw new ArgumentException($"only 3D points can be filtered by {typeof(DoubleBSplineFilter).Name}, but got point of length {point.Length}");
		}

		private static Point3D[] MergeSplinesToPoint3D(BSpline bsEven, BSpline bsOdd)
		{
			// Both splines are sampled at the union of their knots.
			var mergedKnots = MergeKnotVectors(bsEven.Knots, bsOdd.Knots);

			Point3D[] points = new Point3D[mergedKnots.Length];
			for (int i = 0; i < mergedKnots.Length; i++)
			{
				Point3D te = bsEven.EvaluateAtParametric(mergedKnots[i]);
				Point3D to = bsOdd.EvaluateAtParametric(mergedKnots[i]);

				// Component-wise midpoint of the two curves at the same parameter.
				points[i] = new Point3D((te.X + to.X) / 2, (te.Y + to.Y) / 2, (te.Z + to.Z) / 2);
			}

			return points;
		}

		private static double[][] MergeSplinesToDouble(BSpline bsEven, BSpline bsOdd)
		{
			var mergedKnots = MergeKnotVectors(bsEven.Knots, bsOdd.Knots);

			double[][] points = new double[mergedKnots.Length][];
			for (int i = 0; i < mergedKnots.Length; i++)
			{
				Point3D te = bsEven.EvaluateAtParametric(mergedKnots[i]);
				Point3D to = bsOdd.EvaluateAtParametric(mergedKnots[i]);

				// Each row is a new three-element array holding the midpoint coordinates.
				points[i] = new double[3] { (te.X + to.X) / 2, (te.Y + to.Y) / 2, (te.Z + to.Z) / 2 };
			}

			return points;
		}

		private static double[] MergeKnotVectors(double[] knots1, double[] knots2)
		{
			List<double> knotList = new List<double>(knots1);
			knotList.AddRange(knots2);
			// Sorted ascending; Distinct drops only exactly equal values, so knots that differ by
			// rounding both stay and give nearly coincident output points.
			return knotList.OrderBy(o => o).Distinct().ToArray();
		}
	}
}
