/*
 * Wraps a spline track model so it can be used through the surveying alignment interface.
 * Align2Cart turns an internal chainage into a global station and evaluates the track there. The
 * Cart2Align variants project a measured point onto the track and convert the found global station
 * back to internal chainage. The remaining methods convert between internal, global and local
 * chainages, or read bearing, radius, cant and main points from the track and its metadata. Every
 * transformation first sets the shared SolutionIsSingular flag to true and later recomputes it
 * from how many global stations match the result. The DirRefRail and ElevRefRail settings take
 * precedence over the track's own reference rails wherever they are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.JalneLin.Common;
using Brimeto.Rw.JalneLin.Interfaces;
using ASTCalc;
using SurvComCE.Berechnung;
using CTrasse = SurvComCE.Berechnung.CTrasse;

namespace Brimeto.Rw.JalneLin.Alignments {

    /// <summary>
    /// Holds no geometry of its own: every result is computed from the wrapped track, its chainage
    /// line and its metadata, with the settable properties steering how projections are done.
    /// </summary>
    internal sealed class BSplineTrackAlignment : IAlignment {

        /// <summary>
        /// Source of all geometry, chainage conversions, gauge, base cant and main points used
        /// below; most members dereference it without a null check.
        /// </summary>
        private readonly BSplineTrack _track;
        private readonly TrackType _trackType;

        private readonly string _horAlignmentFile;
        private readonly string _horAlignmentKmFile;
        private readonly string _vertAlignmentFile;
        private readonly bool _vertAlignRef2Chainage;
        private readonly string _cantAlignmentFile;
        private readonly bool _cantRef2Chainage;
        private readonly string _gaugeExtensionFile;
        private readonly bool _gaugeExtRef2Chainage;
        private readonly string _precamberFile;
        /// <summary>
        /// Returned by reference through Precamber, so callers share and can change this very list
        /// instance.
        /// </summary>
        private readonly List<IPrecamberRecord> _precamber;

        public BSplineTrackAlignment(
            BSplineTrack track,
            TrackType trackType,
            string horAlignmentFile,
            string horAlignmentKmFile,
            string vertAlignmentFile,
            bool vertAlignRef2Chainage,
            string cantAlignmentFile,
            bool cantRef2Chainage,
            string gaugeExtensionFile,
            bool gaugeExtRef2Chainage,
            string precamberFile,
            List<IPrecamberRecord> precamber) {
            this._track = track;
            this._trackType = trackType;
            this._horAlignmentFile = horAlignmentFile;
            this._horAlignmentKmFile = horAlignmentKmFile;
            this._vertAlignmentFile = vertAlignmentFile;
            this._vertAlignRef2Chainage = vertAlignRef2Chainage;
            this._cantAlignmentFile = cantAlignmentFile;
            this._cantRef2Chainage = cantRef2Chainage;
            this._gaugeExtensionFile = gaugeExtensionFile;
            this._gaugeExtRef2Chainage = gaugeExtRef2Chainage;
            this._precamberFile = precamberFile;
            this._precamber = precamber;

            // Defaults give a full 3D transformation with independent chainage calculation;
            // Direction.NULL means the reference rails are taken from the track data rather than
            // forced.
            IndCalcChainage = true;
            CalcPerpendicular2Cant = true;
            CalcPerpendicular2VertAlign = true;
            DirRefRail = Direction.NULL;
            ElevRefRail = Direction.NULL;

            // Starts true; each transformation resets it and then recomputes it from the resulting
            // station.
            SolutionIsSingular = true;
        }

        public BSplineTrack Track { get { return _track; } }
        public string HorAlignmentFile { get { return _horAlignmentFile; } }
        public string HorAlignmentKmFile { get { return _horAlignmentKmFile; } }
        public string VertAlignmentFile { get { return _vertAlignmentFile; } }
        public bool VertAlignRef2Chainage { get { return _vertAlignRef2Chainage; } }
        public string CantAlignmentFile { get { return _cantAlignmentFile; } }
        public bool CantRef2Chainage { get { return _cantRef2Chainage; } }
        public string GaugeExtensionFile { get { return _gaugeExtensionFile; } }
        public bool GaugeExt2Chainage { get { return _gaugeExtRef2Chainage; } }
        public string PrecamberFile { get { return _precamberFile; } }
        public List<IPrecamberRecord> Precamber { get { return _precamber; } }

        /// <summary>
        /// True when the chainage line has station equations, in which case one global chainage can
        /// belong to two internal chainages.
        /// </summary>
        public bool ContainsChainageJumps {
            get { return this.Track.ChainageLine.HasStationEquations; }
        }

        public bool IndCalcChainage { get; set; }
        public bool CalcPerpendicular2VertAlign { get; set; }
        public bool CalcPerpendicular2Cant { get; set; }
        public Direction DirRefRail { get; set; }
        public Direction ElevRefRail { get; set; }
        public double MaxOffsetValue { get; set; }

        /// <summary>
        /// Always null, because this alignment offers no initial transformation result.
        /// </summary>
        public TrafoResult InitialTrafoResult {
            get { return null; }
        }

        /// <summary>
        /// Both CTrasse accessors always throw, so callers working with this alignment must not
        /// read Axis or Chainage.
        /// </summary>
        public CTrasse Axis {
            get { throw new NotSupportedException("cannot reconstruct CTrasse from a BSplineTrack"); }
        }

        public CTrasse Chainage {
            get { throw new NotSupportedException("cannot reconstruct CTrasse from a BSplineTrack"); }
        }

        public bool SolutionIsSingular { get; private set; }

        /// <summary>
        /// Converts the internal chainage to a global station, evaluates the track there and hands
        /// the evaluation to the shared conversion helper. The reference rails use the overrides
        /// first and fall back to the evaluated track info's rails, as in Cart2Align. Failures
        /// return an all-NaN result rather than throwing; only a gauge or base cant mismatch throws.
        /// </summary>
        public TrafoResult Align2Cart(double internalChainage, double lateral, double height, double refGauge, double incBase) {
            // Reset before any early return, so a failed call never leaves the flag from an
            // earlier call in place.
            this.SolutionIsSingular = true;

            // Compared with DoubleValue.IsEqual, the same tolerant comparison as in Cart2Align.
            if (!DoubleValue.IsEqual(this._track.ReferenceGauge, refGauge) || !DoubleValue.IsEqual(this._track.BaseCant, incBase)) {
                throw new ArgumentException("ReferenceGauge or CantBase missmatch");
            }

            Station s;
            // Whatever the conversion throws is turned into an invalid result instead of reaching
            // the caller.
            try {
                s = this._track.ChainageLine.ConvertInternalToGlobalStation(internalChainage);
            }
            catch {
                return CreateInvalidTrafoResult();
            }
            UpdateSolutionIsSingularProperty(s);

            ITrackInfo ti;
            if (!this._track.TryEvaluateAtGlobalStation(s, out ti)) {
                return CreateInvalidTrafoResult();
            }

            bool p2va = CalcPerpendicular2VertAlign;
            bool p2c = CalcPerpendicular2Cant;
            Core.Side pr = GetPositionRefRail(ti);
            Core.Side hr = GetHeightRefRail(ti);
            return BSplineTrackAlignmentConversions.Align2Cart(ti, internalChainage, lateral, height, p2va, p2c, pr, hr, this._trackType);
        }

        /// <summary>
        /// Projects the measured point onto the track, optionally perpendicular to the vertical
        /// alignment, and converts the found global station to internal chainage for the result.
        /// The reference rails use the overrides first and fall back to the projection's rails.
        /// </summary>
        public TrafoResult Cart2Align(Measurement m, double refGauge, double incBase) {
            this.SolutionIsSingular = true;

            if (m == null || m.MeasuredPoint == null) {
                throw new ArgumentNullException();
            }
            // Compared with DoubleValue.IsEqual, so small rounding differences between the
            // caller's values and the track's values are accepted.
            if (!DoubleValue.IsEqual(this._track.ReferenceGauge, refGauge) || !DoubleValue.IsEqual(this._track.BaseCant, incBase)) {
                throw new ArgumentException("ReferenceGauge or CantBase missmatch");
            }

            string pn = m.MeasuredPoint.Name;
            Core.VectorMath.Point3D p = BSplineTrackAlignmentConversions.Convert(m.MeasuredPoint);

            bool p2va = CalcPerpendicular2VertAlign;
            bool p2c = CalcPerpendicular2Cant;

            ITrackProjectionResult tpr;
            if (!this._track.TryProject(IndCalcChainage, p, p2va, out tpr)) {
                return CreateInvalidTrafoResult();
            }

            UpdateSolutionIsSingularProperty(tpr.GlobalStation);

            double c = this.Track.ChainageLine.ConvertGlobalToInternalStation(tpr.GlobalStation, false);
            Core.Side pr = GetPositionRefRail(tpr);
            Core.Side hr = GetHeightRefRail(tpr);
            return BSplineTrackAlignmentConversions.Cart2Align(tpr, c, pn, p2va, p2c, pr, hr, this._trackType);
        }

        /// <summary>
        /// Derives track values from a trolley prism reading: the point is projected in 3D, then
        /// the trolley geometry (fixed side, prism side, gauge, inclination, offsets) is passed to
        /// Prism2Align. Both 3D flags must be set, and the projection always runs perpendicular to
        /// the vertical alignment.
        /// </summary>
        public TrafoResult Cart2Align(Measurement m, Parameter p) {
            this.SolutionIsSingular = true;

            if (m == null || m.MeasuredPoint == null || p == null) {
                throw new ArgumentNullException();
            }
            if (!DoubleValue.IsEqual(this._track.ReferenceGauge, p.NormGauge) || !DoubleValue.IsEqual(this._track.BaseCant, p.BaseCant)) {
                throw new ArgumentException("ReferenceGauge or CantBase missmatch");
            }
            if (!CalcPerpendicular2VertAlign || !CalcPerpendicular2Cant) {
                throw new InvalidOperationException("trolley prism transformation is only valid in 3D (perp2Cant, perp2Grad)");
            }

            AIPoint aiP = m.MeasuredPoint;
            Core.VectorMath.Point3D p3D = BSplineTrackAlignmentConversions.Convert(aiP);

            ITrackProjectionResult tpr;
            if (!this._track.TryProject(IndCalcChainage, p3D, true, out tpr)) {
                return CreateInvalidTrafoResult();
            }

            this.UpdateSolutionIsSingularProperty(tpr.GlobalStation);

            var sc = BSplineTrackAlignmentConversions.Convert(p.FixSide);
            var pc = BSplineTrackAlignmentConversions.Convert(p.PrismSide);
            var gauge = m.Gauge;
            var trolleyDH = p.VerticalOffset;
            var targetDH = aiP.TH;
            // LateralOffset is negated here, so prismDistance below moves the prism inward by a
            // positive parameter value.
            var trolleyDQ = -p.LateralOffset;
            // The sign of the measured inclination is kept when the fixed side is left and flipped
            // when it is right.
            var trolleyInclination = sc == Core.Side.Left ? m.Inclination : -m.Inclination;
            // Worked example: gauge 1.435 and LateralOffset -0.02 give trolleyDQ 0.02, so
            // prismDistance is -0.7175 + 0.02 = -0.6975 with the prism on the left, and 0.7175 -
            // 0.02 = 0.6975 with it on the right.
            var prismDistance = pc == Core.Side.Left ? -gauge / 2 + trolleyDQ : gauge / 2 - trolleyDQ; // distance of prism mid to left rail

            // The values above are plain arithmetic, so they can be computed before the sides are
            // validated; an unset side throws here.
            if (sc == Core.Side.None || pc == Core.Side.None) {
                throw new ArgumentException("fixedSide=" + p.FixSide.ToString() + " prismSide=" + p.PrismSide.ToString());
            }
            // Only NaN is rejected; infinite gauge, inclination or offsets pass these checks.
            if (double.IsNaN(gauge) || double.IsNaN(trolleyInclination)) {
                throw new ArgumentException("gauge=" + gauge.ToString() + " inclination=" + trolleyInclination.ToString());
            }
            if (double.IsNaN(trolleyDQ) || double.IsNaN(trolleyDH) || double.IsNaN(targetDH)) {
                throw new ArgumentException("trolleyDQ=" + trolleyDQ.ToString() + " trolleyDH=" + trolleyDH.ToString() + " targetDH=" + targetDH.ToString());
            }

            Core.Side pr = GetPositionRefRail(tpr);
            Core.Side hr = GetHeightRefRail(tpr);
            return BSplineTrackAlignmentConversions.Prism2Align(tpr, aiP.Name, prismDistance, trolleyDH, targetDH, trolleyInclination, gauge, pr, hr);
        }

        /// <summary>
        /// Treats the argument as a local station; the bearing angle in radians is normalized and
        /// returned in gon, or NaN where the track cannot be evaluated.
        /// </summary>
        public double Bearing(double chainageOnAxis) {
            ITrackInfo ti;
            if (!this._track.TryEvaluateAtLocalStation(chainageOnAxis, out ti)) {
                return double.NaN;
            }

            var angle = Core.Units.Angle.FromRad(ti.BearingAngle).Normalize();
            return angle.Gon;
        }

        /// <summary>
        /// Fills both values with the internal chainages of the track's begin and end stations;
        /// returns false only when no track is set, leaving both references unchanged.
        /// </summary>
        public bool GenerateProjectStartAndEnd(ref double startKM, ref double endKM) {
            if (this._track == null) {
                return false;
            }

            startKM = this._track.ChainageLine.ConvertGlobalToInternalStation(this._track.BeginStation, false);
            endKM = this._track.ChainageLine.ConvertGlobalToInternalStation(this._track.EndStation, false);
            return true;
        }

        /// <summary>
        /// gets the rail which is used to calculate the height
        /// </summary>
        public Direction HeightReferenceRail(double chainageOnAxis) {
            // A forced ElevRefRail is returned without evaluating the track, so it applies even
            // outside the track's range.
            if (this.ElevRefRail == Direction.LEFT) {
                return Direction.LEFT;
            }
            else if (this.ElevRefRail == Direction.RIGHT) {
                return Direction.RIGHT;
            }

            ITrackInfo ti;
            if (!this._track.TryEvaluateAtLocalStation(chainageOnAxis, out ti)) {
                return Direction.NULL;
            }
            return BSplineTrackAlignmentConversions.Convert(ti.HeightReferenceRail);
        }

        /// <summary>
        /// Returns the height offset of the requested rail: the cant offset alone, plus the cant
        /// only when the opposite rail is the height reference. Example with cant 0.1 and offset
        /// 0.02 while the right rail carries the height: LEFT gives 0.12, RIGHT gives 0.02. Any
        /// direction other than LEFT is handled like RIGHT.
        /// </summary>
        public double GetCant(double chainageOnAxis, Direction direction) {
            ITrackInfo ti;
            if (!this._track.TryEvaluateAtLocalStation(chainageOnAxis, out ti)) {
                return double.NaN;
            }

            // add calculated cant at warped track to given cant offset
            var side = direction == Direction.LEFT ? Core.Side.Right : Core.Side.Left;
            if (ti.HeightReferenceRail != side) {
                return ti.GetCantOffset();
            }
            return ti.GetCantOffset() + ti.GetCant();
        }

        /// <summary>
        /// Prefers the radius interpolated from the metadata, where 0 stands for a straight and
        /// becomes positive infinity. Otherwise it returns the inverse of a curvature estimated
        /// with a 0.1 step. A zero estimate then gives an infinite radius, and the sign of the
        /// curvature carries over to the radius.
        /// </summary>
        public double Radius(double chainageOnAxis) {
            var lbst = this._track.LocalTrack;
            // The range check uses local stations, so chainageOnAxis is a local chainage here.
            if (chainageOnAxis < lbst.LocalBeginStation || chainageOnAxis > lbst.LocalEndStation) {
                return double.NaN;
            }

            double r;
            if (this._track.Metadata.TryInterpolateHorizontalRadius(chainageOnAxis, out r)) {
                if (r.Equals(0D)) {
                    return double.PositiveInfinity;
                }
                return r;
            }

            // estimate the curvature and return the inverse
            var k = lbst.EstimateCurvatureAtLocalChainage(chainageOnAxis, 0.1);
            return 1D / k;
        }

        /// <summary>
        /// Collects every internal chainage that maps to the given global chainage. When a station
        /// equation yields two or more, lower selects index 0 and otherwise index 1; entries beyond
        /// the second are ignored. Outside the track, or with no match, the result is NaN.
        /// </summary>
        public double GlobalToInternalChainage(double globalChainage, bool lower) {
            if (this._track.Contains(new Station(globalChainage))) {
                var csl = this._track.ChainageLine;
                var chs = csl.GetPossibleGlobalStations(globalChainage).Select(s => csl.ConvertGlobalToInternalStation(s, false)).ToArray();
                if (chs.Length >= 2) {
                    if (!lower) {
                        return chs[1];
                    }
                    else {
                        return chs[0];
                    }
                }
                else if (chs.Length == 1) {
                    return chs[0];
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Always returns two values. A single match is duplicated, no match or a position outside
        /// the track gives two NaNs, and three or more matches also fall through to the NaN pair.
        /// </summary>
        public double[] GlobalToInternalChainage(double globalChainage) {
            if (this._track.Contains(new Station(globalChainage))) {
                var csl = this._track.ChainageLine;

                var lchl = new List<double>(2);
                lchl.AddRange(csl.GetPossibleGlobalStations(globalChainage).Select(s => csl.ConvertGlobalToInternalStation(s, false)));

                if (lchl.Count == 2) {
                    return lchl.ToArray();
                }
                else if (lchl.Count == 1) {
                    lchl.Add(lchl[0]);
                    return lchl.ToArray();
                }
            }

            return new double[] { double.NaN, double.NaN };
        }

        /// <summary>
        /// No exception handling here, so conversion errors reach the caller, unlike in Align2Cart.
        /// </summary>
        public double InternalToGlobalChainage(double internalChainage) {
            return this._track.ChainageLine.ConvertInternalToGlobalStation(internalChainage).Value;
        }

        public double InternalToLocalChainage(double internalChainage) {
            return this._track.ConvertInternalToLocalStation(internalChainage);
        }

        public double LocalToInternalChainage(double localStation) {
            return this._track.ConvertLocalToInternalStation(localStation);
        }
        /// <summary>
        /// Keeps only the main points of the class that matches the alignment type. Points lying
        /// before or after the track are still listed, at chainages extrapolated linearly from the
        /// track ends; only NaN or infinite local chainages are dropped.
        /// </summary>
        public MainPointList GetMainPoints(CGedoCalc.ALIGNMENT_TYPE alignmentType) {
            var mt = this._track.Metadata;
            var clazz = BSplineTrackAlignmentConversions.Convert(alignmentType);

            var mpl = new MainPointList();
            foreach (var trackMainPoint in mt.MainPoints) {
                if (trackMainPoint.Class != clazz) {
                    continue;
                }

                // ensure that the point is located at the trace
                double s;
                if (TryExtrapolateToInternalChainage(trackMainPoint.LocalChainage, out s)) {
                    mpl.Add(BSplineTrackAlignmentConversions.Convert(trackMainPoint, s));
                }
            }

            return mpl;
        }

        /// <summary>
        /// Searches main points of the requested class within plus or minus range of the internal
        /// chainage. The window bounds are converted to local chainage and clamped to the track,
        /// and the point nearest to internalChainage is returned. Non-finite input, an empty window
        /// or a conversion error yields the undefined main point.
        /// </summary>
        public CTrasse.ELEMENT_HPTPKT MainPointInformation(CGedoCalc.ALIGNMENT_TYPE alignmentType, double internalChainage, double range) {
            if (double.IsNaN(internalChainage) || double.IsInfinity(internalChainage)) {
                return CreateInvalidMainPoint();
            }

            if (double.IsNaN(range) || double.IsInfinity(range) || range < 0D) {
                return CreateInvalidMainPoint();
            }

            double lcMin;
            double lcMax;
            try {
                lcMin = ClampToLocalChainage(internalChainage - range);
                lcMax = ClampToLocalChainage(internalChainage + range);
                // Equal bounds occur with range 0 or when the whole window lies beyond one end of
                // the track, because both bounds are then clamped to the same end station.
                if (lcMin.Equals(lcMax)) {
                    return CreateInvalidMainPoint();
                }
            }
            catch {
                return CreateInvalidMainPoint();
            }

            var mt = this._track.Metadata;
            var clazz = BSplineTrackAlignmentConversions.Convert(alignmentType);

            // OrderBy is stable, so among main points at equal distance the first one in metadata
            // order wins.
            return mt.MainPoints.
                    Where(w => w.Class == clazz && lcMin <= w.LocalChainage && w.LocalChainage <= lcMax).
                    Select(trackMainPoint => {
                        var ic = this.LocalToInternalChainage(trackMainPoint.LocalChainage);
                        return BSplineTrackAlignmentConversions.Convert(trackMainPoint, ic);
                    }).
                    OrderBy(o => Math.Abs(o.station - internalChainage)).
                    FirstOrDefault() ?? CreateInvalidMainPoint();
        }

        /// <summary>
        /// Override first, otherwise the rail reported by the projection or evaluation result.
        /// </summary>
        private Core.Side GetHeightRefRail(ILocalTrackInfo ti) {
            switch (this.ElevRefRail) {
                case Direction.LEFT:
                    return Core.Side.Left;
                case Direction.RIGHT:
                    return Core.Side.Right;
                default:
                    return ti.HeightReferenceRail;
            }
        }

        private Core.Side GetPositionRefRail(ILocalTrackInfo ti) {
            switch (this.DirRefRail) {
                case Direction.LEFT:
                    return Core.Side.Left;
                case Direction.RIGHT:
                    return Core.Side.Right;
                default:
                    return ti.PositionReferenceRail;
            }
        }

        /// <summary>
        /// Inside the track the local chainage is converted directly. Outside it, the distance past
        /// the nearer end is added to that end's internal chainage. Example: begin at local 100
        /// converting to internal 5000, so local 95 gives 5000 + (95 - 100) = 4995.
        /// </summary>
        private bool TryExtrapolateToInternalChainage(double localChainage, out double internalChainage) {
            if (double.IsNaN(localChainage) || double.IsInfinity(localChainage)) {
                internalChainage = double.NaN;
                return false;
            }

            double lc;
            lc = this._track.LocalBeginStation;
            if (localChainage < lc) {
                var ld = localChainage - lc;
                internalChainage = this._track.ConvertLocalToInternalStation(lc) + ld;
                return true;
            }

            lc = this._track.LocalEndStation;
            if (localChainage > lc) {
                var ld = localChainage - lc;
                internalChainage = this._track.ConvertLocalToInternalStation(lc) + ld;
                return true;
            }

            internalChainage = this._track.ConvertLocalToInternalStation(localChainage);
            return true;
        }

        /// <summary>
        /// Takes an internal chainage but returns a local one, limited to the track's local begin
        /// and end stations.
        /// </summary>
        private double ClampToLocalChainage(double internalChainage) {
            var lc = this.InternalToLocalChainage(internalChainage);
            if (lc < this._track.LocalBeginStation) {
                return this._track.LocalBeginStation;
            }
            if (lc > this._track.LocalEndStation) {
                return this._track.LocalEndStation;
            }
            return lc;
        }

        /// <summary>
        /// Singular when at most one global station matches the value; inside the overlap of a
        /// station equation two match, and the flag becomes false.
        /// </summary>
        private void UpdateSolutionIsSingularProperty(Station s) {
            var v = s.Value;
            this.SolutionIsSingular = this._track.ChainageLine.GetPossibleGlobalStations(v).Count() <= 1;
        }

        /// <summary>
        /// Every numeric field is NaN and every point is invalid, so callers detect failure from
        /// the values rather than from an exception.
        /// </summary>
        private static TrafoResult CreateInvalidTrafoResult() {
            return new TrafoResultFull {
                Cant = double.NaN,
                CrossDistanceMP = double.NaN,
                DeltaH = double.NaN,
                Gauge = double.NaN,
                Lateral = double.NaN,
                RefCant = double.NaN,
                RefGauge = double.NaN,
                RefLateral = double.NaN,
                RefSlopeLateral = double.NaN,
                SlopeCrossDistanceMP = double.NaN,
                SlopeHeightOverCrossRaillineMP = double.NaN,
                SlopeLateral = double.NaN,
                Station = double.NaN,
                StationOnChainage = double.NaN,
                HeightRefLine = Direction.NULL,
                PositionRefLine = Direction.NULL,
                LinePoint = CreateInvalidPoint(),
                MeasuredPoint = CreateInvalidPoint(),
                PointLeft = CreateInvalidPoint(),
                PointRight = CreateInvalidPoint(),
                RefLinePoint = CreateInvalidPoint(),
                RefPointLeft = CreateInvalidPoint(),
                RefPointRight = CreateInvalidPoint()
            };
        }

        /// <summary>
        /// Empty name with NaN coordinates, which marks the point as unusable.
        /// </summary>
        private static AIPoint CreateInvalidPoint() {
            return new AIPoint(string.Empty, double.NaN, double.NaN, double.NaN);
        }

        /// <summary>
        /// Undefined type with NaN stations; MainPointInformation returns this instead of null.
        /// </summary>
        private static CTrasse.ELEMENT_HPTPKT CreateInvalidMainPoint() {
            return new CTrasse.ELEMENT_HPTPKT {
                typ = CTrasse.HAUPTPKTBEZ.BEZ_UNDEFINIERT,
                station = double.NaN,
                stationgeom = double.NaN
            };
        }
    }
}
