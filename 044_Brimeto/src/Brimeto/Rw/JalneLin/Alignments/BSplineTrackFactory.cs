/*
 * Turns an alignment's horizontal, vertical and cant design into a spline track by sampling it at
 * closely spaced stations. CreateTrack switches off some alignment options, runs
 * CreateBSplineTrack and restores the options afterwards. CreateBSplineTrack collects main points
 * bounded by a valid chainage window and spreads knot stations at most 1 m apart between them. It
 * evaluates each station through Align2Cart into a design data point and keeps only points that
 * stay consistent with their predecessor. The kept points form a local track, which is then
 * extended with reference rail changes, a chainage line and metadata; a true result from the
 * progress callback cancels the build and yields null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SurvComCE.Berechnung;
using SurvComCE.CCommon;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Metadata;
using Brimeto.Rw.Core.Track.Metadata.ChainageData;
using Brimeto.Rw.Core.Track.Metadata.Generic;
using Brimeto.Rw.Core.Track.Metadata.Generic.AlignmentFiles;
using Brimeto.Rw.Core.Track.Metadata.Generic.Dictionary;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.JalneLin.Common;
using Brimeto.Rw.JalneLin.Interfaces;
using static SurvComCE.Berechnung.CTrasse;
using TrafoResult=ASTCalc.TrafoResult;
using AIPoint = ASTCalc.AIPoint;
using CGedoCalc = ASTCalc.CGedoCalc;
using Direction = ASTCalc.Direction;
using RETURNCODE = SurvComCE.RETURNCODE;

namespace Brimeto.Rw.JalneLin.Alignments
{
	/// <summary>
	/// A BSplineTrackFactory is responsible for creating IBSplineTracks from ICHainageAlignments.
	/// 
	/// </summary>
	internal class BSplineTrackFactory
	{
	    /// <summary>
	    /// Upper bound on knot spacing: each gap between main points is split into ceil(length /
	    /// this) equal steps, so no step exceeds 1 m.
	    /// </summary>
	    public const double MinStationSamplingDistance = 1.0; // m
        /// <summary>
        /// Smallest gap that counts. Main points closer than this are merged when spacing knots,
        /// and sampled points closer than this in plan are dropped. It is also the lowest allowed
        /// margin of the cant base over the gauge.
        /// </summary>
        public const double MinPointDistance = 0.01; // m

	    private readonly IAlignment _align;
		private readonly TrackType _trackType;
		private readonly Side _db2020FieldSide;
		private readonly VerticalCurveType _verticalCurveType;
		/// <summary>
		/// Passed to every Align2Cart call and to the local track.
		/// </summary>
		private readonly double _referenceGauge;
		/// <summary>
		/// Divisor when converting cant to an angle; it is also passed to Align2Cart and to the
		/// local track.
		/// </summary>
		private readonly double _cantBase;
		/// <summary>
		/// Receives progress percentages from 0 to 100; a true result requests cancellation.
		/// </summary>
		private readonly Func<int, bool> _progressCallback;

		/// <summary>
		/// Starts at -1 so the first progress value, even 0, always differs and is reported; after
		/// that only changed percentages reach the callback.
		/// </summary>
		private int _lastProgress = -1;

		/// <summary>
		/// Validates everything up front so later arithmetic can rely on it: a gauge in (0.45, 100]
		/// m and a cant base 0.01 to 0.15 m larger than the gauge. For example, gauge 1.435 with
		/// cant base 1.5 gives a difference of 0.065 and passes, while a cant base of 1.435 gives 0
		/// and throws.
		/// </summary>
		public BSplineTrackFactory(IAlignment alignment, TrackType trackType, Side db2020FieldSide, VerticalCurveType verticalCurveType, 
                                   double referenceGauge, double cantBase, Func<int, bool> progressCallback)
		{
			if (alignment == null)
				throw new ArgumentNullException();

			if (double.IsNaN(referenceGauge) || double.IsNaN(cantBase))
				throw new ArgumentOutOfRangeException();

			if (referenceGauge <= 0.45 || referenceGauge > 100.0)	// limit gauge, avoid divide by zero
				throw new ArgumentOutOfRangeException("referenceGauge");

			var diff = cantBase - referenceGauge;
			// Together with the gauge check, this keeps the cant base above 0.46 m, so the later
			// cant / _cantBase never divides by zero.
			if (diff < MinPointDistance || diff > 0.15)
			{
				var msg = String.Format(NumberFormatInfo.InvariantInfo, "baseCant - referenceGauge = {0} - {1} = {2} but should be in [0.01, 0.15] meters",
				                        cantBase, referenceGauge, diff);
				throw new ArgumentOutOfRangeException("cantBase", msg);
			}

			if (progressCallback == null)
				throw new ArgumentNullException();

			// DB2020 reference rails depend on a field side, so only Left or Right is accepted for
			// that type; the constructor does not check the value for other track types.
			if (trackType == TrackType.DB2020 && db2020FieldSide != Side.Left && db2020FieldSide != Side.Right)
				throw new ArgumentException("DB2020 invalid field side " + db2020FieldSide);

			_align = alignment;
			_trackType = trackType;
			_db2020FieldSide = db2020FieldSide;
			_verticalCurveType = verticalCurveType;
			_referenceGauge = referenceGauge;
			_cantBase = cantBase;
			_progressCallback = progressCallback;
		}

		public TrackType TrackType
		{
			get { return _trackType; }
		}

        /// <summary>
        /// "Limit" the length of the output track to be 
        /// equal to or longer than that of the original import track.
        /// </summary>
        public double? ImportGlobalStartStation { get; set; }

        /// <summary>
        /// "Limit" the length of the output track to be
        /// equal to or longer than that of the original import track.
        /// </summary>
        public double? ImportGlobalEndStation { get; set; }


        /// <summary>
        /// The type representing the IBSplineTrack that is compatible with SurveyCOM CE files.
        /// </summary>
        public AlignmentFilesMetadata AlignmentFilesMetadata { get; set; }


		/// <summary>
		/// Returns null when the progress callback asks to cancel; exceptions from the build
		/// propagate after the settings are restored.
		/// </summary>
		public BSplineTrack CreateTrack()
		{
			// Save original settings of the alignment
			bool indCalcIsEnabled = _align.IndCalcChainage;
			bool calcPerp2VertAlign = _align.CalcPerpendicular2VertAlign;
			bool calcPerp2Cant = _align.CalcPerpendicular2Cant;
			// The cant offset switch exists only on CantOffsetAlignment, so it is saved and
			// toggled only when the alignment is of that type and had it enabled.
			var cantOffsetAlignment = _align as CantOffsetAlignment;
            bool wasCantOffsetEnabled = cantOffsetAlignment != null && cantOffsetAlignment.IsCantOffsetEnabled;

			// Temporarily disable calcInd and perps to make Align2Cart much faster (it gets 2-3 times slower otherwise),
            // also disable the cant offset, otherwise bugs will happen for curves that are sweeping from left to right.
			_align.IndCalcChainage = true;
			_align.CalcPerpendicular2VertAlign = false;
			_align.CalcPerpendicular2Cant = false;
            if (wasCantOffsetEnabled) cantOffsetAlignment.IsCantOffsetEnabled = false;

			// The finally block restores every saved setting whether the build finishes, is
			// cancelled or throws, so the caller's alignment is left as it was.
			try
			{
				return CreateBSplineTrack(cantOffsetAlignment);
			}
			finally
			{
				// Restore original settings of the alignment
				_align.IndCalcChainage = indCalcIsEnabled;
				_align.CalcPerpendicular2VertAlign = calcPerp2VertAlign;
				_align.CalcPerpendicular2Cant = calcPerp2Cant;
                if (wasCantOffsetEnabled) cantOffsetAlignment.IsCantOffsetEnabled = true;
			}
		}

        /// <summary>
        /// Receives the alignment as CantOffsetAlignment, or null for other types, only to pass its
        /// metadata on to LoadMetadata.
        /// </summary>
        private BSplineTrack CreateBSplineTrack(CantOffsetAlignment cantOffsetAlignment)
		{
			var allMainPoints = GetAllMainPoints();
            var stationValuesForSplineKnots = ComputeStationValuesForSplineKnots(allMainPoints);

            var designData = new List<TrackDesignDataPoint>();
	        int numberOfMainPoints;
            // Knot stations are evaluated in ascending order; a failed or inconsistent point is
            // skipped rather than aborting the build.
            for (var currentMainPointId = 0; currentMainPointId < stationValuesForSplineKnots.Length; currentMainPointId++)
            {
                var station = stationValuesForSplineKnots[currentMainPointId];
                var datapoint = CreateTrackDataPoint(station);
                // PointIsValid compares against the last accepted point, not the last sampled one,
                // so one bad sample does not cause its neighbour to be rejected as well.
                if (PointIsValid(datapoint, designData))
                {
                    designData.Add(datapoint);
                }

                // Progress counts sampled stations, including rejected ones; for example, after 50
                // of 200 stations the callback sees 25. A true result abandons the build with
                // null.
                if (UpdateProgress(currentMainPointId + 1, stationValuesForSplineKnots.Length))
                {
                    return null;
                }
            }
	        numberOfMainPoints = designData.Count;

			// Fewer than two accepted points cannot define a spline span.
			if (numberOfMainPoints < 2)
			{
				throw new InvalidOperationException("Could not create useful TrafoResults. GEDO design files don't match?");
			}

	        // The spline runs from the first to the last accepted point, which may lie inside the
	        // main-point window if edge samples were rejected.
	        var startChainage = designData[0].LocalChainage;
	        var endChainage = designData[numberOfMainPoints - 1].LocalChainage;
            var localTrack = new LocalBSplineTrack(designData.Cast<TrackDataPoint>().ToList(), BSplineTrackSource.IMPORT,
                                                   _referenceGauge, _cantBase, startChainage, endChainage);

		    // compute the reference rails
		    var refracalc = ReferenceRails.ReferenceRailCalculator.Create(_trackType, _align, _db2020FieldSide);
            // ToList evaluates the reference rail changes of the first local track before a second
            // LocalBSplineTrack is built from that track plus those changes.
            var rrinfo = refracalc.EnumerateReferenceChanges(localTrack).ToList();
            localTrack = new LocalBSplineTrack(localTrack, rrinfo, ReferenceRailCalculationMode.IMPORT);

            // The chainage line and the metadata are read from the alignment directly, independent
            // of which sampled points were accepted.
            var chainageLine = ExtractChainageLine(_align);
            var metadata = LoadMetadata(_align, _verticalCurveType.Convert(), cantOffsetAlignment, AlignmentFilesMetadata);
		    var newTrack = new BSplineTrack(localTrack, chainageLine, metadata);

	        // Reports completion. If the loop already reported 100, the callback is not called
	        // again, and the return value is ignored because the track is already built.
	        UpdateProgress(100, 100);
            return newTrack;
		}

	    /// <summary>
	    /// Integer percentage of index over maxIndexInclusive; for example, 3 of 250 gives 300 /
	    /// 250 = 1. The callback runs only when this value changes, and its result (true to cancel)
	    /// is passed back. An unchanged value returns false without calling it.
	    /// </summary>
	    private bool UpdateProgress(int index, int maxIndexInclusive)
	    {
	        var progress = (100 * index) / maxIndexInclusive;
	        if (progress == _lastProgress)
	            return false; // only update 100 times, hard to tell to human that number changes from 99 to 100 again after something that happens probably less than 1 second

	        _lastProgress = progress;
	        return _progressCallback.Invoke(progress);
	    }

	    /// <summary>
	    /// Merges the main points of all three design layers, which may repeat stations; duplicates
	    /// survive here and are merged later by the knot spacing. When a valid window is known,
	    /// points at or outside it are replaced by synthetic start and end points exactly on its
	    /// bounds.
	    /// </summary>
	    private List<ELEMENT_HPTPKT> GetAllMainPoints()
        {
            var mainpoints = new List<ELEMENT_HPTPKT>();
            
            // list with horizontals, verticals and cant
            mainpoints.AddRange(_align.GetMainPoints(CGedoCalc.ALIGNMENT_TYPE.HORIZONTAL));
            mainpoints.AddRange(_align.GetMainPoints(CGedoCalc.ALIGNMENT_TYPE.VERTICAL));
            mainpoints.AddRange(_align.GetMainPoints(CGedoCalc.ALIGNMENT_TYPE.CANT));

            double minChainage;
            double maxChainage;
            FindMinMaxChainage(out minChainage, out maxChainage);

            // NaN means no valid window was found, and the main points are then kept unbounded.
            if (!double.IsNaN(minChainage))
            {
                // Points exactly at the minimum are removed too, so the inserted start point is
                // the only one at that station.
                mainpoints.RemoveAll(r => r.station <= minChainage);
                var startPoint = new ELEMENT_HPTPKT
                                      {
                                          station = minChainage,
                                          typ = HAUPTPKTBEZ.HPT_ANFANG_MODELLSTRECKE
                                      };
                mainpoints.Insert(0, startPoint);
            }

            if (!double.IsNaN(maxChainage))
            {
                mainpoints.RemoveAll(r => r.station >= maxChainage);
                var endPoint = new ELEMENT_HPTPKT
                                   {
                                       station = maxChainage,
                                       typ = HAUPTPKTBEZ.HPT_ENDE_MODELLSTRECKE
                                   };
                mainpoints.Add(endPoint);
            }

            if (mainpoints.Count < 2)
                throw new InvalidOperationException(String.Format(NumberFormatInfo.InvariantInfo, 
                    "JalneLin returned {0} main point(s) in [{1:0.0##} : {2:0.0##}], invalid track!", mainpoints.Count, minChainage, maxChainage));

            // Needed because the three layers were appended one after another, not in station
            // order. OrderBy is stable, so points sharing a station keep their layer order.
            mainpoints = mainpoints.OrderBy(o => o.station).ToList();
            return mainpoints;
        }

        /// <summary>
        /// Derives the window from two candidates per end: the axis's valid station range converted
        /// local to internal to global, and the project start or end. Only candidates at which a
        /// data point can actually be created are kept. The window is then the smaller start and
        /// the larger end; for example, valid range 1000..5000 and project 1200..4800 give
        /// 1000..5000. Both bounds are NaN when either end has no usable candidate.
        /// </summary>
        private void FindMinMaxChainage(out double minChainage, out double maxChainage)
        {
            double localMinChainage = double.NaN;
            double localMaxChainage = double.NaN;
            _align.Axis.getValidStationRange(ref localMinChainage, ref localMaxChainage);

            // convert to internal
            var internalMinChainage = _align.LocalToInternalChainage(localMinChainage);
            var internalMaxChainage = _align.LocalToInternalChainage(localMaxChainage);

            // convert to global
            var globalMinChainage = _align.InternalToGlobalChainage(internalMinChainage);
            var globalMaxChainage = _align.InternalToGlobalChainage(internalMaxChainage);

            // Using the start and end of the project
            double pojectStart = double.NaN;
            double projectEnd = double.NaN;
            _align.GenerateProjectStartAndEnd(ref pojectStart, ref projectEnd);
            var min = GetValidChainageValues(globalMinChainage, pojectStart).ToArray();
            var max = GetValidChainageValues(globalMaxChainage, projectEnd).ToArray();
            if (min.Length == 0 || max.Length == 0)
            {
                minChainage = double.NaN;
                maxChainage = double.NaN;
                return;
            }

            minChainage = min.Min();
            maxChainage = max.Max();

            // Limit the values if requested to not have a shorter track than the original.
            if (ImportGlobalStartStation > minChainage)
                minChainage = ImportGlobalStartStation.Value;

            if (ImportGlobalEndStation < maxChainage)
                maxChainage = ImportGlobalEndStation.Value;

            // Also catches a window collapsed by those replacements, or a start candidate lying
            // beyond every end candidate.
            if (minChainage >= maxChainage)
                throw new InvalidOperationException("invalid min/max chainage");
        }

        /// <summary>
        /// Lazily yields each finite station at which CreateTrackDataPoint succeeds, treating a
        /// thrown exception like a null result; callers force evaluation with ToArray. Each probe
        /// may cost up to three Align2Cart calls.
        /// </summary>
        private IEnumerable<double> GetValidChainageValues(params double[] globalStations)
        {
            foreach (var globalStation in globalStations)
            {
                if (double.IsNaN(globalStation) || double.IsInfinity(globalStation))
                    continue;

                TrackDataPoint tdp;
                try
                {
                    tdp = CreateTrackDataPoint(globalStation);
                }
                catch (Exception)
                {
                    tdp = null;
                }
                if (tdp == null)
                    continue;

                yield return globalStation;
            }
        }

        /// <summary>
        /// The Windriver BSpline algorithm creates unstable splines when data has jumps that are 
        /// too large and when the sample points become too close to each other (small intervals). 
        /// Thus a number station values for SplineKnots are calculated from mainpoint data. 
        /// The number of stations must not exceed one per meter.
        /// </summary>
        private static double[] ComputeStationValuesForSplineKnots(List<ELEMENT_HPTPKT> mainpoints)
        {
            var numberOfMainPoints = mainpoints.Count;

            if (numberOfMainPoints < 2)
                throw new ArgumentException("CGedoCalc returned only " + numberOfMainPoints + " mainpoints? Eventually, the files don't match?");

            var buffer = new List<double>();
            var startPoint = mainpoints[0].station;
            // Walks consecutive main points. startPoint only advances when a gap is long enough,
            // so a point within 0.01 m of the previous kept one is absorbed into the next gap.
            // Example: stations 0, 2.5, 2.505 and 5 give 0, 0.833, 1.667, 2.5, 3.333, 4.167 and 5,
            // with 2.505 dropped.
            for (var i = 1; i < numberOfMainPoints; i++)
            {
                // now startpoint is mainpoints[0] and endpoint is mainpoints[1]
                var endPoint = mainpoints[i].station;

                var dist = endPoint - startPoint;
                if (dist <= MinPointDistance)
                {
                    // avoid divide by zero, skip this endpoint
                    continue;
                }

                // Ceiling keeps each step at or below MinStationSamplingDistance; a 2.5 m gap
                // becomes 3 steps of 0.833 m. A gap just above 0.01 m gets a single step, so knots
                // can still be that close.
                var numberOfSamples = (int)Math.Ceiling(dist / BSplineTrackFactory.MinStationSamplingDistance);
                var iterationDistance = dist / numberOfSamples;

                buffer.Add(startPoint);
                for (var j = 1; j < numberOfSamples; j++)
                {
                    var stationVal = startPoint + (j * iterationDistance);
                    buffer.Add(stationVal);
                }

                startPoint = endPoint;
            }
            // Adds the last kept main point, which no interval added because each interval adds
            // only its own start.
            buffer.Add(startPoint);

            return buffer.ToArray();
        }

        /// <returns>NULL if failed, or new, valid track data point</returns>
        private TrackDesignDataPoint CreateTrackDataPoint(double globalChainage)
        {
            // Returns null when the station cannot be transformed, or when the transform lacks
            // cant, gauge or a height reference side; the caller then drops the station.
            TrafoResult trafo;
            Point3D trackCenter;
            if (!TryGetTrafoAndTrackCenter(globalChainage, out trafo, out trackCenter))
            {
                // check nearby, could be a small gap (e.g. for BBSS 206 even 2mm makes Align2Cart return null)
                if (!TryGetTrafoAndTrackCenter(globalChainage - 0.001, out trafo, out trackCenter) &&
                    !TryGetTrafoAndTrackCenter(globalChainage + 0.001, out trafo, out trackCenter))
                {
                    return null;
                }
            }

            var cant = trafo.Cant;
            // A missing cant, gauge or height reference side makes the point unusable, so each
            // returns null instead of a partial point.
            if (Double.IsNaN(cant))
            {
                return null;
            }

	        double cantOffset;
	        // A missing cant offset is not an error; the point gets zero.
	        if (!TryGetCantOffset(trafo, out cantOffset))
	        {
	            cantOffset = 0.0;
	        }

			var gauge = trafo.Gauge;
			if (double.IsNaN(gauge))
			{
				return null;
			}

			// The height reference line decides the sign of the cant angle; the position reference
			// line is only stored.
			var refLineSide = ToSide(trafo.HeightRefLine);
			var nonRefLineSide = ToSide(trafo.PositionRefLine);
			if (refLineSide == Side.None)
			{
				return null;	// could not be determined? error
			}

			// asin stuff:
            // it already uses the Bogenmass, thus just calculate asin and then rad2deg later 
            var radAngle = Math.Asin(cant / _cantBase);
            // Cant is treated as a rail height difference over the cant base, so asin gives the
            // tilt in radians; for example, cant 0.15 with cant base 1.5 gives asin(0.1) ≈ 0.1002.
            // A right-hand height reference line flips the sign.
            if (refLineSide == Side.Right)
                radAngle = -radAngle;

            // The station stored is the one carried by the transform result, which comes from
            // whichever of the up to three attempts succeeded.
            return new TrackDesignDataPoint(trackCenter.X, trackCenter.Y, trackCenter.Z, radAngle, gauge,
                                            refLineSide, nonRefLineSide, trafo.Station, cantOffset);
        }

		/// <summary>
		/// Any exception from Align2Cart becomes false, so a station outside the design simply
		/// counts as a failed attempt.
		/// </summary>
		private bool TryGetTrafoAndTrackCenter(double globalChainage, out TrafoResult tr, out Point3D trackCenter)
		{
			try
			{
				// Cant is set to BaseCant in order for JalneLin to return the correct Gauge. The "true" cant will be generated later.
				tr = _align.Align2Cart(globalChainage, 0.0, 0.0, _referenceGauge, _cantBase);
				return TryGetCenter(tr, _trackType, out trackCenter);
			}
			catch (Exception)
			{
				tr = null;
				trackCenter = default(Point3D);
				return false;
			}
		}

		/// <summary>
		/// Rejects a transform with no reference line point, a NaN coordinate or a NaN RefCant.
		/// Most track types lift the reference line point by half the reference cant to get the
		/// centre; for example, elevation 100.000 with RefCant 0.150 gives 100.075. Switzerland and
		/// Singapore use the point's elevation unchanged.
		/// </summary>
		private static bool TryGetCenter(TrafoResult t, TrackType trackType, out Point3D trackCenter)
		{
			trackCenter = default(Point3D);
			if (t == null)
			{
				return false;
			}

			var p = t.RefLinePoint;
			if (p == null)
			{
				return false;
			}

			var east = p.East;
			var north = p.North;
			var elevation = p.Elevation;

			if (Double.IsNaN(east) || Double.IsNaN(north) || Double.IsNaN(elevation))
			{
				return false;
			}

			var cant = t.RefCant;
			if (Double.IsNaN(cant))
			{
				return false;
			}

			if (trackType == TrackType.Switzerland || trackType == TrackType.Singapore)
			{
				trackCenter = new Point3D(east, north, elevation);
			}
			else
			{
				trackCenter = new Point3D(east, north, elevation + (cant / 2));
			}

			return true;
		}

	    /// <summary>
	    /// Takes the cant offset from UeberhoehungInStation at the transform's station. When height
	    /// and supra share a sign, the one closer to zero is used: 0.04 and 0.06 give 0.04, and
	    /// -0.04 and -0.06 give -0.04. Mixed signs, NaN, a non-OK return code or CantRef2Chainage
	    /// yield 0 with false.
	    /// </summary>
	    private bool TryGetCantOffset(TrafoResult trafo, out double cantOffset)
	    {
	        // when the "CantRef2chainage" option is enabled, then there is no need to calculate the cant offset
            if (_align.CantRef2Chainage)
            {
                cantOffset = 0.0;
                return false;
            }

            double height = double.NaN;
            double dhx = double.NaN;
            double dhy = double.NaN;
            double supra = double.NaN;
            double dsupra = double.NaN;
            if (_align.Axis.UeberhoehungInStation(trafo.Station, ref height, ref dhx, ref supra, ref dhy, ref dsupra) != RETURNCODE.OK)
	        {
	            cantOffset = 0.0;
	            return false;
	        }

            if (Double.IsNaN(height) || Double.IsNaN(supra))
	        {
	            cantOffset = 0.0;
	            return false;
	        }

	        if (height >= 0 && supra >= 0)
	        {
	            cantOffset = Math.Min(height, supra);
	            return true;
	        }

	        if (height <= 0 && supra <= 0)
	        {
	            cantOffset = Math.Max(height, supra);
	            return true;
	        }

	        cantOffset = 0.0;
	        return false;
	    }

	    /// <summary>
	    /// Maps only LEFT and RIGHT; every other direction becomes None, which CreateTrackDataPoint
	    /// treats as a failure for the height reference side.
	    /// </summary>
	    private static Side ToSide(Direction dir)
		{
			switch (dir)
			{
				case Direction.LEFT:
					return Side.Left;
				case Direction.RIGHT:
					return Side.Right;
			}

			return Side.None;
		}

	    /// <summary>
	    /// Accepts a point when its plan distance to the last accepted point is at least 0.01 m and
	    /// within 10 % of their chainage difference. A chainage step of 0.833 with a distance of
	    /// 0.830 gives a ratio of 0.996 and passes, while 0.70 gives 0.84 and fails. A zero or
	    /// negative chainage step makes the ratio infinite or negative, so that point fails too.
	    /// </summary>
	    private static bool PointIsValid(TrackDesignDataPoint dp, List<TrackDesignDataPoint> trackData)
	    {
	        if (dp == null)
	            return false;

	        var pointCount = trackData.Count;
	        if (pointCount == 0)
	            return true; // first point is always valid

	        var prevPoint = trackData[pointCount - 1];
	        var localChainageDiff = dp.LocalChainage - prevPoint.LocalChainage;

            var trackPointPrev = prevPoint.GetPoint();
            var trackPointNext = dp.GetPoint();
	        // Plan distance only; height changes do not affect the check.
	        var dist = trackPointNext.Distance2D(trackPointPrev);
	        if (dist < MinPointDistance)
	            return false;

	        var rel = dist / localChainageDiff;
	        if (0.9 <= rel && rel <= 1.1) // hopefully the two points do roughly have the same distance as the chainage difference tells
	            return true;

	        return false;
        }

	    /// <summary>
	    /// Builds the plan-only chainage reference line from alignment.Chainage, or from the axis
	    /// when there is none. Element stations from its K list are spaced like spline knots, and
	    /// each is evaluated with up to ±1 mm retries; points that still fail are skipped.
	    /// </summary>
	    private static ChainageLine ExtractChainageLine(IAlignment alignment)
        {
            var chainage = alignment.Chainage ?? alignment.Axis;
            var splineStations = ComputeStationValuesForSplineKnots(chainage.K.Select(
                el => new ELEMENT_HPTPKT
                          {
                              station = el.station,
                              stationgeom = el.station,
                              typ = HAUPTPKTBEZ.HPT_TRASSIERUNGSELEMENT
                          }).ToList());

            double firstChainage = double.NaN;
            double lastChainage = double.NaN;
            var chainagePoints = new List<Point3D>();
            var localChainages = new List<double>();
            // firstChainage takes the first successful station and lastChainage every later one,
            // so after the loop lastChainage holds the final success. The two-point check below
            // guarantees both are set.
            foreach (var chainage0 in splineStations)
            {
                Point3D point;
                double localChainage;
                if (TryExtractChainagePoint(chainage, chainage0, out point, out localChainage))
                {
                    chainagePoints.Add(point);
                    localChainages.Add(localChainage);
                    if (double.IsNaN(firstChainage))
                    {
                        firstChainage = localChainage;
                    }
                    else
                    {
                        lastChainage = localChainage;
                    }
                }
            }

            if (chainagePoints.Count < 2)
            {
                throw new InvalidDataException("Failed to load chainage line, not enough valid points");
            }

            // Horizontal elements are fetched with false here, while LoadMetadata calls the same
            // method without that argument.
            var horElements = BSplineTrackAlignmentMetadataConversions.GetHorizontalTrackElements(alignment, false).ToArray();

            var globalFirstChainage = alignment.InternalToGlobalChainage(firstChainage);
            var globalLastChainage = alignment.InternalToGlobalChainage(lastChainage);
            double[] globalStations;
            double[] deltas;
            if (!TryGetStationEquations(alignment, globalFirstChainage, globalLastChainage, out globalStations, out deltas))
            {
                // there are no station equations, set the deltas to zero (ChainageLine makes the same assumption)
                globalStations = new[] { globalFirstChainage, globalLastChainage };
                deltas = new double[2];
            }

            return new ChainageLine(chainagePoints, localChainages, globalStations, deltas, horElements);
	    }

        /// <summary>
        /// Evaluates the plan point at sIn, then at sIn - 0.001 and sIn + 0.001; sOut reports the
        /// station of the successful attempt. On total failure sOut is left at sIn + 0.001 and pOut
        /// is the default. The elevation is discarded, so Z is always 0.
        /// </summary>
        private static bool TryExtractChainagePoint(CTrasse angerChainage, double sIn, out Point3D pOut, out double sOut)
        {
            double hoehe = -1.0;
            Coo3D point = new Coo3D();
            sOut = sIn;
            // A point left at its default coordinates counts as a failure even with an OK return
            // code.
            if (angerChainage.berechnePunkt(sOut, point, ref hoehe) == RETURNCODE.OK && !BSplineTrackAlignmentConversions.IsDefault(point))
            {
                pOut = new Point3D(point.dEast, point.dNorth, 0);
                return true;
            }

            // there seem to be overlaps in the alignment definition at the seems between elements
            sOut = sIn - 0.001;
            if (angerChainage.berechnePunkt(sOut, point, ref hoehe) == RETURNCODE.OK && !BSplineTrackAlignmentConversions.IsDefault(point))
            {
                pOut = new Point3D(point.dEast, point.dNorth, 0);
                return true;
            }

            sOut = sIn + 0.001;
            if (angerChainage.berechnePunkt(sOut, point, ref hoehe) == RETURNCODE.OK && !BSplineTrackAlignmentConversions.IsDefault(point))
            {
                pOut = new Point3D(point.dEast, point.dNorth, 0);
                return true;
            }

            pOut = default(Point3D);
            return false;
        }

        /// <summary>
        /// Builds parallel arrays of global stations and chainage deltas. Row 0 is the start with
        /// delta 0, each jump adds a row with its EndChainage and delta StartChainage -
        /// EndChainage, and the last row is the end with delta 0. Example: one jump from 1200 to
        /// 1000 gives stations [start, 1000, end] and deltas [0, 200, 0]. Returns false for other
        /// alignment types or when there are no jumps.
        /// </summary>
        private static bool TryGetStationEquations(IAlignment alignment, double startStation, double endStation,
                                                   out double[] globalStations, out double[] deltas)
        {
            globalStations = null;
            deltas = null;
            
            // station equations are not implemented for JalneLin alignments for some reason
            var alignImpl = alignment as AstCalcAlignment;
            if (alignImpl == null)
                return false;

            // let the alignment return the chainage jumps and convert them
            var jumps = alignImpl.EnumerateChainageJumps().ToArray();
            var jumpCount = jumps.Length;
            if (jumpCount == 0)
                return false;

            // fill in the columns from the first and last row
            globalStations = new double[jumpCount + 2];
            globalStations[0] = startStation;
            globalStations[jumpCount + 1] = endStation;
            deltas = new double[jumpCount + 2];
            for (var i = 0; i < jumpCount; i++)
            {
                var jump = jumps[i];
                globalStations[i + 1] = jump.EndChainage;
                deltas[i + 1] = jump.StartChainage - jump.EndChainage;
            }

            return true;
        }

        /// <summary>
        /// Gathers the chainage items (main and gradient points) and the interval items
        /// (horizontal, cant, vertical, gauge extension and precamber) from the alignment. Generic
        /// content gets the cant offset metadata when present and the files metadata when set. Main
        /// points and vertical elements use the converted vertical curve type.
        /// </summary>
        private static TrackMetadata LoadMetadata(IAlignment alignment, Brimeto.Rw.Core.Track.Metadata.IntervalData.VerticalCurveType vct, CantOffsetAlignment cantOffsetAlignment, AlignmentFilesMetadata alignmentFilesMetadata)
        {
            var chainageItems = new List<ChainageMetadataItemBase>();
            chainageItems.AddRange(BSplineTrackAlignmentMetadataConversions.GetTrackMainPoints(alignment, vct.Convert()).Cast<ChainageMetadataItemBase>());
            chainageItems.AddRange(BSplineTrackAlignmentMetadataConversions.GetTrackGradientPoints(alignment).Cast<ChainageMetadataItemBase>());

            var intervalItems = new List<IntervalMetadataItemBase>();
            intervalItems.AddRange(BSplineTrackAlignmentMetadataConversions.GetHorizontalTrackElements(alignment).Cast<IntervalMetadataItemBase>());
            intervalItems.AddRange(BSplineTrackAlignmentMetadataConversions.GetCantTrackElements(alignment).Cast<IntervalMetadataItemBase>());
            intervalItems.AddRange(BSplineTrackAlignmentMetadataConversions.GetVerticalTrackElements(alignment, vct.Convert()).Cast<IntervalMetadataItemBase>());
            intervalItems.AddRange(BSplineTrackAlignmentMetadataConversions.GetGaugeExtensionElements(alignment).Cast<IntervalMetadataItemBase>());
            intervalItems.AddRange(BSplineTrackAlignmentMetadataConversions.GetPrecamberElements(alignment).Cast<IntervalMetadataItemBase>());

            var genericContent = new List<GenericMetadata>();
            if (cantOffsetAlignment != null && cantOffsetAlignment.MetaData != null)
            {
                genericContent.Add(cantOffsetAlignment.MetaData);
            }
            
            if (alignmentFilesMetadata != null)
            {
                genericContent.Add(alignmentFilesMetadata);
            }

            var trackMetadata = new TrackMetadata(chainageItems, intervalItems, genericContent);

            var finnlandAlign = alignment as FinnlandAlignment;
            if (finnlandAlign != null)
            {
                // store the import rail offset as double with region independt invariant number format
                var offsetString = finnlandAlign.RailHeightOffset.ToString(NumberFormatInfo.InvariantInfo);
                // For example, an offset of 0.05 is written as "0.05" regardless of the current
                // culture.
                trackMetadata.Add(GenericMetadataDictionaryContent.RailHeightOffsetImport, offsetString);
            }
            
            return trackMetadata;
        }

        /// <summary>
        /// Horizontal, vertical and cant files are required: if the alignment is null or any of
        /// their TryCreate calls fails, the method returns false and filesMetadata stays null.
        /// Kilometer points, gauge extension, precamber and cant offset files are optional and are
        /// added only when their entry can be created. The vertical, cant and gauge extension
        /// entries also carry GradBezugZuKmtr, UeBezugZuKmtr and GaugeExtZuKmtr.
        /// </summary>
        internal static bool TryGetAlignmentFiles(global::JalneLin.Alignment alignment, out AlignmentFilesMetadata filesMetadata)
        {
            filesMetadata = null;

            var filesData = new List<AlignmentFilesMetadataEntry>();
            AlignmentFilesMetadataEntry entry;
            if (alignment == null ||
                !AlignmentFilesMetadataEntry.TryCreate(AlignmentFilesMetadata.FileType.Axis, alignment.HorAlignmentFile, out entry))
            {
                return false;
            }
            filesData.Add(entry);
            if (!AlignmentFilesMetadataEntry.TryCreate(AlignmentFilesMetadata.FileType.Gradient, alignment.VertAlignmentFile, alignment.GradBezugZuKmtr, out entry))
            {
                return false;
            }
            filesData.Add(entry);
            if (!AlignmentFilesMetadataEntry.TryCreate(AlignmentFilesMetadata.FileType.Cant, alignment.CantAlignmentFile, alignment.UeBezugZuKmtr, out entry))
            {
                return false;
            }
            filesData.Add(entry);
            if (AlignmentFilesMetadataEntry.TryCreate(AlignmentFilesMetadata.FileType.Chainage, alignment.HorAlignmentKmFile, out entry))
            {
                filesData.Add(entry);
            }
            if (AlignmentFilesMetadataEntry.TryCreate(AlignmentFilesMetadata.FileType.GaugeExtension, alignment.GaugeExtensionFile, alignment.GaugeExtZuKmtr, out entry))
            {
                filesData.Add(entry);
            }
            if (AlignmentFilesMetadataEntry.TryCreate(AlignmentFilesMetadata.FileType.Precamber, alignment.PrecamberFile, out entry))
            {
                filesData.Add(entry);
            }
            if (AlignmentFilesMetadataEntry.TryCreate(AlignmentFilesMetadata.FileType.CantOffsets, alignment.CantOffsetsFile, out entry))
            {
                filesData.Add(entry);
            }

            // The result's track type comes from the alignment itself, not from any factory
            // instance.
            var type = BSplineTrackAlignmentConversions.Convert(alignment.TrackType);
            filesMetadata = new AlignmentFilesMetadata(type, filesData);
            return true;
        }

	}
}
