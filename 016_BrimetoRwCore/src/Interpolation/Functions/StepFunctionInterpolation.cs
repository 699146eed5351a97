/*
 * Piecewise-constant lookup: Evaluate returns the stored row of one sample and never blends. An
 * exact x match returns that sample; otherwise SnapToNext picks the sample after x rather than the
 * one before, with clamping at both ends. SnapToNext takes part in equality and copying. In the
 * binary form it is one extra byte written after the version.
 */
using System;
using JetBrains.Annotations;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Core.Utils;

namespace Brimeto.Rw.Core.Interpolation.Functions {
	/// <summary>
	/// A staircase function, returns the values of the data point at or before x.  If snap is used, it rounds up to the
	/// next data point.
	/// </summary>
	public sealed class StepFunctionInterpolation : InterpolationBase, IEquatable<StepFunctionInterpolation> {
		private const string SerializationTagString = "StepFunctionInterpolation";
		private static readonly byte[] SerializationTag = ByteConverter.ConvertSerializerTag(SerializationTagString);

		/// <summary>
		/// Can change after construction; the next Evaluate uses the new value.
		/// </summary>
		public bool SnapToNext { get; set; }
		
		[PublicAPI]
		public StepFunctionInterpolation(double[] xs, double[,] ys, bool snapToNext) : base(xs, ys) {
			SnapToNext = snapToNext;
		}

		public override double[] Evaluate(double x) {
			// Array.BinarySearch expects ascending xs; a negative result is the complement of the
			// index of the first larger element.
			var index = Array.BinarySearch(Xs, x);
			if (index < 0) {
				// With Xs 0, 10, 20: x = 13 gives 2, the sample at 20 when snapping and, after the
				// decrement, the one at 10 when not. x = -5 gives 0, which becomes -1 without
				// snapping and is clamped to 0; x = 25 gives 3, clamped to 2.
				index = ~index;
				if (!SnapToNext) { index -= 1; }
				if (index < 0) {
					index = 0;
				} else if (index >= Xs.Length) {
					index = Xs.Length - 1;
				}
			}
			var result = new double[Dim];
			for (var i = 0; i < Dim; i++) {
				result[i] = Ys[index, i];
			}
			return result;
		}

		public bool Equals(StepFunctionInterpolation other) {
			return other != null &&
			       Dim == other.Dim &&
			       NumDataPoints == other.NumDataPoints &&
			       ArrayUtils.EqualsExcatly(Xs, other.Xs) &&
			       ArrayUtils.EqualsExcatly(Ys, other.Ys) &&
			       SnapToNext == other.SnapToNext;
		}

		public StepFunctionInterpolation Copy() {
			var n = Xs.Length;
			var dim = Dim;
			var xsN = new double[n];
			Array.Copy(Xs, xsN, n);
			var ysN = new double[n, dim];
			// Row-major Array.Copy duplicates the whole table, so the copy is independent of this
			// instance.
			Array.Copy(Ys, ysN, n*dim);
	
			return new StepFunctionInterpolation(xsN, ysN, SnapToNext);
		}

		public static byte[] ToBytes([NotNull] StepFunctionInterpolation interpolator) {
			if (interpolator == null) { throw new ArgumentNullException(nameof(interpolator));}
			// Same layout as the linear interpolator, plus one byte for SnapToNext right after the
			// version.
			var data = new byte[
				SerializationTag.Length + 1 + // version
				1 + // SnapToNext
				4 + //numDataPoints
				4 + //Dim
				8 * interpolator.NumDataPoints + //Xs
				interpolator.Dim * 8 * interpolator.NumDataPoints]; //Ys
			
			var offset = 0;
			offset = ByteConverter.WriteSerializerTag(data, offset, SerializationTag, 1);
			offset = ByteConverter.Write(data, offset, interpolator.SnapToNext);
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

		public static int FromBytes(byte[] buffer, int offset, out StepFunctionInterpolation interpolator) {
			offset = ByteConverter.ReadSerializerTag(buffer, offset, SerializationTag, out var version);
			if (version != 1) { throw new ArgumentException($"unable to parse '{SerializationTagString}' version {version}", nameof(buffer)); }
			// Reads the flag back at the same position ToBytes wrote it.
			offset = ByteConverter.Read(buffer, offset, out bool snapToNext);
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
			interpolator = new StepFunctionInterpolation(xs, ys, snapToNext);
			return offset;
		}

		
	}
}
