/*
 * Converts a track position plus a distance run along one rail into a chainage, and gives the rail
 * length between two chainages. The constructor gets a table of (internal station, cumulative left
 * rail length, cumulative right rail length) rows, reading it from the cache file or computing it
 * from the track. From those rows it builds three linear interpolators: chainage to both rail
 * lengths, and each rail length back to chainage. A chainage lookup maps the start chainage to
 * that rail's length, adds the offset and maps the sum back, so every query relies on the
 * constructor having filled the interpolators first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Track.Geometry;

namespace Brimeto.Rw.Core.Track.Chainage
{
	public class ChainageCorrection
	{
		private readonly BSplineTrack _track;
		private readonly string _cacheFile;
		/// <summary>
		/// Each row is [internal station, left total, right total], in ascending station order,
		/// with the first row holding zero totals.
		/// </summary>
		private readonly double[][] _interpolationData;
		/// <summary>
		/// Maps station to a two-element result, [0] left total and [1] right total; its x range is
		/// the accepted chainage range.
		/// </summary>
		private readonly LinearInterpolation _globalInterpolator;
		private readonly LinearInterpolation _leftSideInterpolator;
		private readonly LinearInterpolation _rightSideInterpolator;

		public double MinChainage
		{
			get { return _globalInterpolator.MinX; }
		}

		public double MaxChainage
		{
			get { return _globalInterpolator.MaxX; }
		}

		public ChainageCorrection(BSplineTrack Track)
			: this(Track, string.Empty)
		{
		}

		/// <summary>
		/// A null or empty CacheFile turns caching off: File.Exists returns false for it and
		/// SaveInterpolationData returns early.
		/// </summary>
		public ChainageCorrection(BSplineTrack Track, string CacheFile)
		{
			if (Track == null)
				throw new ArgumentNullException("Track", "Track can't be null.");
			this._track = Track;
			this._cacheFile = CacheFile;
			double[][] data;
			// A corrupt or truncated cache file makes the load throw, so the table is recomputed
			// and the file overwritten.
			try
			{
				if (InterpolationDataFileExists())
				{
					data = this.LoadInterpolationData();
				}
				else
				{
					data = this.CreateInterpolationData();
					this.SaveInterpolationData(data);
				}
			}
			catch
			{
				data = this.CreateInterpolationData();
				try
				{
					this.SaveInterpolationData(data);
				}
				catch
				{
				}
			}
			_interpolationData = data;

			var globalx = _interpolationData.Select(i => i[0]).ToArray();
			var globaly = _interpolationData.Select(i => new[] { i[1], i[2] }).ToArray();
			_globalInterpolator = new LinearInterpolation(globalx, globaly);

			// Inverting the table only works because rows are added only when both rail totals
			// have grown.
			var lfsidex = _interpolationData.Select(i => i[1]).ToArray();
			var leftSidey = _interpolationData.Select(i => i[0]).ToArray();
			_leftSideInterpolator = new LinearInterpolation(lfsidex, leftSidey);

			var rtsidex = _interpolationData.Select(i => i[2]).ToArray();
			var rightSidey = _interpolationData.Select(i => i[0]).ToArray();
			_rightSideInterpolator = new LinearInterpolation(rtsidex, rightSidey);
		}

		public double GetChainage(double StartChainage, double Offset, Side OdometerSideChainage, bool Extrapolate)
		{
			switch (OdometerSideChainage)
			{
				case Side.Left:
					return this.GetLeftChainage(StartChainage, Offset, Extrapolate);
				case Side.Right:
					return this.GetRightChainage(StartChainage, Offset, Extrapolate);
				default:
					throw new System.ArgumentException("RailChainage");
			}
		}

		public double GetLeftChainage(double StartChainage, double Offset, bool Extrapolate)
		{
			if (!IsValidChainage(StartChainage))
				return double.NaN;

			// Example: chainage 100 maps to left length 102.5, and an offset of 10 gives 112.5,
			// which the left interpolator maps back to a chainage.
			var globalOffset = _globalInterpolator.Evaluate(StartChainage)[0] + Offset;
			if (!IsValidOffset(globalOffset, Side.Left))
			{
				if (!Extrapolate)
					return double.NaN;

				// Past the track ends, one unit of rail length counts as one unit of chainage.
				// Example: left MinX 0, chainage MinX 1000 and a sum of -5 give 995.
				if (globalOffset < _leftSideInterpolator.MinX)
				{
					// extrapolateBefore
					return globalOffset - _leftSideInterpolator.MinX + _globalInterpolator.MinX;
				}
				if (_leftSideInterpolator.MaxX < globalOffset)
				{
					// extrapolateAfter
					return globalOffset - _leftSideInterpolator.MaxX + _globalInterpolator.MaxX;
				}
				// Reached when globalOffset is NaN, because both comparisons above are false for
				// NaN.
				return double.NaN;
			}
			return this._leftSideInterpolator.Evaluate(globalOffset)[0];
		}

		public double GetRightChainage(double StartChainage, double Offset, bool Extrapolate)
		{
			if (!IsValidChainage(StartChainage))
				return double.NaN;

			var globalOffset = _globalInterpolator.Evaluate(StartChainage)[1] + Offset;
			if (!IsValidOffset(globalOffset, Side.Right))
			{
				if (!Extrapolate)
					return double.NaN;

				if (globalOffset < _rightSideInterpolator.MinX)
				{
					// extrapolateBefore
					return globalOffset - _rightSideInterpolator.MinX + _globalInterpolator.MinX;
				}
				if (_rightSideInterpolator.MaxX < globalOffset)
				{
					// extrapolateAfter
					return globalOffset - _rightSideInterpolator.MaxX + _globalInterpolator.MaxX;
				}
				return double.NaN;
			}
			return this._rightSideInterpolator.Evaluate(globalOffset)[0];
		}

		public double GetDistance(double StartChainage, double EndChainage, Side OdometerSideChainage)
		{
			switch (OdometerSideChainage)
			{
				case Side.Left:
					return this.GetLeftDistance(StartChainage, EndChainage);
				case Side.Right:
					return this.GetRightDistance(StartChainage, EndChainage);
				default:
					throw new System.ArgumentException("RailChainage");
			}
		}

		/// <summary>
		/// The start and end chainages are not range-checked here. Because the absolute difference
		/// is taken, the order of the two arguments does not matter.
		/// </summary>
		public double GetLeftDistance(double StartChainage, double EndChainage)
		{
			var StartGlobalOffset = _globalInterpolator.Evaluate(StartChainage)[0];
			var EndGlobalOffset = _globalInterpolator.Evaluate(EndChainage)[0];
			return Math.Abs(EndGlobalOffset - StartGlobalOffset);
		}

		public double GetRightDistance(double StartChainage, double EndChainage)
		{
			var StartGlobalOffset = _globalInterpolator.Evaluate(StartChainage)[1];
			var EndGlobalOffset = _globalInterpolator.Evaluate(EndChainage)[1];
			return Math.Abs(EndGlobalOffset - StartGlobalOffset);
		}

		private double[][] CreateInterpolationData()
		{
			var allLinearizeSplineLocationGreater = new List<double[]>();
            // Despite its name, this holds the parametric spline location of the begin station,
            // which is the lower bound of the walk.
            double length = this._track.EvaluateAtLocalStation(this._track.LocalBeginStation).ParametricSplineLocation;
            double endLocation = this._track.EvaluateAtLocalStation(this._track.LocalEndStation).ParametricSplineLocation;
			double leftTotal = 0.0;
			double rightTotal = 0.0;
			ITrackInfo previousTrackInfo = null;
			// Knot values inside the range, plus both end locations, are sorted and de-duplicated,
			// so the walk covers both ends exactly once.
			foreach (
                var parametricValue in
                (from y in
                     this._track.LocalTrack.ComputeLinearizedKnotValues(LinearizationMode.HighPrecision)
						.Where(y => length <= y && y <= endLocation).Concat(new double[2]
				{
                        length,
                        endLocation
				})
                 orderby y
                 select y).Distinct<double>())
			{
				// A point that fails to evaluate is skipped and previousTrackInfo is kept, so the
				// next chord spans the gap.
				try
				{
					var trackInfo = _track.EvaluateAtParametric(parametricValue);
					double leftDistance = 0.0;
					double rightDistance = 0.0;
					double stationDelta = 0.0;
					if (previousTrackInfo != null)
					{
                        // Rail length is summed from straight chords between consecutive rail-head
                        // points.
                        leftDistance = previousTrackInfo.LeftRailAtMidOfRailHead.Distance(trackInfo.LeftRailAtMidOfRailHead);
                        rightDistance = previousTrackInfo.RightRailAtMidOfRailHead.Distance(trackInfo.RightRailAtMidOfRailHead);
                        stationDelta = trackInfo.InternalStation - previousTrackInfo.InternalStation;
						leftTotal += leftDistance;
						rightTotal += rightDistance;
					}
					// A point whose step is zero on either rail or in station adds no row. Its
					// distance is still added to the totals and lands in the next row.
					var allStepsNonZero = !leftDistance.Equals(0.0) && !rightDistance.Equals(0.0) && !stationDelta.Equals(0.0);
					if ((previousTrackInfo == null) | allStepsNonZero)
						allLinearizeSplineLocationGreater.Add(new [] { trackInfo.InternalStation, leftTotal, rightTotal });
					previousTrackInfo = trackInfo;
				}
				catch
				{
				}
			}
			// Interpolation needs at least two rows. If the constructor's first attempt throws
			// here, the retry in its catch block throws again.
			if (allLinearizeSplineLocationGreater.Count < 2)
				throw new FormatException();
			return allLinearizeSplineLocationGreater.ToArray();
		}

		private bool InterpolationDataFileExists()
		{
			return File.Exists(_cacheFile);
		}

		private void SaveInterpolationData(double[][] Interpolation)
		{
			if (string.IsNullOrEmpty(_cacheFile))
				return;
			// File layout: an Int32 row count, then for each row an Int32 length followed by that
			// many doubles. FileMode.Create replaces any existing file.
			using (var output = new FileStream(_cacheFile, FileMode.Create, FileAccess.Write))
			using (var writer = new BinaryWriter(output))
			{
				writer.Write(Interpolation.Length);
				foreach (var inner in Interpolation)
				{
					writer.Write(inner.Length);
					foreach (var value in inner)
						writer.Write(value);
				}
			}
		}

		private double[][] LoadInterpolationData()
		{
			using (var input = new FileStream(_cacheFile, FileMode.Open, FileAccess.Read))
			using (var reader = new BinaryReader(input))
			{
				int outerLength = reader.ReadInt32();
				var Ret = new double[outerLength][];
				for (int outer = 0; outer < outerLength; outer++)
				{
					int innerLenght = reader.ReadInt32();
					Ret[outer] = new double[innerLenght];
					for (int inner = 0; inner < innerLenght; inner++)
						Ret[outer][inner] = reader.ReadDouble();
				}
				// Trailing bytes reject the file. Reading past the end raises
				// EndOfStreamException, which the constructor's catch also handles.
				if (input.Position != input.Length)
					throw new IOException("Invalid file size!");
				return Ret;
			}
		}

		/// <summary>
		/// Both bounds are inclusive, so the exact track ends are valid.
		/// </summary>
		private bool IsValidChainage(double Chainage)
		{
			var interpolator = _globalInterpolator;
			if (Chainage < interpolator.MinX)
				return false;
			if (interpolator.MaxX < Chainage)
				return false;
			return true;
		}

		private bool IsValidOffset(double Offset, Side Side)
		{
			// Any Side other than Left selects the right-rail interpolator.
			var interpolator = Side == Side.Left ? _leftSideInterpolator : _rightSideInterpolator;
			if (Offset < interpolator.MinX)
				return false;
			if (interpolator.MaxX < Offset)
				return false;
			return true;
		}
	}
}
