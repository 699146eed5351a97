/*
 * Linear interpolation between neighbouring samples, offered as static helpers over plain arrays
 * and as an instance built on InterpolationBase. Evaluate finds the interval with Locate and
 * interpolates each dimension separately. GetLargestDelta searches the segments around an x range
 * for the steepest slope. ToBytes and FromBytes share one field order: the tag with its version,
 * the point count, the dimension, all xs, then ys row by row. FromBytes returns the offset just
 * past its data, so several objects can be read from one buffer.
 */
using System;
using JetBrains.Annotations;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Core.Utils;

namespace Brimeto.Rw.Core.Interpolation.Functions {
	/// <summary>
	/// N-dimensional piecewise-linear interpolation
	/// * N-dimensional input and N-dimensional output
	/// * Piecewise linear projection of the given input values resulting in N-dimensional output values
	/// * During evaluation the data points are binary searched for. In case the requested value finds exact matches the upper matching data point is returned
	/// </summary>
	/// <see cref="LinearVerticesInterpolation"/>
	public sealed class LinearInterpolation : InterpolationBase, IEquatable<LinearInterpolation> {
		private const string SerializationTagString = "LinearInterpolation";
		/// <summary>
		/// Byte form of the tag name, computed once and written at the head of every serialized
		/// instance.
		/// </summary>
		private static readonly byte[] SerializationTag = ByteConverter.ConvertSerializerTag(SerializationTagString);

		/// <summary>
		/// Interpolate a single value pair
		/// </summary>
		[PublicAPI]
		public static double Interpolate(double x, double x0, double x1, double y0, double y1) {
			// y/x = (y1-y0)/(x1-x0)
			// y = (x-x0)*(y1-y0)/(x1-x0)+y0
			return (x-x0)/(x1-x0)*(y1-y0) + y0;
		}
		
		public static double Interpolate(double x, double[] xs, double[] ys) {
			if (xs.Length != ys.Length) { throw new ArgumentException("X,Y arrays have different length"); }
			// Works without an instance. The index is clamped to 0..xs.Length-2 so that i and i+1
			// are valid, and where x lies outside that segment the segment's line is extended.
			var i = ArrayUtils.BinarySearchIndexBefore(xs, x);
			if (i < 0) {
				i = 0;
			}
			if (i + 1 >= xs.Length) {
				i = xs.Length - 2;
			}
			var i2 = i + 1;
			var x1 = xs[i];
			var x2 = xs[i2];
			var y1 = ys[i];
			var y2 = ys[i2];
			// A gap below 1e-10 returns y1 without dividing, and any decreasing pair falls under
			// this too.
			if (x2 - x1 < 0.0000000001) {
				return y1;
			}
			return Interpolate(x, x1, x2, y1, y2);
		}

		/// <summary>
		/// Performs linear interpolation
		/// </summary>
		/// <param name="x">The x value for which to interpolate the y value</param>
		/// <param name="xs">X values</param>
		/// <param name="ys">Y values</param>
		/// <param name="fromIndex">Start at index <paramref name="fromIndex"/> when searching for matching y value</param>
		/// <param name="toIndex">Stop at index <paramref name="toIndex"/> when searching for matching y value</param>
		/// <returns>The interpolated y value</returns>
		public static double Interpolate(double x, double[] xs, double[] ys, int fromIndex, int toIndex) {
			if (xs.Length != ys.Length) {
				throw new ArgumentException("X,Y arrays have different length");
			}
			// The search is limited to fromIndex..toIndex, but the clamp below still uses the full
			// array length.
			var i = ArrayUtils.BinarySearchIndexBefore(xs, x, fromIndex, toIndex);
			if (i < 0) {
				i = 0;
			}
			if (i + 1 >= xs.Length) {
				i = xs.Length - 2;
			}
			var i2 = i + 1;
			var x1 = xs[i];
			var x2 = xs[i2];
			var y1 = ys[i];
			var y2 = ys[i2];
			if (x2 - x1 < 0.0000000001) {
				return y1;
			}
			return Interpolate(x, x1, x2, y1, y2);
		}

		/// <summary>
		/// Initialize a <see cref="LinearInterpolation"/> based on the given input data xs and ys
		/// </summary>
		/// <param name="xs">Array (size N) of input parameters</param>
		/// <param name="ys">1D-Array (size N) of output values</param>
		public LinearInterpolation(double[] xs, double[] ys)
			: base(xs, ArrayUtils.To2D(ys)) { }

		/// <summary>
		/// Initialize a <see cref="LinearInterpolation"/> based on the given input data xs and ys
		/// </summary>
		/// <param name="xs">Array (size N) of input parameters</param>
		/// <param name="ys">Jagged array (size [N][Dim]) of output values</param>
		public LinearInterpolation(double[] xs, double[][] ys)
			: base(xs, ArrayUtils.To2D(ys)) { }

		/// <summary>
		/// Initialize a <see cref="LinearInterpolation"/> based on the given input data xs and ys
		/// </summary>
		/// <param name="xs">Array (size N) of input parameters</param>
		/// <param name="ys">2D-Array (size [N,Dim]) of output values representing an Dim-dimensional parametric curve</param>
	    public LinearInterpolation(double[] xs, double[,] ys)
            : base(xs, ys) { }
		
		/// <summary>
		/// Performs the interpolation for the given parameter value x
		/// </summary>
		/// <param name="x">Input parameter</param>
		/// <returns>interpolation result, array with <see cref="InterpolationBase.Dim"/> items</returns>
		public override double[] Evaluate(double x) {
			// Locate returns 0..NumDataPoints-2, so low + 1 is valid; an x outside the data range
			// extends the first or last segment.
			var low = Locate(x);
			var result = new double[Dim];
			// Equal neighbouring xs would divide by zero, so the lower sample is returned as it
			// is.
			if (Xs[low].Equals(Xs[low + 1])) {
				for (var i = 0; i < Dim; i++) {
					result[i] = Ys[low, i];
				}
			} else {
				for (var i = 0; i < Dim; i++) {
					result[i] = Interpolate(x, Xs[low], Xs[low + 1], Ys[low, i], Ys[low + 1, i]);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the largest delta in the x-interval [x0,x1] for dimension <paramref name="dim"/>
		/// </summary>
		[PublicAPI]
		public (double x0, double x1, double y0, double y1) GetLargestDelta(int dim, double x0, double x1) {
			if (x0 >= x1) { throw new ArgumentException($"invalid interval [ {x0} : {x1} ]"); }

			// Checks every segment from the one containing x0 through the one containing x1,
			// including segments only partly inside; e.g. Xs 0,1,2 with Ys 0,1,4 and [0.5,1.5]
			// compares slopes 1 and 3 and returns (1, 2, 1, 4).
			var i = Locate(x0);
			var u = Locate(x1) + 1;

			var dMax = 0.0;
			var iMax = i; //returned by default if no sensible delta found
			for (; i < u; i++) {
				var dx = Xs[i + 1] - Xs[i];
				if (dx <= 0) { continue; } //can't divide when dx=0
				var d = Math.Abs((Ys[i + 1, dim] - Ys[i, dim]) / dx);
				// Only a strictly larger slope replaces the best, so on ties the earlier segment
				// wins and NaN slopes never win.
				if (!(d > dMax)) { continue; }
				dMax = d;
				iMax = i;
			}

			return (Xs[iMax], Xs[iMax + 1], Ys[iMax, dim], Ys[iMax + 1, dim]);
		}
		
		public bool Equals(LinearInterpolation other) {
			// Size checks run first, so the element-by-element comparisons only run for matching
			// shapes.
			return other != null &&
			       Dim == other.Dim &&
			       NumDataPoints == other.NumDataPoints &&
			       ArrayUtils.EqualsExcatly(Xs, other.Xs) &&
			       ArrayUtils.EqualsExcatly(Ys, other.Ys);
		}

		public LinearInterpolation Copy() {
			var n = Xs.Length;
			var dim = Dim;
			var xsN = new double[n];
			Array.Copy(Xs, xsN, n);
			var ysN = new double[n, dim];
			// Array.Copy treats a 2D array as one row-major sequence, so n*dim elements cover the
			// whole table; the copy shares no array with the original.
			Array.Copy(Ys, ysN, n*dim);
	
			return new LinearInterpolation(xsN, ysN);
		}

		public static byte[] ToBytes(LinearInterpolation interpolator) {
			// Sizes the buffer for the tag, a one-byte version, two 4-byte ints and 8 bytes per
			// double; e.g. 3 points in 2 dimensions need tag length + 1 + 8 + 24 + 48 bytes.
			var data = new byte[
				SerializationTag.Length + 1 + // version
				4 + //numDataPoints
				4 + //Dim
				8 * interpolator.NumDataPoints + //Xs
				interpolator.Dim * 8 * interpolator.NumDataPoints]; //Ys
			
			var offset = 0;
			// Fields are written in exactly the order FromBytes reads them, so a change on one
			// side needs the same change on the other.
			offset = ByteConverter.WriteSerializerTag(data, offset, SerializationTag, 1);
			offset = ByteConverter.Write(data, offset, interpolator.NumDataPoints);
			offset = ByteConverter.Write(data, offset, interpolator.Dim);
			for (var i = 0; i < interpolator.NumDataPoints; i++) {
				offset = ByteConverter.Write(data, offset, interpolator.Xs[i]);
			}
			for (var i = 0; i < interpolator.NumDataPoints; i++) {
				for (var j = 0; j < interpolator.Dim; j++) {
					offset = ByteConverter.Write(data, offset, interpolator.Ys[i, j]);
				}
			}
			return data;
		}

		public static int FromBytes(byte[] buffer, int offset, out LinearInterpolation interpolator) {
			offset = ByteConverter.ReadSerializerTag(buffer, offset, SerializationTag, out var version);
			// Only version 1 is understood; any other version throws before the payload is read.
			if (version != 1) { throw new ArgumentException($"unable to parse '{SerializationTagString}' version {version}", nameof(buffer)); }
			offset = ByteConverter.Read(buffer, offset, out int numDataPoints);
			offset = ByteConverter.Read(buffer, offset, out int dim);
			var xs = new double[numDataPoints];
			for (var i = 0; i < numDataPoints; i++) {
				offset = ByteConverter.Read(buffer, offset, out xs[i]);
			}
			var ys = new double[numDataPoints,dim];
			for (var i = 0; i < numDataPoints; i++) {
				for (var j = 0; j < dim; j++) {
					offset = ByteConverter.Read(buffer, offset, out ys[i, j]);
				}
			}
			// The constructor checks the decoded xs again, so a misordered payload throws here.
			interpolator = new LinearInterpolation(xs, ys);
			return offset;
		}
	}
}
