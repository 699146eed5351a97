/*
 * Holds the validated sample table that the interpolation subclasses share, and finds which
 * interval an x falls into. The constructor checks sizes and requires strictly increasing or
 * strictly decreasing xs. It keeps the caller's arrays themselves, not copies. Subclasses call
 * Locate, which goes through Hunt: Hunt gallops outward from the previous lookup's interval and
 * finishes with BinarySearch on the bracket it found, and BinarySearch decides whether the next
 * call may reuse its result. That remembered index, _lastIndex, is the state every lookup reads
 * and changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Brimeto.Rw.Core.Interpolation.Parametric.Internal;

namespace Brimeto.Rw.Core.Interpolation.Functions {
	public abstract class InterpolationBase: IInterpolation {
		protected readonly double[] Xs;
		protected readonly double[,]  Ys;
		protected readonly bool Ascending;
		
		/// <summary>
		/// Interval from the last search, or -1 when there is no usable hint and Hunt must search
		/// the whole table.
		/// </summary>
		private int _lastIndex = -1;
		/// <summary>
		/// How far a new result may lie from the previous one and still be kept as a hint: the
		/// integer fourth root of the point count, at least 1; e.g. 100 points give 3 and 10 points
		/// give 1.
		/// </summary>
		private readonly int _correlationDistance;

		public int NumDataPoints { get; private set;  }
		public int Dim { get; private set; }

		public double MinX => Xs[0];
		public double MaxX => Xs[Xs.Length-1];
		
		protected InterpolationBase(double[] xs, double[,] ys) {
			if (xs == null || ys == null) { throw new ArgumentNullException(); }
			NumDataPoints = xs.Length;
			Dim = ys.GetLength(1);
			if (ys.GetLength(0) != NumDataPoints) { throw new ArgumentException("xs.Count (" + NumDataPoints + ") does not match ys.Count (" + ys.GetLength(0) + ")"); }
			if (NumDataPoints < 2) { throw new ArgumentException("not enough data points (got " + NumDataPoints + ")"); }
			if (Dim < 1) { throw new ArgumentException("empty ys array (dim 0)"); }

			// Runs before the arrays are stored, so an unordered or repeated x rejects the input
			// and no object is built.
			Ascending = CheckOrder(xs);

			this.Xs = xs;
			this.Ys = ys;
			_correlationDistance = Math.Max(1, (int) Math.Pow(NumDataPoints, 0.25));
		}

		public double EvaluateSingle(double x) { return Evaluate(x)[0]; }
		public abstract double[] Evaluate(double x);
		
		/// <exception cref="InvalidOperationException">thrown if there are less than 2 data points</exception>
		protected internal int Locate(double x) {
			if (NumDataPoints < 2) { throw new InvalidOperationException("not enough data points"); }
			return Hunt(x);
		}
		
		/// <returns>IEnumerable with the internally stored data points, first double is x, other n are y</returns>
		[ExcludeFromCodeCoverage]
		public IEnumerable<double[]> EnumerateData() {
			var num = NumDataPoints;
			var dim = Dim;
			for (var i=0; i < num; i++) {
				// Each item is a new array [x, y0, …, yDim-1], so callers can change it without
				// touching the stored samples.
				var item = new double[1 + dim];
				item[0] = Xs[i];
				for (var j = 0; j < dim; j++) {
					item[1 + j] = Ys[i, j];
				}
				yield return item;
			}
		}

        /// <summary>Searches the whole sorted vector for value x returning the index j such that x is
        /// between x[j] and x[j+1]. x can be either increasing or decreasing. The result is clamped to the valid
        /// interval indices if x is outside of the range.</summary>
		internal int BinarySearch(double x) {
            return BinarySearch(x, 0, NumDataPoints - 1);
        }
        
		/// <summary>Searches sorted vector x between indices loStart and hiStart for value x returning the index j such that x is
        /// between x[j] and x[j+1]. x can be either increasing or decreasing, but the direction must not change between loStart 
        /// and hiStart. The result is clamped to the valid interval indices if x is outside of the range.</summary>
		internal int BinarySearch(double x, int loStart, int hiStart) {
			var lo = loStart;
            var hi = hiStart;
            // lo == hi is allowed; the loop then does nothing and the clamp below still returns a
            // valid interval.
            if (lo < 0 || lo > hi || hi >= NumDataPoints) {
                throw new ArgumentException("Invalid values for lower and upper bound: [" + lo + "," + hi + "]");
            }

            // Keeps x between Xs[lo] and Xs[hi] in the data's direction; comparing the test with
            // Ascending lets one loop serve both, since for descending data x < Xs[pivot] is what
            // moves lo up.
            while (hi - lo > 1) {
                var pivot = (hi + lo) >> 1;
                if ((x >= Xs[pivot]) == Ascending) {
                    lo = pivot;
                } else {
                    hi = pivot;
                }
            }

            // A result near the previous hint is remembered, while a jump larger than
            // _correlationDistance clears it, so the next Hunt searches the whole table instead of
            // galloping from far away. On the first call _lastIndex is -1, so a result of 0 is
            // still kept.
            var closeToLastIndex = Math.Abs(lo - _lastIndex) <= _correlationDistance;
            _lastIndex = closeToLastIndex ? lo : -1;
            // Clamps to 0..NumDataPoints-2 so lo and lo+1 are valid; e.g. Hunt passes lo = hi =
            // NumDataPoints-1 when the hint is the last index, and this returns NumDataPoints-2.
            return Math.Max(0, Math.Min(NumDataPoints - 2, lo));
		}
		
        /// <summary>Assuming that the previous call to Locate was for a close x, this method tries to find the correct index faster.</summary>
		[ExcludeFromCodeCoverage]
		 internal int Hunt(double x) {
            var indexGuess = _lastIndex;
            // Without a valid hint, fall back to a full binary search.
            if (indexGuess < 0 || indexGuess > NumDataPoints - 1) {
                return BinarySearch(x, 0, NumDataPoints - 1);
            }
            var j = 1;

            int hi;            
            // x is at or past the hint in the data's direction: step forward by 1, 2, 4, … until a
            // point beyond x or the end is reached, keeping the last passed point as the lower
            // bound.
            if ((x >= Xs[indexGuess]) == Ascending) {
                while (true) {
                    hi = indexGuess + j;
                    if (hi >= NumDataPoints - 1) {
                        hi = NumDataPoints - 1;
                        break;
                    }
                    if ((x < Xs[hi]) == Ascending) {
                        break;
                    }
                    indexGuess = hi;
                    j += j;
                }
            }else {
                hi = indexGuess;
                while (true) {
                    indexGuess = indexGuess - j;
                    if (indexGuess <= 0) {
                        indexGuess = 0;
                        break;
                    }
                    if ((x >= Xs[indexGuess]) == Ascending) {
                        break;
                    }
                    hi = indexGuess;
                    j += j;
                }
            }

            // The bracket [indexGuess, hi] now contains x, so the binary search covers only it.
            return BinarySearch(x, indexGuess, hi);
        }
		
		/// <summary>
		/// Reverses the samples in place: Xs goes to BSplineUtilities.ReverseKnotsArray, Ys rows
		/// are swapped end for end, and every dimension flagged in invert is negated too; invert
		/// needs exactly one flag per dimension.
		/// </summary>
		[ExcludeFromCodeCoverage]
		internal void InternalReverseLikeBSpline(bool[] invert) {
			if (invert.Length != Dim) { throw new ArgumentException("invert.Length"); }

			BSplineUtilities.ReverseKnotsArray(Xs);
			
			// Two indices walk inward swapping rows; with 5 points the pairs are (0,4) and (1,3),
			// and the loop stops at a = b = 2.
			var a = 0;
			var b = NumDataPoints - 1;
			while (a < b)
			{
				for (var i = 0; i < Dim; i++)
				{
					var y = Ys[a, i];
					if (invert[i])
					{
						Ys[a, i] = -Ys[b, i];
						Ys[b, i] = -y;
					}
					else
					{
						Ys[a, i] = Ys[b, i];
						Ys[b, i] = y;
					}
				}
				a++;
				b--;
			}

			// Only an odd point count leaves a middle row, which stays in place but must still be
			// negated in the flagged dimensions.
			if (a != b) { return; }
			for (var i = 0; i < Dim; i++)
			{
				if (invert[i])
				{
					Ys[a, i] = -Ys[a, i];
				}
			}
		}

		private bool CheckOrder(double[] xs) {
			// The direction comes from the first and last x, and every neighbour pair must then
			// strictly follow it. Equal first and last values count as descending and then fail
			// the check, so two equal xs throw.
			var asc = xs[0] < xs[NumDataPoints - 1];
			if (asc) {
				var current = xs[0];
				for (var j = 1; j < NumDataPoints; j++) {
					var next = xs[j];
					if (current >= next) { throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Given data is not in ascending order: x[{0}]={1}, x[{2}]={3}", j - 1, current, j, next)); }
					current = next;
				}
			} else {
				var current = xs[NumDataPoints - 1];
				for (var j = NumDataPoints - 2; j >= 0; j--) {
					var next = xs[j];
					if (current >= next) { throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Given data is not in descending order: x[{0}]={1}, x[{2}]={3}", j + 1, current, j, next)); }
					current = next;
				}
			}
			return asc;
		}

	}
}
