/*
 * Cuts a section out of a cubic B-spline by splitting it at parameter values. GetSection validates
 * the interval, trims the start, the end or both, and normalizes the kept knots only after both
 * trims. Each trim repeatedly inserts a single knot until the cut has multiplicity four.
 * SplitBSplineCurve then slices the knot and point arrays into a lower and an upper curve, and the
 * trim keeps one of them.
 */
namespace Brimeto.Rw.Core.Interpolation.Parametric.Internal
{
	using System;
	using System.Globalization;
	using Brimeto.Rw.Core.VectorMath;

	/// <summary> 
	/// BSplineSplitting is used to split a cubic BSpline into 2 new B-Splines
	/// </summary>
	internal static class BSplineSplitting
	{
		/// <summary>
		/// A distance below which a cut is snapped to a nearby knot or not made at all. GetSection
		/// divides it by the spline length to get a parameter tolerance.
		/// </summary>
		public const double SplineKnotMinDistance = 0.0001;

		/// <summary>
		/// Return a spline section defined by parameter.
		/// </summary>
		/// <param name="spline"> the input spline </param>
		/// <param name="parametricFrom"> parameter to define the start of the section</param>
		/// <param name="parametricTo"> parameter to define the end of the section</param>
		/// <returns> the section as a spline</returns>
		internal static BSpline GetSection(BSpline spline, double parametricFrom, double parametricTo)
		{
			if (double.IsNaN(parametricFrom) || double.IsNaN(parametricTo))
			{
				throw new ArgumentException("from " + parametricFrom + " to " + parametricTo);
			}

			var knots = spline.Knots;
			var length = knots.Length;

			if (parametricFrom >= parametricTo)
			{
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "parametric start {0} >= {1} end", parametricFrom, parametricTo));
			}

			if (parametricFrom < knots[0] || parametricTo > knots[length - 1])
			{
				string s = string.Format(CultureInfo.InvariantCulture, "parametric interval [{0}, {1}] is out of spline's knot range [{2}, {3}]", parametricFrom, parametricTo, knots[0], knots[length - 1]); 
				throw new ArgumentOutOfRangeException(nameof(parametricFrom), s);
			}

			// For example, a spline of length 100 gives 0.000001. The trim tests compare against 0
			// and 1, so a cut within that distance of either end is not made.
			double tolerance = SplineKnotMinDistance / spline.Length();

			bool startTrim = parametricFrom > tolerance;
			bool endTrim = parametricTo < 1.0 - tolerance;

			// if we are doing no trimming just return a copy of the original
			if (!startTrim && !endTrim)
			{
				return spline.Copy();
			}

			var sourceControlPoints = spline.ControlPoints;

			Point3D[] upperControlPoints;
			double[] upperKnotVector;

			if (!endTrim)
			{
				TrimStart(parametricFrom, sourceControlPoints, knots, tolerance, out upperControlPoints, out upperKnotVector);
			}
			else if (!startTrim)
			{
				TrimEnd(parametricTo, sourceControlPoints, knots, tolerance, out upperControlPoints, out upperKnotVector);
			}
			else
			{
				TrimStart(parametricFrom, sourceControlPoints, knots, tolerance, out upperControlPoints, out upperKnotVector);
				// TrimStart's upper knots keep their original values because normalization waits
				// until after both trims. parametricTo therefore still refers to the same place on
				// the curve.
				TrimEnd(parametricTo, upperControlPoints, upperKnotVector, tolerance, out upperControlPoints, out upperKnotVector);
			}

			BSplineUtilities.NormalizeKnots(upperKnotVector);
			return new BSpline(upperKnotVector, upperControlPoints);
		}

		private static void TrimStart(
				double u,
				Point3D[] srcControlPoints,
				double[] srcKnots,
				double tolerance,
				out Point3D[] upperControlPoints,
				out double[] upperKnotVector)
		{
			SplitBSplineCurve(u, srcControlPoints, srcKnots, tolerance, out _, out _, out upperControlPoints, out upperKnotVector);
		}

		private static void TrimEnd(
				double u,
				Point3D[] srcControlPoints,
				double[] srcKnots,
				double tolerance,
				out Point3D[] lowerControlPoints,
				out double[] lowerKnotVector)
		{
			SplitBSplineCurve(u, srcControlPoints, srcKnots, tolerance, out lowerControlPoints, out lowerKnotVector, out _, out _);
		}

		private static void SplitBSplineCurve(
				double u,
				Point3D[] srcControlPoints,
				double[] srcKnots,
				double tolerance,
				out Point3D[] lowerControlPoints,
				out double[] lowerKnotVector,
				out Point3D[] upperControlPoints,
				out double[] upperKnotVector)
		{
			// Copies the control points into an n-by-3 array, the form the knot insertion works
			// on.
			var deBoor = new double[srcControlPoints.Length, 3];

			for (int i = 0; i < srcControlPoints.Length; i++)
			{
				deBoor[i, 0] = srcControlPoints[i].X;
				deBoor[i, 1] = srcControlPoints[i].Y;
				deBoor[i, 2] = srcControlPoints[i].Z;
			}

			// get index for where to insert
			int insertionIndex = Array.BinarySearch(srcKnots, u);
			// When u is not a knot, the complement gives the index of the first knot greater than
			// u. An exact match gives an index holding u, so the gap tested below is zero.
			if (insertionIndex < 0)
			{
				insertionIndex = ~insertionIndex;
			}

			// closeness is a trigger for inserting knot three times (instead of four times)
			// so we don't get multiple controlpoints at same space (zero length splines)
			bool areClose = (srcKnots[insertionIndex] - u) < tolerance;
			if (areClose)
			{
				// knot has been inserted to close, fix by moving it forward
				u = srcKnots[insertionIndex];
			}
			else
			{
				// same problem as above, but now we move knot backwards
				if (insertionIndex > 4)
				{
					// Indices of 4 and below are skipped, so a cut is never snapped back onto the
					// clamped start knots.
					areClose = (u - srcKnots[insertionIndex - 1]) < tolerance;
					if (areClose)
					{
						insertionIndex--;
						u = srcKnots[insertionIndex];
					}
				}
			}

			// A snapped cut already has one knot at u, so three insertions give multiplicity four.
			// An unsnapped cut needs four.
			var insertions = areClose ? 3 : 4;

			// For example, knots 0,0,0,0,0.5,1,1,1,1 with five control points and u = 0.3 give
			// index 4 and four insertions. The result is 0,0,0,0,0.3,0.3,0.3,0.3,0.5,1,1,1,1 with
			// nine control points.
			for (int knotNo = 0; knotNo < insertions; knotNo++)
			{
				InsertKnotIntoBSpline(u, insertionIndex, srcKnots, deBoor, out double[] newKnotVector, out double[,] newControlPoints);
				deBoor = newControlPoints;
				srcKnots = newKnotVector;
			}

			// calculate control points for lower curve
			int noLowerCP = insertionIndex + 4;
			int noLowerUniqueCP = noLowerCP - 4;

			lowerControlPoints = new Point3D[noLowerUniqueCP];
			for (int i = 0; i < noLowerUniqueCP; i++)
			{
				lowerControlPoints[i] = new Point3D(deBoor[i, 0], deBoor[i, 1], deBoor[i, 2]);
			}

			lowerKnotVector = new double[noLowerCP];
			for (int i = 0; i < noLowerCP; i++)
			{
				lowerKnotVector[i] = srcKnots[i];
			}

			// calculate control points for upper curve

			noLowerUniqueCP = deBoor.GetLength(0) - noLowerUniqueCP;
			// The control points from insertionIndex onward form the upper curve, with four more
			// knots starting at the first inserted copy. In the example that is five points and
			// the knots 0.3,0.3,0.3,0.3,0.5,1,1,1,1. The lower-curve variables are reused for
			// these counts.
			noLowerCP = noLowerUniqueCP + 4;
			upperControlPoints = new Point3D[noLowerUniqueCP];

			int lowerCPLen = insertionIndex;

			for (int i = 0; i < noLowerUniqueCP; i++)
			{
				upperControlPoints[i] = new Point3D(
					deBoor[lowerCPLen, 0],
					deBoor[lowerCPLen, 1],
					deBoor[lowerCPLen, 2]);

				lowerCPLen++;
			}

			// caclulate knotvector for upper curve
			upperKnotVector = new double[noLowerCP];

			int pos = 0;
			lowerCPLen = insertionIndex;
			while (pos < noLowerCP)
			{
				upperKnotVector[pos] = srcKnots[lowerCPLen];
				pos++;
				lowerCPLen++;
			}
		}

		private static void InsertKnotIntoBSpline(
			double u,
			int insertionIndex,
			double[] knotVector,
			double[,] controlPoints,
			out double[] newKnotVector,
			out double[,] newControlPoints)
		{
			// insert a new knot (u) into the knot vector
			newKnotVector = new double[knotVector.Length + 1];

			// u goes in at insertionIndex and the later knots shift up one place. Repeated calls
			// with the same index stack copies of u there.
			int index = 0;
			for (; index < insertionIndex; index++)
			{
				newKnotVector[index] = knotVector[index];
			}

			newKnotVector[index] = u;
			index++;

			for (; index <= knotVector.Length; index++)
			{
				newKnotVector[index] = knotVector[index - 1];
			}

			// insert new controlpoint into the spline

			int dimensions = controlPoints.GetLength(1);

			// Only the three points at insertionIndex-3 to insertionIndex-1 are recomputed.
			// Earlier points are copied, and later ones shift up by one, so the result has one
			// more point. insertionIndex must be at least 4 so that index - 1 is valid.
			newControlPoints = new double[controlPoints.GetLength(0) + 1, dimensions];

			index = 0;

			// set the points before the knot-placement
			for (; index < insertionIndex - 3; index++)
			{
				for (int i = 0; i < dimensions; i++)
				{
					newControlPoints[index, i] = controlPoints[index, i];
				}
			}

			// set the middle points
			for (; index < insertionIndex; index++)
			{
				double knotnominator = knotVector[index + 3] - knotVector[index];
				// The denominator is the width to the knot three places on, the cubic span. For
				// example, knots 0.0 and 0.5 with u = 0.3 give alpha 0.6, so the new point lies
				// 0.6 of the way from the previous point to this one.
				double alpha = (u - knotVector[index]) / knotnominator;

				for (int i = 0; i < dimensions; i++)
				{
					newControlPoints[index, i] =
						controlPoints[index - 1, i] +
						alpha *
						(controlPoints[index, i] - controlPoints[index - 1, i]);
				}
			}

			// set the points after the knot-placement
			for (int k = knotVector.Length - 3; index < k; index++)
			{
				// The loop bound knotVector.Length - 3 equals the new point count, because the old
				// vector had four more knots than points.
				for (int i = 0; i < dimensions; i++)
				{
					newControlPoints[index, i] =
						controlPoints[index - 1, i];
				}
			}
		}
	}
}
