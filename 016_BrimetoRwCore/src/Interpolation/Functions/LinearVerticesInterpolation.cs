/*
 * Interpolates a fixed-size set of 2D vertices over an ascending parameter. Each sample x owns
 * DimY points, and vertex k is blended linearly between vertex k of the two samples around x.
 * InterpolatePoints returns Point2D values, while InterpolateVertices returns [x, y] arrays.
 * Outside the data range both return the first or last sample instead. The constructor checks
 * sizes and ordering and keeps the caller's arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Interpolation.Functions {
	
	public class LinearVerticesInterpolation {
		public double MinX { get; }
		public double MaxX { get; }
		public int NumDataPoints { get; }
		public int DimY { get; }

		private readonly double[] _xs;
		private readonly Point2D[][] _ys;

		/// <summary>
		/// Initialize a <see cref="LinearVerticesInterpolation"/> based on the given input data xs and ys
		/// </summary>
		/// <param name="xs">Array (size N) of input parameters</param>
		/// <param name="ys">Jagged array (size [N][DimY]) of vertices for each input parameter</param>
		public LinearVerticesInterpolation(double[] xs, Point2D[][] ys) {
			if (xs == null || ys == null) { throw new ArgumentNullException();}
			if (xs.Length < 2) { throw new ArgumentException("not enough data for interpolation"); }
			if (xs.Length != ys.Length) { throw new ArgumentException("xs.Length (" + xs.Length + ") does not match ys.Length (" + ys.Length + ")"); }
			if (!ArrayUtils.CheckOrder(xs)) { throw new ArgumentException("Given data is not ascending"); }

			_xs = xs;
			_ys = ys;
			MinX = xs[0];
			MaxX = xs[xs.Length-1];
			NumDataPoints = xs.Length;
			DimY = ys[0].Length;
			
			for (var j = 1; j < NumDataPoints; j++) {
				if (xs[j-1] > xs[j]) {throw  new ArgumentException("xs not in ascending order"); }
				// Every sample must have as many vertices as the first one, which sets DimY.
				if (ys[j].Length != DimY) { throw new ArgumentException($"ys[{j}].Length {ys[j].Length} is inconsistent, expected {DimY}"); }
			}
		}

		[PublicAPI]
		public Point2D[] InterpolatePoints(double x) {
			var i = ArrayUtils.BinarySearchIndexBefore(_xs, x);
			// In both clamped cases the stored array itself is returned, not a copy, so caller
			// changes to it reach the interpolator.
			if (i < 0) {
				// X smaller than smallest X, just return the vertices of that one
				return _ys[0]; 
			}
			var i2 = i + 1;
			if (i2 >= _ys.Length) {
				// X bigger than biggest X, just return the vertices of that one
				return _ys[i]; 
			}
			var x1Orig = _xs[i];
			var x2Orig = _xs[i2];
			var v1 = _ys[i];
			var v2 = _ys[i2];
			var n = DimY;
			Point2D[] result = new Point2D[n];
			for (var k = 0; k < n; k++) {
				var p = v1[k];
				var p2 = v2[k];
				// Fraction of the way from x1Orig to x2Orig, the same for every vertex; e.g. 10
				// and 20 with x = 12.5 give 0.25.
				var u = (x - x1Orig)/(x2Orig - x1Orig);
				result[k] = p + ((p2 - p)*u);
			}
			return result;
		}

		public double[][] InterpolateVertices(double x) {
			var i = ArrayUtils.BinarySearchIndexBefore(_xs, x);
			// Unlike InterpolatePoints, the clamped cases go through Convert, so the caller always
			// gets new outer arrays.
			if (i < 0) {
				// X smaller than smallest X, just return the vertices of that one
				return Convert(_ys[0]); 
			}
			var i2 = i + 1;
			if (i2 >= _ys.Length) {
				// X bigger than biggest X, just return the vertices of that one
				return Convert(_ys[i]); 
			}
			var x1Orig = _xs[i];
			var x2Orig = _xs[i2];
			var v1 = _ys[i];
			var v2 = _ys[i2];
			var n = DimY;
			double[][] result = new double[n][];
			for (var k = 0; k < n; k++) {
				var p = v1[k];
				var p2 = v2[k];
				var u = (x - x1Orig)/(x2Orig - x1Orig);
				// Same blend as InterpolatePoints, applied to X and Y separately.
				var px = p.X + ((p2.X - p.X)*u);
				var py = p.Y + ((p2.Y - p.Y)*u);
				result[k] = new[] {px,py};
			}
			return result;
		}

		public IEnumerable<double> EnumerateXs() { return _xs.AsEnumerable(); }
		
		/// <summary>
		/// Turns each point into an array through Point2D.ToArray.
		/// </summary>
		private static double[][] Convert(Point2D[] points) {
			var n = points.Length;
			double[][] result = new double[n][];
			for (var i=0; i<n; i++) {
				result[i] = points[i].ToArray();
			}
			return result;
		}
	}
}
