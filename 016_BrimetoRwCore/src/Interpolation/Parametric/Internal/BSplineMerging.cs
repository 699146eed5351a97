/*
 * Joins two cubic B-splines end to start into one spline and reports how far the joint had to move
 * to become continuous in position, tangent and curvature. Create appends the control points and
 * the length-weighted knots, and records the position gap. It then removes two of the three equal
 * joint knots in turn, and each removal returns the tangent or the curvature difference. The same
 * joint index is passed to both removals, because each removal shifts the later entries down by
 * one. FillGap instead builds a separate single-segment spline that bridges the two ends.
 */
namespace Brimeto.Rw.Core.Interpolation.Parametric.Internal
{
	using System;
	using Brimeto.Rw.Core.VectorMath;
	using Brimeto.Rw.Core.VectorMath.Geometry;

	/// <summary>
	/// BSplineMerging is used to calculate the adjustments needed when blending    
	/// two cubic BSplines, to make the transition smooth
	/// </summary>
	public sealed class BSplineMerging
	{
		/// <summary>
		/// Create adjustments needed when blending 2 cubic B-splines
		/// </summary>
		/// <param name="left">Left spline</param>       
		/// <param name="right">Right  spline</param>       
		/// <returns>BSplineMerging with adjustments needed to make both splines into a smooth one</returns>
		public static BSplineMerging Create(
			BSpline left,
			BSpline right)
		{
			if (left == null)
			{
				throw new ArgumentNullException(nameof(left));
			}

			if (right == null)
			{
				throw new ArgumentNullException(nameof(right));
			}

			BSplineKnotTransform leftTransform;
			BSplineKnotTransform rightTransform;
			// The returned index points at the middle of the three equal joint knots. The knot and
			// control point arrays are replaced by each knot removal below, so the final spline is
			// built from the reduced arrays.
			var lengthOfLeftSpline = AppendSplines(left, right, out double[] mergedKnots, out Point3D[] mergedCps, out leftTransform, out rightTransform);

			// before modifying we calculate the difference in 
			// positions between the end of the left and the start of the right spline
			Vector3D deltaC0 = GetDeltaC0(left.ControlPoints, right.ControlPoints);

			// Remove the first knot at the joint and get the tangent adjustment
			var deltaC1 = RemoveFirstKnot(ref mergedKnots, ref mergedCps, lengthOfLeftSpline);

			// Remove another knot at the joint and get the curvature adjustment
			var deltaC2 = RemoveAnotherKnot(ref mergedKnots, ref mergedCps, lengthOfLeftSpline);

			return new BSplineMerging(new BSpline(mergedKnots, mergedCps), leftTransform, rightTransform, deltaC0, deltaC1, deltaC2);
		}

		/// <summary>  
		/// Fills the gap between two splines by creating a new spline using
		/// the control points at the end of the left and the start of the right spline
		/// </summary>
		/// <param name="left">Left spline</param>
		/// <param name="right">Right spline</param>
		/// <returns>BSpline with the "gap-filling" segment</returns>
		public static BSpline FillGap(BSpline left, BSpline right)
		{
			if (left == null)
			{
				throw new ArgumentNullException(nameof(left));
			}

			if (right == null)
			{
				throw new ArgumentNullException(nameof(right));
			}

			// Each spline needs at least two control points. The last two of left and the first
			// two of right define the tangent lines at the two ends.
			var leftControl = left.ControlPoints;
			var leftControlLength = leftControl.Length;
			var rightControl = right.ControlPoints;

			var p0 = leftControl[leftControlLength - 2];
			var p1 = leftControl[leftControlLength - 1];

			var startP = rightControl[0];
			var p2 = rightControl[1];

			var line1 = new Line3D(p0, p1);
			var line2 = new Line3D(p2, startP);

			// Points one third and two thirds along the straight gap are projected onto the left
			// end tangent line and the right start tangent line. The bridge therefore leaves p1
			// along the left's direction and reaches startP along the right's. For p1 = (0,0,0)
			// and startP = (3,0,0), the points (1,0,0) and (2,0,0) are moved onto the lines.
			var p1Closest = line1.ClosestPoint((2.0 / 3.0) * p1 + (1.0 / 3.0) * startP);
			var p2Closest = line2.ClosestPoint((1.0 / 3.0) * p1 + (2.0 / 3.0) * startP);
            
            var cps = new Point3D[]{p1, p1Closest, p2Closest, startP};

			// Four zeros and four ones make the result a single cubic Bezier segment from p1 to
			// startP.
			return new BSpline(new[] { 0, 0, 0, 0, 1, 1, 1, 1.0 }, cps);
		}

		private BSplineMerging(
			BSpline result,
			BSplineKnotTransform leftKnotTransform,
			BSplineKnotTransform rightKnotTransform,
			Vector3D deltaC0,
			Vector3D deltaC1,
			Vector3D deltaC2)
		{
			this.Spline = result ?? throw new System.ArgumentNullException(nameof(result));
			this.LeftKnotTransform = leftKnotTransform;
			this.RightKnotTransform = rightKnotTransform;
			this.DeltaC0 = deltaC0;
			this.DeltaC1 = deltaC1;
			this.DeltaC2 = deltaC2;
		}

		/// <summary>
		/// Gets the new spline after merging 2 splines and making them into 1 C-C2
		/// </summary>
		public BSpline Spline { get; }

		/// <summary>
		/// Gets the left knot transformation
		/// </summary>
		public BSplineKnotTransform LeftKnotTransform { get; }

		/// <summary>
		/// Gets the right knot transformation
		/// </summary>
		public BSplineKnotTransform RightKnotTransform { get; }

		/// <summary>
		/// Gets the C0 difference between the splines
		/// </summary>
		public Vector3D DeltaC0 { get; }

		/// <summary>
		/// Gets the C1 difference between the splines
		/// </summary>
		public Vector3D DeltaC1 { get; }

		/// <summary>
		/// Gets the C2 difference between the splines
		/// </summary>
		public Vector3D DeltaC2 { get; }

		/// <summary>
		/// The actual work of appending the two cubic B-splines.
		/// Assumption: The two splines end and start close to each other (same spot)
		/// </summary>
		/// <param name="left">Left spline</param>
		/// <param name="right">Right  spline</param>
		/// <param name="knots">Out: The new knot array</param>
		/// <param name="controlPoints">Out: The new Control Point array</param>
		/// <param name="transL">Out:  knot transform for knots from left spline</param>
		/// <param name="transR">Out: knot transform for knots from right spline</param>
		/// <returns> index of the joint in the merged knot array </returns>
		internal static int AppendSplines(
			BSpline left,
			BSpline right,
			out double[] knots,
			out Point3D[] controlPoints,
			out BSplineKnotTransform transL,
			out BSplineKnotTransform transR)
		{
			if (left == null)
			{
				throw new ArgumentNullException(nameof(left));
			}

			if (right == null)
			{
				throw new ArgumentNullException(nameof(right));
			}

			// The return value is left.Knots.Length - 3. For example, a left spline with 8 knots
			// gives 5, the middle of the joint knots, which sit at indices 4 to 6 of the merged
			// array.
			controlPoints = MergeControlPoints(left, right);
			knots = MergeKnots(left, right, out transL, out transR);
			return left.Knots.Length - 3;
		}

		private static Point3D[] MergeControlPoints(BSpline left, BSpline right)
		{
			// The right spline's first control point is dropped because the left's last one stands
			// in for it at the joint, so the count is one less than the sum. The offset between
			// the two is reported separately as DeltaC0.
			var cps = new Point3D[left.ControlPoints.Length + right.ControlPoints.Length - 1];
			var index = 0;
			foreach (var p in left.ControlPoints)
			{
				cps[index++] = p;
			}

			for (int i = 1; i < right.ControlPoints.Length; ++i)
			{
				cps[index++] = right.ControlPoints[i];
			}

			return cps;
		}

		private static double[] MergeKnots(
			BSpline left,
			BSpline right,
			out BSplineKnotTransform leftTransform,
			out BSplineKnotTransform rightTransform)
		{
			// All left knots are kept, the right's four start-clamp knots are skipped, and one
			// more left knot is overwritten. The merged vector therefore has four more knots than
			// the merged control points.
			double[] knots = new double[left.Knots.Length + right.Knots.Length - 4 - 1];

			var lenLeft = left.Length();
			var lenRight = right.Length();
			var lenTotal = lenLeft + lenRight;

			// Each spline's knots are weighted by its share of the combined length, so lengths 30
			// and 10 give 0.75 and 0.25. The right transform is given the mapped end of the left
			// range, so the two ranges meet.
			leftTransform = new BSplineKnotTransform(left.Knots, lenLeft / lenTotal, 0.0);
			var end = leftTransform.Transform(left.Knots[left.Knots.Length - 1]);
			rightTransform = new BSplineKnotTransform(right.Knots, lenRight / lenTotal, end);

			int index = 0;
			foreach (var k in left.Knots)
			{
				knots[index++] = leftTransform.Transform(k);
			}

			// Stepping back makes the right's knot at index 4, its first knot past the start
			// clamp, overwrite the left's last end knot. This leaves the joint value three times.
			--index;
			var knotsAsArray = right.Knots;
			for (int i = 4; i < knotsAsArray.Length; ++i)
			{
				knots[index++] = rightTransform.Transform(knotsAsArray[i]);
			}

			// Rescales the result to [0,1], whatever range the transforms produced.
			BSplineUtilities.NormalizeKnots(knots);
			return knots;
		}

		private static Vector3D GetDeltaC0(Point3D[] left, Point3D[] right)
		{
			// Works on the original arrays, because the merged array no longer holds right's first
			// point.
			var lastPoint = left[left.Length - 1];
			var firstPoint = right[0];
			return new Vector3D(lastPoint, firstPoint);
		}

		internal static Vector3D RemoveFirstKnot(ref double[] knots, ref Point3D[] cps, int i)
		{
			// At joint index i, cps[i-2] is the joint control point, and cps[i-3] and cps[i-1] are
			// its neighbours from the left and the right spline.
			double k1 = knots[i - 2];
			double u_i = knots[i];
			double k2 = knots[i + 2];

			// For example, k1 = 0.4, u_i = 0.6 and k2 = 0.8 give alpha 0.5, so p_new is the
			// midpoint of the neighbours. If the joint point already equals p_new, deltaC1 is
			// zero.
			double alpha = (u_i - k1) / (k2 - k1); // Weight between the two closest knots

			var p_7 = cps[i - 3];
			var p_6 = cps[i - 2];
			var p_5 = cps[i - 1];

			var p_new = alpha * p_5 + (1.0 - alpha) * p_7; // Combine the two neighbouring control points to find a new control point
			var deltaC1 = new Vector3D(p_new, p_6); // the delta between the new and the existing control point

			// After this step the joint knot appears twice and the joint control point is gone.
			RemoveKnotAndControlPoint(ref knots, ref cps, i);

			return deltaC1;
		}

		/// <summary>
		/// Removes another knot and control point at the joint of the two splines
		/// and replaces the control point before it by a recalculated one.
		/// </summary>
		/// <param name="knots">The knots</param>
		/// <param name="cps">The control points</param>
		/// <param name="i">Index of the knot to remove</param>
		/// <returns>  Delta between the two recalculated control points </returns>
		internal static Vector3D RemoveAnotherKnot(ref double[] knots, ref Point3D[] cps, int i)
		{
			// Called with the same i after RemoveFirstKnot. At that point knots[i-1] and knots[i]
			// hold the joint value, and i-3, i-2 and i+1, i+2 are the nearest knots on either
			// side.
			double u_im3 = knots[i - 3];
			double u_im2 = knots[i - 2];
			double u_i = knots[i];
			double u_ip1 = knots[i + 1];
			double u_ip2 = knots[i + 2];

			double out2_t = (u_i - u_im3) / (u_ip1 - u_im3);
			double out1_t = (u_i - u_im2) / (u_ip2 - u_im2);

			// The math here is basically the same as per DeBoors formula
			Point3D out2_u = DeBoorRecursive(0, knots, cps, i - 3, u_i);
			// At level 0 DeBoorRecursive returns a control point, so out2_u and out1_u are
			// cps[i-3] and cps[i-2]. At level 1, in2_v blends cps[i-5] and cps[i-4], and in1_v
			// blends cps[i-1] and cps[i].
			Point3D out1_u = DeBoorRecursive(0, knots, cps, i - 2, u_i);
			Point3D in2_v = DeBoorRecursive(1, knots, cps, i - 4, u_i);
			Point3D in1_v = DeBoorRecursive(1, knots, cps, i, u_i);

			// p0 solves out2_u = out2_t * p0 + (1 - out2_t) * in2_v, the replacement point worked
			// out from the left. p1 solves the matching blend from the right. When they agree,
			// deltaC2 is zero.
			var p0 = (out2_u - (1.0 - out2_t) * in2_v) / out2_t;

			var p1 = (out1_u - out1_t * in1_v) / (1.0 - out1_t);

			Vector3D deltaC2 = new Vector3D(p0, p1);

			RemoveKnotAndControlPoint(ref knots, ref cps, i);

			// After the shift, index i-3 still holds the point before the removed one. It is
			// replaced by the midpoint of the two estimates, which splits deltaC2 evenly between
			// them.
			cps[i - 3] = 0.5 * (p0 + p1);
			return deltaC2;
		}
		
		/// <summary>
		/// For example, 12 knots with i = 5 lose knots[5] and cps[3], leaving 11 knots and one
		/// fewer control point. Array.Resize assigns new arrays through the ref parameters, so
		/// callers see the shortened arrays.
		/// </summary>
		private static void RemoveKnotAndControlPoint(ref double[] knots, ref Point3D[] cps, int i)
		{
			// Shift knots and control points down 1 to remove (overwrite) knot i and control point i - 2
			for (int index = i; index < (knots.Length - 1); index++)
			{
				knots[index] = knots[index + 1];
			}

			for (int index = i - 2; index < (cps.Length - 1); index++)
			{
				cps[index] = cps[index + 1];
			}

			Array.Resize(ref knots, knots.Length - 1);
			Array.Resize(ref cps, cps.Length - 1);
		}

		/// <summary>
		/// Computes the result of the recursive DeBoor function - computes a point 
		/// on the B-spline with the specified parameter
		/// </summary>
		/// <param name="k">The recursion level.</param>
		/// <param name="knots">The knots.</param>
		/// <param name="cps">The control points</param>
		/// <param name="i">The index.</param>
		/// <param name="t">The parameter</param>
		/// <returns>A new point on the spline</returns>
		internal static Point3D DeBoorRecursive(int k, double[] knots, Point3D[] cps, int i, double t)
		{
			if (k == 0)
			{
				return cps[i];
			}

			// The span runs from knots[i] to knots[i + 4 - k]. For example, k = 1, knots[i] = 0.2,
			// knots[i + 3] = 0.6 and t = 0.5 weight cps[i] by 0.75 and cps[i - 1] by 0.25. Indices
			// are not checked, so i must be at least k.
			double k_i = knots[i];
			double k_ip1 = knots[i + 4 - k];

			return (t - k_i) / (k_ip1 - k_i) * DeBoorRecursive(k - 1, knots, cps, i, t) +
			       (k_ip1 - t) / (k_ip1 - k_i) * DeBoorRecursive(k - 1, knots, cps, i - 1, t);
		}
	}
}
