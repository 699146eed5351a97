/*
 * In-place array helpers for B-splines: rescaling and reversing knot and chainage arrays, and one
 * pass of refining a list of linearization points. The refinement tests each neighbouring pair
 * against the spline's MaxLinearizationError and inserts a midpoint wherever the curve strays from
 * the straight line.
 */
namespace Brimeto.Rw.Core.Interpolation.Parametric.Internal
{
	using System;
	using System.Collections.Generic;
	using Brimeto.Rw.Core.Track.Metadata.Generic.ChainageScalePoints;

	/// <summary>
	/// Contains no-instance methods to perform common operation on BSplines
	/// </summary>
	internal static class BSplineUtilities
	{
		/// <summary> NormalizeKnots </summary>
		/// <param name="knots"> Knots to be normalized</param>
		internal static void NormalizeKnots(double[] knots)
		{
			{
				if ((knots == null) || (knots.Length == 0))
				{
					throw new ArgumentException();
				}

				int no = knots.Length;

				// For example, 2,2,3,6 becomes 0,0,0.25,1. Knots are shifted by the first value
				// and divided by the full range.
				double start = knots[0];
				double range = knots[no - 1] - start;

				for (int i = 0; i < no; i++)
				{
					knots[i] -= start;
					knots[i] /= range;
				}
			}
		}

		/// <summary> ReverseKnots </summary>
		/// <param name="knots"> Knots to be reversed </param>
		internal static void ReverseKnotsArray(double[] knots)
		{
			// Reversing and then taking 1 - k keeps knots in [0,1] ascending. For example, 0,0.2,1
			// becomes 0,0.8,1.
			Array.Reverse(knots);

			for (int i = 0; i < knots.Length; i++)
			{
				knots[i] = 1.0 - knots[i];
			}
		}

		/// <summary> Reverse chainage array </summary>
		/// <param name="values">Chainage values</param>
		internal static void ReverseChainageArray(double[] values)
		{
			int length = values.Length;

			// For example, 10,12,20 becomes 10,18,20. The first and last values stay the same, and
			// each gap is now measured from the other end.
			var first = values[0];
			var last = values[length - 1];

			Array.Reverse(values);

			for (int i = 0; i < length; i++)
			{
				values[i] = last - values[i] + first;
			}
		}

		internal static void ReverseScaledChainageArray(ChainageScalePoint[] values)
		{
			Array.Reverse(values);

			for (int i = 0; i < values.Length; i++)
			{
				var sp = values[i];
				// Parametric locations are mirrored to 1 - p, while each station stays with its
				// point.
				values[i] = new ChainageScalePoint(1.0 - sp.ParametricLocation, sp.InternalStation);
			}
		}

		/// <summary>
		/// Adjust linearization by refining it if it is deviating too much from the original spline
		/// </summary>
		/// <param name="spline">Original spline</param>
		/// <param name="items">Linearization items</param>
		/// <returns>If refinement has performed</returns>
		internal static bool RefineLinearization(
			BSpline spline,
			List<LinearizationPoint> items)
		{
			// Add more linearization points between existing ones if the linear and non-lnear curves deviate too much
			int count = items.Count;
			bool doRefinement = false;

			for (int i = 1; i < count; i++)
			{
				var prev = items[i - 1];
				var curr = items[i];

				bool needsRefinement = LinearizationNeedsRefinementAt(spline, prev, curr);
				if (needsRefinement)
				{
					var newLin = CreateIntermediatePoint(spline, prev, curr);

					items.Insert(i, newLin);
					// Skipping ahead moves the next test to curr and the point after it. Neither
					// new half is retested in this pass, and a further call tests them.
					++i;
					++count;
					doRefinement = true;
				}
			}
			return doRefinement;
		}

		private static bool LinearizationNeedsRefinementAt(
			BSpline spline,
			LinearizationPoint prev,
			LinearizationPoint curr)
		{
			var prevPoint = prev.Point;
			var prevTangent = prev.Tangent;

			// Deviation is measured from the line through prev along prev's tangent, not from the
			// chord to curr.
			if (curr.Point.DistanceToLine(prevTangent, prevPoint) > spline.MaxLinearizationError)
			{
				return true;
			}
			// now try for intermediate points as well
			double ta = prev.T;
			double tb = curr.T;
			for (int i = 1; i < 5; ++i)
			{
				// Four interior samples are taken at fifths of the interval. For example, 0.2 to
				// 0.4 gives 0.24, 0.28, 0.32 and 0.36.
				double t = ta + ((tb - ta) * i) / 5.0;

				var p = spline.EvaluateAtParametric(t);

				if (p.DistanceToLine(prevTangent, prevPoint) > spline.MaxLinearizationError)
				{
					return true;
				}
			}

			// no refinement needed
			return false;
		}

		private static LinearizationPoint CreateIntermediatePoint(
			BSpline spline,
			LinearizationPoint prev,
			LinearizationPoint curr)
		{
			// new linearization points in the middle of the two current ones
			var newU = (prev.T + curr.T) / 2.0;
			// The value returned through the out argument is stored as the new point's tangent.
			var p = spline.EvaluateAtParametric(newU, out var linU);
			return new LinearizationPoint(newU, p, linU);
		}
	}
}
