/*
 * Builds a track model from a recorded trolley run: the raw samples become a local B-spline track
 * and a chainage line, and an odometer-to-knot lookup table is built by projecting the raw
 * positions onto that spline. The private constructor checks the table and the measured marks, and
 * LoadHeightAndPositionReference then rebuilds the local track from the start, stop and
 * height-reference marks into a second instance that shares the same table. Callers then evaluate
 * geometry at an odometer value or a measured point, and the two arrays convert between odometer
 * and parametric location by linear interpolation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;

namespace Brimeto.Rw.Core.Devices.IMU
{
	/// <summary>
	/// Instances come only from the static Create methods, because both constructors are private
	/// and Create is the only caller of LoadHeightAndPositionReference.
	/// </summary>
	public class IMUTrack : BSplineTrack
	{
		#region Constructors

		/// <summary>
		/// Used when no marks were recorded: the first and last samples become the start and stop
		/// marks, and the work is passed to the overload that takes explicit marks.
		/// </summary>
		public static IMUTrack Create(IList<TrolleyIMUDataPoint> data, double minDistance, double referenceGauge, double cantBase)
		{
			// create default measured points based on the first and last distance / odometer for backwards compatibility
			var startPoint = data[0];
			var endPoint = data[data.Count - 1];

			var startTimeMs = (int)( startPoint.TimeStamp * 1000 );
			var endTimeMs = (int)( endPoint.TimeStamp * 1000 );

			// The raw odometer is scaled by a fixed factor and truncated to an int, just as the
			// timestamps above are turned into whole milliseconds by truncation.
			var startOdoMm = (int)( startPoint.UnmodifiedOdometer * 2984.16 );
			var endOdoMm = (int)( endPoint.UnmodifiedOdometer * 2984.16 );
			var points = new[]
			{
				new MeasuredImuPoint(MeasurementPointType.StartPoint, "start", startTimeMs, startOdoMm, startPoint),
				new MeasuredImuPoint(MeasurementPointType.StopPoint,  "end",   endTimeMs,   endOdoMm,   endPoint)
			};

			return Create(data, points, minDistance, referenceGauge, cantBase);
		}

		/// <summary>
		/// Throws if the modified odometers never change, if they change direction, or if a mark
		/// lies outside the odometer range of the resulting table.
		/// </summary>
		public static IMUTrack Create(IList<TrolleyIMUDataPoint> data, MeasuredImuPoint[] points, double minDistance, double referenceGauge, double cantBase)
		{
			// EnsureOrder returns true for ascending data, so reverse is set for a run whose
			// modified odometer falls.
			var reverse = !EnsureOrder(data.Select(s => s.ModifiedOdometer));
			var filteredData = new List<TrackDataPoint>();
			filteredData.AddRange(data
				.FilterMinDistance(s => s.Position, minDistance)
				.Select(s => s.GetTrackDataPoint(reverse)));
			// Only samples at least minDistance apart go into the spline, and the chainage line
			// uses those same points, running from 0 to the spline's 2D length.
			var localTrack = new LocalBSplineTrack(filteredData, minDistance, BSplineTrackSource.IMUTrajectory, referenceGauge, cantBase, 0D);
			// use incremental distance which not reset at zero ...
			var incChainage = 0D + localTrack.ReferenceSpline.Length2D();
			// create chainage line with distances related to actual local coordinate system ...
			var chainageLine = new ChainageLine(filteredData.Select(s => s.GetPoint()), 0D, incChainage);

			// The table is built from the unfiltered data because it projects every raw sample,
			// not only the spline points.
			var map = CreateOdometerKnotMapping(data, localTrack);
			if (reverse)
			{
				map.Reverse();
			}
			// A reversed run takes the right rail as the fixed side, so ToString reports that
			// instance as reversed.
			var fixedSide = reverse ? Side.Right : Side.Left;
			return new IMUTrack(localTrack, chainageLine, map, points, fixedSide).LoadHeightAndPositionReference();
		}

		// hot spot: fast lookup for odometer/parametric mapping
		[DebuggerDisplay("odo = {Odometer} t = {Knot}")]
		private struct OdometerKnotPair
		{
			public readonly double Odometer;
			public readonly double Knot;

			public OdometerKnotPair(double odometer, double knot)
			{
				this.Odometer = odometer;
				this.Knot = knot;
			}
		}

		/// <summary>
		/// The data base may contain individual points with solar archlength distance
		/// of less than <seealso cref="Constant.MinDistBetweenPoins"/> that are too close together
		/// but may differ wrt. time/odometer values. Reasons can be conversion rounding errors
		/// or activated/stopped measurement that caused shift of the odometer values.
		/// The <see cref="ProcessedExpress"/> data will likely contain such case(s).
		/// <para/>
		/// This function projects the actual raw points onto the b-spline and creates a new
		/// knot/odometer map (no over-laps for same knots) with odometers of actual values (i.e. raw points)
		/// </summary>
		/// <param name="data">raw data</param>
		/// <param name="localTrack">The localBSplineTrack must not be the final version since it's used to compute the knots from the raw odometers</param>
		/// <returns></returns>
		private static List<OdometerKnotPair> CreateOdometerKnotMapping(IList<TrolleyIMUDataPoint> data, LocalBSplineTrack localTrack)
		{
			// With a tighter projection precision, samples lying close together still project to
			// separate knots, so most of them keep a table entry.
			var projection = BSplineProjection.CreateProjection(localTrack.ReferenceSpline, true);
			projection.ProjectionPrecision = 1E-5;
			var map = new List<OdometerKnotPair>();
			var lastKnot = double.NegativeInfinity;
			foreach (var item in data.FilterMinDistance(s => s.Position, minDistance: 0.1))
			{
				var pr = projection.Project(item.Position);
				var knot = pr.ParametricSplineLocation;
				// The knots stay strictly increasing, so a sample that projects onto or behind an
				// earlier knot is dropped together with its odometer, and the first one to reach a
				// knot keeps it.
				if (knot <= lastKnot)
				{
					continue;
				}
				lastKnot = knot;
				map.Add(new OdometerKnotPair(item.UnmodifiedOdometer, knot));
			}
			return map;
		}

		/// <summary>
		/// Constructs the IMU2Chainage Object from
		/// <paramref name="points"/>,
		/// <paramref name="map"/> and
		/// <paramref name="localTrack"/>
		/// </summary>
		/// <param name="localTrack">The linear approximated data used to construct a BSpline track.</param>
		/// <param name="chainageLine">The corresponding chainage line (length of line parts / maps parametric spline location to total chainage along line)</param>
		/// <param name="map">The lookup table maps from knot (spline location) to odometer values (pulses)</param>
		/// <param name="points">Some reference points along the route</param>
		/// <param name="fixedSide">this side is assumed to be the side were the train's cant is taken from</param>
		private IMUTrack(LocalBSplineTrack localTrack, ChainageLine chainageLine, List<OdometerKnotPair> map, MeasuredImuPoint[] points, Side fixedSide)
			: base(localTrack, chainageLine)
		{
			if (map == null)
			{
				throw new ArgumentNullException();
			}
			if (points == null)
			{
				throw new ArgumentNullException();
			}
			if (points.Length < 2)
			{
				throw new ArgumentException("less than two measured points");
			}
			if (fixedSide == Side.Unknown)
			{
				throw new ArgumentException("fixed side unknown - not allowed");
			}
			FixedSide = fixedSide;

			// The marks are sorted by timestamp, so MeasuredStartPoint and MeasuredEndPoint are
			// the earliest and the latest marks, whatever their type.
			this.MeasuredPoints = points.OrderBy(o => o.TimestampMs).ToArray();
			var n = map.Count;
			if (n < 2)
			{
				throw new ArgumentException("not enough knots to map");
			}
			this._knots = new double[n];
			this._odometer = new double[n];
			// The table must be non-decreasing in odometer, so reversing it beforehand is what
			// lets a reversed run through this check.
			var lastOdo = map[0].Odometer;
			for (var i = 0; i < n; i++)
			{
				var odo = map[i].Odometer;
				// Equal neighbours are allowed, so two entries may share an odometer value.
				if (odo < lastOdo)
				{
					throw new ArgumentException("odometer-knot map is not well ordered");
				}
				lastOdo = odo;
				this._odometer[i] = odo;
				this._knots[i] = map[i].Knot;

				if (i == 0)
				{
					this.OdometerMin = this.OdometerMax = odo;
				}
				else
				{
					this.OdometerMin = Math.Min(this.OdometerMin, odo);
					this.OdometerMax = Math.Max(this.OdometerMax, odo);
				}
			}

			// Every mark must lie inside [OdometerMin, OdometerMax] with no tolerance, and err is
			// the signed overshoot: with a range of [100, 500], a mark at 98 gives err=-2.
			for (var i = 0; i < points.Length; i++)
			{
				var point = points[i];
				var odometer = point.Odometer;
				if (odometer < this.OdometerMin || odometer > this.OdometerMax)
				{
					var err = odometer < this.OdometerMin
						? odometer - this.OdometerMin
						: odometer - this.OdometerMax;

					throw new ArgumentOutOfRangeException(
						"points[" + i + "]",
						string.Format(NumberFormatInfo.InvariantInfo,
						"{0} is out of track's odometer range [ {1} : {2} ] err={3}m",
						point, this.OdometerMin, this.OdometerMax, err));
				}
			}
		}

		/// <summary>
		/// The odometer arrays are assigned by reference, so both instances share one table and
		/// only the local track differs.
		/// </summary>
		private IMUTrack(IMUTrack old, LocalBSplineTrack newLocalTrack)
			: base(newLocalTrack, old.ChainageLine)
		{
			this._odometer = old._odometer;
			this._knots = old._knots;
			this.OdometerMin = old.OdometerMin;
			this.OdometerMax = old.OdometerMax;
			this.MeasuredPoints = old.MeasuredPoints;
			this.FixedSide = old.FixedSide;
		}

		private IMUTrack LoadHeightAndPositionReference()
		{
			var userInfos = new List<LocalReferenceRailInfo>();

			// Only start, stop and height-reference marks are used, in time order, so for two
			// marks at the same spot the later one wins.
			var measuredPointsOrdered = MeasuredPoints
				.Where(w => (w.Type == MeasurementPointType.StartPoint)
						|| (w.Type == MeasurementPointType.StopPoint)
						|| (w.Type == MeasurementPointType.HeightReferenceAutoMark)
						|| (w.Type == MeasurementPointType.HeightReferenceManualMark))
				.OrderBy(p => p.TimestampMs);

			foreach (MeasuredImuPoint p in measuredPointsOrdered)
			{
				var height = p.HeightReference;
				var position = p.PositionReference;

				// A mark with neither a height nor a position reference rail adds no entry and so
				// keeps any earlier entries.
				if (height == Side.Unknown && position == Side.Unknown)
				{
					continue;
				}

				// Find the parametric location of this reference position
				var parametricLocation = ConvertOdometerToParametricLocation(p.Odometer);

				// Every entry at or after the new location, less a tolerance of 0.0001, is
				// removed, so the list stays ascending and a later mark overrides anything at or
				// beyond its own place on the track.
				userInfos.RemoveAll(info => info.ParametricLocation - parametricLocation > -0.0001);

				// store user defined height reference left or right rail for local super elevation
				userInfos.Add(new LocalReferenceRailInfo(parametricLocation, height, position));
			}

			if (userInfos.Count == 0)
			{
				return this;
			}

			// With a single entry, a copy is mirrored to 1 - t and placed so that the list stays
			// ascending.
			if (userInfos.Count == 1)
			{
				// if we only have one record, we create a new entry that is independent of the parametric location
				var info1 = userInfos[0];
				var endLocation = 1d - info1.ParametricLocation;

				// For t = 0.8 the copy goes to 0.2 and is inserted before it; for t = 0.3 the copy
				// goes to 0.7 and is added after it; for t = 0.5 the copy lands at the same
				// location and is added after it.
				if (endLocation < 0.5)
				{
					userInfos.Insert(
						0, new LocalReferenceRailInfo(endLocation, info1.HeightReferenceRail, info1.PositionReferenceRail));
				}
				else
				{
					userInfos.Add(
						new LocalReferenceRailInfo(endLocation, info1.HeightReferenceRail, info1.PositionReferenceRail));
				}
			}

			// StepFunctionStayAtValue is passed with the entries, which are in ascending
			// parametric order.
			var newLocalTrack = new LocalBSplineTrack(
				this.LocalTrack,
				userInfos,
				ReferenceRailCalculationMode.StepFunctionStayAtValue);

			return new IMUTrack(this, newLocalTrack);
		}

		#endregion Constructors

		// start/stop point and reference measurent marks
		public MeasuredImuPoint[] MeasuredPoints { get; }

		/// <summary>
		/// MeasuredPoints always has at least two entries, because the constructor rejects fewer,
		/// so both indexers are in range.
		/// </summary>
		public MeasuredImuPoint MeasuredStartPoint => this.MeasuredPoints[0];

		public MeasuredImuPoint MeasuredEndPoint => this.MeasuredPoints[this.MeasuredPoints.Length - 1];

		/// <summary>
		/// Lowest odometer value used to construct the track
		/// <para />
		/// Units: cnt/mm
		/// </summary>
		public double OdometerMin { get; }

		/// <summary>
		/// Highest odometer value used to construct the track
		/// <para />
		/// Units: cnt/mm
		/// </summary>
		public double OdometerMax { get; }

		/// <summary>
		/// A side (either left or right rail) that is fixed for any projections to this track
		/// i.e. the undelying train's cant is projected onto that side.
		/// <para/>
		/// This is the rail with increasing altitudes - given the train's start- and endpoint.
		/// </summary>
		public Side FixedSide { get; }

		/// <summary>
		/// Compute the parametric location and the corresponding local reference track information
		/// based on a measured view point.
		/// </summary>
		/// <param name="point">The measured start, stop or height reference point</param>
		/// <returns>Local track reference track information</returns>
		public ITrackInfo EvaluateAtMeasuredPoint(MeasuredImuPoint point)
		{
			var odometer = point.Odometer;
			return EvaluateAtOdometer(odometer);
		}

		/// <summary>
		/// Compute the parametric location and the corresponding local reference track information
		/// based on a measured odometer point.
		/// </summary>
		/// <param name="odometer">The odometer position to evaluate at.</param>
		public ITrackInfo EvaluateAtOdometer(double odometer)
		{
			// Values up to 0.001 outside the range are clamped to the nearest end and larger ones
			// throw: with OdometerMin = 100, an input of 99.9995 becomes 100 and an input of 99.99
			// throws.
			if (odometer < this.OdometerMin)
			{
				// small violations are allowed.
				if (Math.Abs(this.OdometerMin - odometer) > 0.001)
				{
					var err = string.Format(CultureInfo.InvariantCulture, "odometer={0} is out of range [{1}, {2}]", odometer, this.OdometerMin, this.OdometerMax);
					throw new ArgumentOutOfRangeException(nameof(odometer), err);
				}
				odometer = this.OdometerMin;
			}
			else if (odometer > this.OdometerMax)
			{
				// small violations are allowed.
				if (Math.Abs(this.OdometerMax - odometer) > 0.001)
				{
					var err = string.Format(CultureInfo.InvariantCulture, "odometer={0} is out of range [{1}, {2}]", odometer, this.OdometerMin, this.OdometerMax);
					throw new ArgumentOutOfRangeException(nameof(odometer), err);
				}
				odometer = this.OdometerMax;
			}
			// The input is first mapped to a knot by linear interpolation in the table, and the
			// geometry is then evaluated at that knot.
			var t = LinearInterpolation.Interpolate(odometer, this._odometer, this._knots);
			return EvaluateAtParametric(t);
		}

		public double ConvertParametricLocationToOdometer(double t)
		{
			// t may lie up to 0.001 outside [0, 1] and is passed on unclamped, so the lookup for
			// it goes beyond the ends of the table.
			if (t < -0.001 || t > 1.001)
			{
				throw new ArgumentOutOfRangeException(nameof(t), t.ToString(NumberFormatInfo.InvariantInfo));
			}
			return LinearInterpolation.Interpolate(t, this._knots, this._odometer);
		}

		public double ConvertOdometerToParametricLocation(double odometer)
		{
			// The same 0.001 tolerance applies as in EvaluateAtOdometer, but the value is not
			// clamped before the lookup.
			if (odometer < this.OdometerMin - 0.001 || odometer > this.OdometerMax + 0.001)
			{
				throw new ArgumentOutOfRangeException(nameof(odometer), odometer.ToString(NumberFormatInfo.InvariantInfo));
			}
			return LinearInterpolation.Interpolate(odometer, this._odometer, this._knots);
		}

		public override string ToString()
		{
			var a = this.MeasuredStartPoint.PointNo;
			var b = this.MeasuredEndPoint.PointNo;
			// The text depends on FixedSide, which Create sets to Left for an ascending run and to
			// Right for a descending one.
			switch (this.FixedSide)
			{
				case Side.Left:
					return "IMUTrack '" + a + "' -> '" + b + "'";

				case Side.Right:
					return "!Reversed! IMUTrack'" + a + "' -> '" + b + "'";

				default:
					return string.Format("???{0}??? IMUTrack'{1}' -> '{2}'", this

	.FixedSide, a, b);
			}
		}

		/// <summary>
		/// Returns true for ascending values and false for descending ones, and equal neighbours
		/// are allowed in either case: 1, 1, 2, 3 is ascending, and 5, 5, 4, 4 is descending.
		/// </summary>
		private static bool EnsureOrder(IEnumerable<double> values)
		{
			double last = double.NaN;
			int dir = 0;
			int i = 0;
			foreach (var value in values)
			{
				if (double.IsNaN(last))
				{
					last = value;
					continue;
				}
				var d = value - last;
				// The direction is set by the first nonzero step, so leading repeats such as 7, 7,
				// 7, 8 are skipped until the first change.
				if (dir == 0)
				{
					// determine direction on first step
					if (d > 0)
					{
						dir = +1;
					}
					else if (d < 0)
					{
						dir = -1;
					}
				}
				else if (dir > 0 && d < 0)
				{
					throw new ArgumentException("data not ordered (expected ascending) @ " + i);
				}
				else if (d > 0 && dir < 0)
				{
					throw new ArgumentException("data not ordered (expected descending) @ " + i);
				}
				last = value;
				++i;
			}
			// An empty input, a single value or all-equal values never set a direction, so they
			// throw here.
			if (dir == 0)
			{
				throw new InvalidDataException("data is neither in ascending nor in descending order");
			}
			return dir > 0;
		}

		#region Data

		// knots-to-odometer mapping (lookup table) from parametric location [0, 1] to odometer in pulses
		private readonly double[] _odometer;

		/// <summary>
		/// Runs in parallel with _odometer: both arrays have the same length (at least two), entry
		/// i of one matches entry i of the other, and _odometer is non-decreasing.
		/// </summary>
		private readonly double[] _knots;

		#endregion Data
	}
}
