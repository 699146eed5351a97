/*
 * Models a square checkerboard target of four quadrants centred on the origin and tells a matcher
 * where a scanned point should lie, given its reflection. A point's quadrant comes from the signs
 * of its X and Y, and its reflection, compared with ReflectionThreshold, must agree with that
 * quadrant's colour. Matching points are returned where they are with almost no weight.
 * Mismatching points are moved to the nearer axis and weighted by how close they lie to a quadrant
 * border inside the board.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.PatternMatching.ColoredShapes;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.PatternMatching.Checkerboard
{
	public class CheckerBoard2D : IColoredShape2D
	{
		private static readonly Vector2D UpDir = new Vector2D(0, 1).Normalize();
		private static readonly Vector2D RightDir = new Vector2D(1, 0).Normalize();

		public CheckerBoard2D(double sideLength, bool topLeftIsBlack, ushort reflectionThreshold)
		{
			if (sideLength <= 0.0)
			{
				throw new ArgumentOutOfRangeException();
			}

			SideLength = sideLength;
			QuadrantSize = sideLength / 2.0;
			TopLeftIsBlack = topLeftIsBlack;
			ReflectionThreshold = reflectionThreshold;
		}

		/// <summary>
		/// Gets the length of the side (in meter).
		/// </summary>
		/// <value>The length of the side.</value>
		public double SideLength { get; }

		/// <summary>
		/// Gets the dimension of one of the four quadrants of a checkerboard.
		/// </summary>
		/// <value>The size of the quadrant.</value>
		public double QuadrantSize { get; }

		/// <summary>
		/// Gets a value indicating whether the top left is black.
		/// </summary>
		/// <value><c>true</c> if the top left is black; otherwise, <c>false</c>.</value>
		public bool TopLeftIsBlack { get; }

		/// <summary>
		/// Gets the reflection threshold.
		/// </summary>
		/// <value>The reflection threshold.</value>
		public ushort ReflectionThreshold { get; }

		public Point2D GetClosestPointOfMatchingIntensity(Point2D p, ushort reflection, out double weight, out double correspondence)
		{
			var pos = new Vector2D(p.X, p.Y);
			// Projections onto the fixed axes: dpHorizontal is the Y coordinate and dpVertical is
			// the X coordinate.
			var dpHorizontal = Vector2D.DotProduct(UpDir, pos);
			var dpVertical = Vector2D.DotProduct(RightDir, pos);

			var dpHorizontalPositive = dpHorizontal >= 0;
			var dpVerticalPositive = dpVertical >= 0;
			// Zero counts as positive. With TopLeftIsBlack the quadrants where X and Y share a
			// sign are black; otherwise the quadrants with opposite signs are black.
			var isBlack = TopLeftIsBlack ? dpHorizontalPositive == dpVerticalPositive : dpHorizontalPositive != dpVerticalPositive;

			// A reflection above the threshold is expected exactly on black quadrants.
			if ((reflection > ReflectionThreshold) == isBlack)
			{
				// point matches
				weight = 0.0001 * Relevance(dpHorizontal, dpVertical);
				correspondence = 1.0;
				return p;
			}

			// point does not match
			correspondence = 0.0;
			weight = Relevance(dpHorizontal, dpVertical);
			// Feet of the point on the two axes. The distance to onUp is |X| and to onRight is
			// |Y|, so the nearer border wins: (0.02, 0.05) goes to (0, 0.05).
			var onUp = (Point2D)(dpHorizontal * UpDir);
			var onRight = (Point2D)(dpVertical * RightDir);
			var upLen = Point2D.SquaredDistance(p, onUp);
			var rightLen = Point2D.SquaredDistance(p, onRight);
			var isUp = upLen < rightLen;
			return isUp ? onUp : onRight;
		}

		/// <summary>
		/// Gives 0 outside the board, otherwise a Gaussian of the distance to the nearest border
		/// that matters. With QuadrantSize 0.1, sigma is 0.02 and l is 0.06. Then (0.01, 0.03)
		/// gives exp(-0.25) ≈ 0.78, while (0.005, 0.08) uses 0.08 - 0.06 = 0.02 and gives exp(-1) ≈
		/// 0.37.
		/// </summary>
		private double Relevance(double dpRightUp, double dpRightDown)
		{
			dpRightUp = Math.Abs(dpRightUp);
			dpRightDown = Math.Abs(dpRightDown);
			double bigDp;
			double smallDp;
			if (dpRightUp > dpRightDown)
			{
				bigDp = dpRightUp;
				smallDp = dpRightDown;
			}
			else
			{
				bigDp = dpRightDown;
				smallDp = dpRightUp;
			}

			if (bigDp >= QuadrantSize)
			{
				// Point is not on checkerboard
				return 0.0;
			}

			var sigma = QuadrantSize * 0.2;
			var l = QuadrantSize - 2 * sigma;
			double dominant;
			if (bigDp < l)
			{
				dominant = smallDp;
			}
			else
			{
				var d = bigDp - l;
				dominant = Math.Max(smallDp, d);
			}

			return Math.Exp(-dominant * dominant / (sigma * sigma));
		}

		public override string ToString()
		{
			// Shows the side in centimetres and the threshold as a percentage of the full 16-bit
			// range of 65535.
			return String.Format(CultureInfo.InvariantCulture.NumberFormat, "Cross l={0:F1}cm topLeft={1} threshold={2} ({3:F0}%)", SideLength * 100, TopLeftIsBlack ? "black" : "white", ReflectionThreshold, 100.0 * ReflectionThreshold / 65535.0);
		}
	}
}
