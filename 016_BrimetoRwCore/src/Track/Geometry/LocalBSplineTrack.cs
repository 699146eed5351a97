/*
 * Represents a track as a centre-line B-spline. Alongside it, arrays aligned with the spline's
 * knots hold local stationing and cant offsets, a linear interpolator holds inclination and gauge,
 * and a step function holds the height and position reference rails, all keyed by the spline
 * parameter t. Each query maps between local station and t through the knot-aligned chainage array
 * and evaluates every component at that t. It then builds a LocalTrackInfoCenter, which an
 * optional design-tangent correction and a metadata extension may refine. SynchronizeMetadata
 * attaches those extras and must run after every constructor except the sharing one, because the
 * others leave them unset. Reverse changes state in place, so GetReversedCopy clones first. The
 * byte format keeps the spline and interpolators but not cant offsets or precise stationing, which
 * are zeroed or recomputed on read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimeto.Rw.Core.Exceptions;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Interpolation.Parametric;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Projections;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.Track.Metadata.Generic.ExtensionV1;
using Brimeto.Rw.Core.Track.Metadata.Generic.HeightOffset;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.Track.TrackInfo;
using Brimeto.Rw.Core.Track.Metadata;
using Brimeto.Rw.Core.Track.Metadata.Extensions;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.Interpolation.Parametric.Internal;

namespace Brimeto.Rw.Core.Track.Geometry
{
    /// <summary>
    /// Only partly immutable: the spline and arrays are readonly references, but Reverse and
    /// SynchronizeMetadata change their contents, and the reference-rail mode and linearization
    /// caches are mutable.
    /// </summary>
    public sealed class LocalBSplineTrack : IEquatable<LocalBSplineTrack>
    {
        public BSplineTrackSource Source { get; }

        /// <summary>
        /// Centre-line spline whose Knots array is the common index for _localChainage and
        /// _cantOffsets, so those arrays must keep the knot vector's length.
        /// </summary>
        private readonly BSpline _referenceSpline;
        public BSpline ReferenceSpline { get { return _referenceSpline; } }

        /// <summary>
        /// Two value columns per breakpoint: column 0 is inclination and column 1 is gauge, as read
        /// in EvaluateAtParametric.
        /// </summary>
        private readonly LinearInterpolation _inclinationAndGauge;
        /// <summary>
        /// Two columns holding the height and position reference rails as doubles, converted back
        /// with DoubleToSide.
        /// </summary>
        private readonly StepFunctionInterpolation _referenceRails;

        private ReferenceRailCalculationMode _referenceRailInterpolationMode = ReferenceRailCalculationMode.StepFunctionStayAtValue;
        public ReferenceRailCalculationMode ReferenceRailInterpolationMode
        {
            get
            {
                return _referenceRailInterpolationMode;
            }
            set
            {
                // Changing the mode also retunes the existing step function, so the property and
                // _referenceRails.SnapToNext stay in agreement.
                _referenceRailInterpolationMode = value;
                switch (value)
                {
                    case ReferenceRailCalculationMode.StepFunctionSnapToNext:
                        _referenceRails.SnapToNext = true;
                        break;

                    case ReferenceRailCalculationMode.StepFunctionStayAtValue:
                        _referenceRails.SnapToNext = false;
                        break;

                    default:
                        throw new NotSupportedException();
                }
            }
        }

        private readonly double _referenceGauge;
        public double ReferenceGauge { get { return _referenceGauge; } }

        private readonly double _baseCant;
        public double BaseCant { get { return _baseCant; } }

        /// <summary>
        /// One station per spline knot, padded ends included. LocalBeginStation and LocalEndStation
        /// are its first and last entries.
        /// </summary>
        private readonly double[] _localChainage;
        public double LocalBeginStation => _localChainage[0];
        public double LocalEndStation => _localChainage[_localChainage.Length - 1];

        /// <summary>
        /// One cant offset per spline knot. It stays zero unless design points or stored metadata
        /// supply the values.
        /// </summary>
        private readonly double[] _cantOffsets;
        /// <summary>
        /// Filled lazily by ComputeLinearizedKnotValues and returned as-is; Reverse reverses these
        /// arrays in place so they stay valid for the new direction.
        /// </summary>
        private double[] _cachedLinearizedKnotsWithInclination;
        private double[] _cachedLinearizedKnotsHighPrecision;

        /// <summary>
        /// Null unless SynchronizeMetadata found horizontal elements. When set, it may replace the
        /// spline tangent during evaluation.
        /// </summary>
        private DesignProjectionCorrection _designProjectionCorrection;
        /// <summary>
        /// Applied to every evaluated LocalTrackInfoCenter. It is a height-offset item, a
        /// GaugeExtension wrapping one, or null.
        /// </summary>
        private ILocalTrackEvaluatorExtension _extension;

        /// <summary>
        /// Largest allowed difference between a data point's gauge and the reference gauge. With a
        /// reference of 1.435, a point at 1.6 differs by 0.165 and is rejected.
        /// </summary>
        internal const double GaugeErrorTolerance = 0.15;
        /// <summary>
        /// True once stationing and cant offsets come from design points or from stored metadata,
        /// rather than from the spline's length.
        /// </summary>
        internal bool HasPreciseLocalChainageAndCantOffsets { get; private set; }

        /// <summary>
        /// Attaches metadata-derived behaviour and exchanges precise stationing with the metadata.
        /// Call it after any constructor except the sharing one, because the others leave the
        /// extension and the design correction unset.
        /// </summary>
        internal void SynchronizeMetadata(TrackMetadata metadata)
        {
            // Precise values move one way or the other. They are pushed into the metadata when
            // this track already has them, and otherwise pulled from a stored
            // BSplineTrackExtensionDataV1, before the gauge extension below converts its stations.
            if (this.HasPreciseLocalChainageAndCantOffsets)
            {
                // ensure that local track metadata is stored
                metadata.EnsureLocalTrackMetadataIsStored(_localChainage, _cantOffsets);
            }
            else
            {
                var store = metadata.GenericItems.OfType<BSplineTrackExtensionDataV1>().FirstOrDefault();

                int n = _localChainage.Length;
                // Stored arrays are taken only when both match the knot count, since they
                // overwrite the knot-aligned arrays element by element. On a mismatch the computed
                // values stay as they are.
                if (store != null && store.LocalTrackPreciseKnotStations.Length == n && store.LocalTrackCantOffsets.Length == n)
                {
                    // Copied in place into the existing arrays, so a track sharing them through
                    // the rail-info constructor sees the new values too.
                    Array.Copy(store.LocalTrackPreciseKnotStations, _localChainage, n);
                    Array.Copy(store.LocalTrackCantOffsets, _cantOffsets, n);
                    this.HasPreciseLocalChainageAndCantOffsets = true;
                }
            }

            // extension
            this._extension = metadata.GenericItems.OfType<TrackHeightOffsetMetadata>().FirstOrDefault();

            // Height-offset metadata becomes the innermost extension, and the gauge extension
            // built below wraps it.
            if (metadata.GaugeExtensionElements.Any())
            {
                // Breakpoints are chained: only the first element adds its start, and every
                // element adds its end, so the elements are taken as ordered and contiguous. For
                // example, elements spanning 0–50 and 50–80 give stations 0, 50 and 80, each with
                // a left/right pair.
                bool first = true;

                List<double> parametricVals = new List<double>();
                List<double[]> extensionVals = new List<double[]>();

                foreach (GaugeExtensionElement element in metadata.GaugeExtensionElements)
                {
                    if (first)
                    {
                        parametricVals.Add(LocalChainage2Parametric(element.LocalStartChainage));
                        extensionVals.Add(new[] { element.StartExtensionLeft, element.StartExtensionRight });
                        first = false;
                    }

                    parametricVals.Add(LocalChainage2Parametric(element.LocalEndChainage));
                    extensionVals.Add(new[] { element.EndExtensionLeft, element.EndExtensionRight });
                }

                if (parametricVals.Count >= 2)
                {
                    // Stations are converted with _localChainage as it stands at this point,
                    // after any precise stationing was copied in above.
                    IInterpolation gaugeExtension = new LinearInterpolation(parametricVals.ToArray(), extensionVals.ToArray());

                    _extension = new GaugeExtension( gaugeExtension, _extension );
                }
            }

            if (metadata.HorizontalElements.Any())
            {
                // The converter is passed as a delegate bound to this track, so it reads
                // _localChainage at call time, not a snapshot.
                this._designProjectionCorrection = new DesignProjectionCorrection(
                    this._referenceSpline, this.LocalChainage2Parametric, metadata.HorizontalElements);
            }
            else
            {
                this._designProjectionCorrection = null;
            }
        }

        /// <summary>
        /// Null when the last SynchronizeMetadata saw no horizontal elements, or when it has not
        /// been called on this instance.
        /// </summary>
        internal DesignProjectionCorrection GetDesignProjectionCorrection()
        {
            return _designProjectionCorrection;
        }

        /// <summary>
        /// Deep copy behind Copy and GetReversedCopy. The spline, interpolators and arrays are
        /// duplicated, so Reverse on the copy leaves this track untouched. The design correction
        /// and extension are not carried over.
        /// </summary>
        private LocalBSplineTrack(LocalBSplineTrack other)
        {
            this.Source = other.Source;
            this._referenceSpline = other.ReferenceSpline.Copy();
            this._inclinationAndGauge = other._inclinationAndGauge.Copy();
            this._referenceRails = other._referenceRails.Copy();
            this._referenceGauge = other.ReferenceGauge;
            this._baseCant = other.BaseCant;
            this._localChainage = (double[])other._localChainage.Clone();
            this._cantOffsets = (double[])other._cantOffsets.Clone();
            // Assigned to the field directly, so the setter does not touch the copied step
            // function.
            this._referenceRailInterpolationMode = other.ReferenceRailInterpolationMode;

            // cached knot values are deep-copied only when present
            this._cachedLinearizedKnotsWithInclination = (double[])other._cachedLinearizedKnotsWithInclination?.Clone();
            this._cachedLinearizedKnotsHighPrecision = (double[])other._cachedLinearizedKnotsHighPrecision?.Clone();

            this.HasPreciseLocalChainageAndCantOffsets = other.HasPreciseLocalChainageAndCantOffsets;
        }

        /// <summary>
        /// Shares every component of other by reference except the reference rails, which are
        /// rebuilt from referenceRailInfos in the given mode. Changing shared parts through either
        /// track, for example with Reverse or SynchronizeMetadata, affects both.
        /// </summary>
        public LocalBSplineTrack(
                LocalBSplineTrack other,
                IList<LocalReferenceRailInfo> referenceRailInfos,
                ReferenceRailCalculationMode mode)
        {
            if (other == null || referenceRailInfos == null)
            {
                throw new ArgumentNullException();
            }

            this.Source = other.Source;
            this._referenceSpline = other._referenceSpline;
            this._inclinationAndGauge = other._inclinationAndGauge;
            this._referenceGauge = other._referenceGauge;
            this._baseCant = other._baseCant;
            this._localChainage = other._localChainage;
            this._cantOffsets = other._cantOffsets;
            this._cachedLinearizedKnotsWithInclination = other._cachedLinearizedKnotsWithInclination;
            this._cachedLinearizedKnotsHighPrecision = other._cachedLinearizedKnotsHighPrecision;
            this._designProjectionCorrection = other._designProjectionCorrection;
            this._extension = other._extension;

            this.HasPreciseLocalChainageAndCantOffsets = other.HasPreciseLocalChainageAndCantOffsets;

            // Set directly: the new step function is created for this mode by
            // CreateReferenceRailInterpolator, so the setter's retuning is not needed.
            this._referenceRailInterpolationMode = mode;
            this._referenceRails = LocalBSplineTrackConstruction.CreateReferenceRailInterpolator(referenceRailInfos, mode);
        }

        /// <summary>
        /// Wraps an existing spline with values given per parametric position. Cant offsets start
        /// at zero, and stationing is derived from the spline's horizontal length.
        /// </summary>
        public LocalBSplineTrack(BSpline spline,
                                 List<InclinationAndGauge> inclinationAndGaugeValues,
                                 List<LocalReferenceRailInfo> referenceRailInfos,
                                 BSplineTrackSource source,
                                 double referenceGauge,
                                 double baseCant,
                                 double localBeginChainage,
                                 double localEndChainage)
        {
            // Reference gauge and base cant are validated before any other work, so an invalid
            // pair never reaches the interpolators.
            if (InvalidRefGaugeAndCantBaseException.IsInvalid(referenceGauge, baseCant, out InvalidRefGaugeAndCantBaseException.Reason reason))
            {
                throw new InvalidRefGaugeAndCantBaseException(referenceGauge, baseCant, reason);
            }
            this._inclinationAndGauge = LocalBSplineTrackConstruction.CreateInclinationAndGaugeInterpolator(inclinationAndGaugeValues, referenceGauge);
            if ((referenceRailInfos == null) || (referenceRailInfos.Count == 0))
            {
                // Without rail data, a placeholder step function spans t from 0 to 1 with both
                // columns zero, so every evaluation still gets a value to convert.
                this._referenceRails = new StepFunctionInterpolation(new[] { 0.0, 1.0 }, new double[2, 2], false);
            }
            else
            {
                // Uses the mode property, which still holds the field's default at this point in
                // construction.
                this._referenceRails = LocalBSplineTrackConstruction.CreateReferenceRailInterpolator(referenceRailInfos, ReferenceRailInterpolationMode);
            }
            this._referenceSpline = spline;
            this._referenceGauge = referenceGauge;
            this._baseCant = baseCant;
            this.Source = source;

            // Runs after the spline field is assigned, because ComputeLocalChainage reads
            // ReferenceSpline.
            this._localChainage = ComputeLocalChainage(localBeginChainage, localEndChainage);
            this._cantOffsets = new double[spline.Knots.Length];
            this.HasPreciseLocalChainageAndCantOffsets = false;
        }

        /// <summary>
        /// Convenience overload that thins points closer than 3.0 apart, starts stationing at 0.0
        /// and takes the end station from the spline length.
        /// </summary>
        public LocalBSplineTrack(IEnumerable<TrackDataPoint> trackData,
                                 BSplineTrackSource source,
                                 double referenceGauge,
                                 double baseCant)
            : this(trackData, 3.0, source, referenceGauge, baseCant, 0.0)
        {
        }

        /// <summary>
        /// Points are thinned by FilterMinDistance on their coordinates before the list is built.
        /// The NaN end station means the stationing is not rescaled.
        /// </summary>
        public LocalBSplineTrack(IEnumerable<TrackDataPoint> trackData,
                                 double minDistance,
                                 BSplineTrackSource source,
                                 double referenceGauge,
                                 double baseCant,
                                 double localBeginStation) :
                this(trackData.FilterMinDistance(s => s.GetPoint(), minDistance).ToList(),
                     source, referenceGauge, baseCant, localBeginStation, Double.NaN)
        {
        }

        /// <summary>
        /// Fits the spline through the points and builds every interpolator from the same data. It
        /// needs at least two points, each with a gauge within GaugeErrorTolerance of
        /// referenceGauge.
        /// </summary>
        public LocalBSplineTrack(List<TrackDataPoint> trackData,
                                 BSplineTrackSource source,
                                 double referenceGauge,
                                 double baseCant,
                                 double localBeginStation,
                                 double localEndStation)
        {
            if (trackData == null)
            {
                throw new ArgumentNullException("trackData");
            }

            if (Double.IsNaN(localBeginStation) || Double.IsInfinity(localBeginStation))
            {
                throw new ArgumentException(localBeginStation.ToString(NumberFormatInfo.InvariantInfo), "localBeginStation");
            }

            var n = trackData.Count;
            if (n < 2)
            {
                throw new ArgumentException("not enough data, n=" + n);
            }

            if (InvalidRefGaugeAndCantBaseException.IsInvalid(referenceGauge, baseCant, out InvalidRefGaugeAndCantBaseException.Reason reason))
            {
                throw new InvalidRefGaugeAndCantBaseException(referenceGauge, baseCant, reason);
            }

            Point3D[] points = new Point3D[n];
            double[,] incAndGauge = new double[n, 2];
            // Three padding slots at each end line this array up with the spline's knot vector,
            // whose data-point knots start at index 3, as the Array.Copy below relies on.
            double[] cantOffsets = new double[3 + n + 3];

            Side[] positionReferenceRails = new Side[n];
            Side[] heightReferenceRails = new Side[n];

            for (var i = 0; i < n; i++)
            {
                TrackDataPoint dp = trackData[i];

                if (Math.Abs(referenceGauge - dp.Gauge) > GaugeErrorTolerance)
                {
                    throw new GaugeMismatchException(dp.Gauge, referenceGauge, GaugeErrorTolerance);
                }

                points[i] = new Point3D(dp.Easting, dp.Northing, dp.Elevation);
                incAndGauge[i, 0] = dp.Inclination;
                incAndGauge[i, 1] = dp.Gauge;
                // Only design points carry a cant offset; survey points leave their slot at zero.
                if (dp is TrackDesignDataPoint design)
                {
                    cantOffsets[3 + i] = design.CantOffset;
                }

                heightReferenceRails[i] = dp.HeightReferenceRail;
                positionReferenceRails[i] = dp.PositionReferenceRail;
            }
            // The spline must exist before the interpolators, because their x values are its
            // knots.
            this._referenceSpline = new BSpline(points);

            double[] parametricPositions = new double[n];
            // Knots 3 to 3+n-1 are the parameters of the n data points; with n = 5, the copied
            // slice is Knots[3] through Knots[7].
            Array.Copy(this._referenceSpline.Knots, 3, parametricPositions, 0, n);
            this._inclinationAndGauge = new LinearInterpolation(parametricPositions, incAndGauge);

            // The snap flag comes from the mode property, which still holds its default here.
            this._referenceRails = LocalBSplineTrackConstruction.CondenseDataAndCreateStepFunction(parametricPositions, heightReferenceRails, positionReferenceRails, this.ReferenceRailInterpolationMode == ReferenceRailCalculationMode.StepFunctionSnapToNext);

            this._referenceGauge = referenceGauge;
            this._baseCant = baseCant;
            this.Source = source;

            // The first point decides the path. If it is a design point, all points are cast to
            // TrackDesignDataPoint, and Cast throws InvalidCastException on any point that is not
            // one.
            if (trackData[0] is TrackDesignDataPoint)
            {
                this._localChainage = ExtractLocalChainage(trackData.Cast<TrackDesignDataPoint>());
                this.HasPreciseLocalChainageAndCantOffsets = true;
            }
            else
            {
                // Survey data gets stationing from the spline's horizontal length, rescaled to
                // localEndStation only when that is finite.
                this._localChainage = ComputeLocalChainage(localBeginStation, localEndStation);
                this.HasPreciseLocalChainageAndCantOffsets = false;
            }

            // Fills the padding with the first and last real offsets. With n = 4, the real values
            // sit at indices 3–6; index 3 is copied to 0–2 and index 6 to 7–9.
            for (var i=0; i<3; i++)
            {
                cantOffsets[i] = cantOffsets[i + 3];
                cantOffsets[3 + n + i] = cantOffsets[3 + n - 1];
            }
            this._cantOffsets = cantOffsets;
        }


        /// <summary>
        /// Evaluates every component at the same t: position and tangent from the spline,
        /// inclination and gauge from the linear interpolator, cant offset against the full knot
        /// vector, rails from the step function, and station from the knot-aligned chainage.
        /// </summary>
        public ILocalTrackInfo EvaluateAtParametric(double t)
        {
            Point3D center = this.ReferenceSpline.EvaluateAtParametric(t, out Vector3D tangent);

            var incAndGauge = _inclinationAndGauge.Evaluate(t);
            double inclination = incAndGauge[0];
            double gauge = incAndGauge[1];
            double cantOffset = LinearInterpolation.Interpolate(t, _referenceSpline.Knots, _cantOffsets);
            var referenceRails = _referenceRails.Evaluate(t);
            Side heightReferenceRail = LocalBSplineTrackConstruction.DoubleToSide(referenceRails[0]);
            Side positionReferenceRail = LocalBSplineTrackConstruction.DoubleToSide(referenceRails[1]);
            double localChainage = Parametric2LocalChainage(t);
            if (_designProjectionCorrection != null)
            {
                // The design tangent replaces the spline tangent only when the correction succeeds
                // for this position and station.
                if (_designProjectionCorrection.TryCalculateDesignTangent(center, localChainage, out Vector3D t2))
                {
                    tangent = t2;
                }
            }
            ILocalTrackInfo rcs = new LocalTrackInfoCenter(t, localChainage, center, tangent, inclination, gauge, cantOffset, heightReferenceRail, positionReferenceRail, ReferenceGauge, BaseCant);

            // Without an extension, the plain centre-line info is returned; otherwise the
            // extension builds the returned object from it.
            if (_extension == null)
            {
                return rcs;
            }
            else
            {
                return _extension.Create(rcs);
            }

        }

        /// <summary>
        /// Both ends are inclusive. Stations outside the range throw instead of extrapolating;
        /// ExtrapolateAtParametric covers that case.
        /// </summary>
        public ILocalTrackInfo EvaluateAtLocalStation(double localChainage)
        {
            if (localChainage < LocalBeginStation || localChainage > LocalEndStation)
            {
                string message = $"local station {localChainage} out of range [ {LocalBeginStation} : {LocalEndStation} ]";
                throw new System.ArgumentOutOfRangeException(nameof(localChainage), message);
            }
            double t = LocalChainage2Parametric(localChainage);
            return EvaluateAtParametric(t);
        }        

        /// <summary>
        /// Like EvaluateAtParametric, but t may lie outside [0,1]. The spline extrapolates,
        /// inclination is extended linearly, gauge is held, and the reference rails are read at t
        /// clamped to [0,1].
        /// </summary>
        public ILocalTrackInfo ExtrapolateAtParametric(double t)
        {
            Point3D center = this.ReferenceSpline.ExtrapolateAtParametric(t, out Vector3D tangent);

            ExtrapolateInclinationAndGauge(t, out double gauge, out double inclination, out double cantOffset);
            // Clamped so rails beyond either end keep the values at that end; for example, t = 1.2
            // reads them at 1.0.
            double t2 = t < 0.0 ? 0.0 : (t > 1.0) ? 1.0 : t;
            var referenceRails = _referenceRails.Evaluate(t2);
            Side heightReferenceRail = LocalBSplineTrackConstruction.DoubleToSide(referenceRails[0]);
            Side positionReferenceRail = LocalBSplineTrackConstruction.DoubleToSide(referenceRails[1]);
            double localChainage = Parametric2LocalChainage(t);
            if (_designProjectionCorrection != null)
            {
                if (_designProjectionCorrection.TryCalculateDesignTangent(center, localChainage, out Vector3D t3))
                {
                    tangent = t3;
                }
            }

            ILocalTrackInfo rcs = new LocalTrackInfoCenter(t, localChainage, center, tangent, inclination, gauge, cantOffset, heightReferenceRail, positionReferenceRail, ReferenceGauge, BaseCant);

            if (_extension == null)
            {
                return rcs;
            }
            else
            {
                return _extension.Create(rcs);
            }
        }

        /// <summary>
        /// Inside the interpolator's range it returns the stored values. Outside, it extends
        /// inclination along the slope measured over one station unit at that end, and keeps the
        /// gauge from that end.
        /// </summary>
        private void ExtrapolateInclinationAndGauge(double t, out double gauge, out double inclination, out double cantOffset)
        {
            LinearInterpolation sg = this._inclinationAndGauge;

            if (t < sg.MinX)
            {
                // extrapolate inclination by 1m
                double tB = sg.MinX;
                // Worked example: if MinX lies at station 100, tE is the parameter of station 101.
                // Inclinations of 0.020 and 0.025 there give about 0.015 at a t that lies as far
                // before MinX as tE lies after it.
                double ls = Parametric2LocalChainage(tB) + 1.0;
                double tE = LocalChainage2Parametric(ls);
                var infoB = sg.Evaluate(tB);
                var infoE = sg.Evaluate(tE);

                inclination = LinearInterpolation.Interpolate(t, tB, tE, infoB[0], infoE[0]);
                gauge = infoB[1];
            }
            else if (t > sg.MaxX)
            {
                // extrapolate inclination by 1m
                double tE = sg.MaxX;
                // Mirror case at the end: the slope comes from the point one station unit back
                // from MaxX.
                double ls = Parametric2LocalChainage(tE) - 1.0;
                double tB = LocalChainage2Parametric(ls);

                var infoB = sg.Evaluate(tB);
                var infoE = sg.Evaluate(tE);

                inclination = LinearInterpolation.Interpolate(t, tB, tE, infoB[0], infoE[0]);
                gauge = infoE[1];
            }
            else
            {
                var info = sg.Evaluate(t);
                inclination = info[0];
                gauge = info[1];
            }
            cantOffset = LinearInterpolation.Interpolate(t, _referenceSpline.Knots, _cantOffsets);
        }        

        /// <summary>
        /// Simple is recomputed on every call. The two inclination-aware modes are computed once
        /// and cached, and the cached array itself is returned, so callers must not modify it.
        /// </summary>
        public double[] ComputeLinearizedKnotValues(LinearizationMode mode)
        {
            switch (mode)
            {
                case LinearizationMode.Simple:
                    return ReferenceSpline.ComputeLinearizedKnotValues();

                case LinearizationMode.ConsiderInclination:
                    if (this._cachedLinearizedKnotsWithInclination == null)
                    {
                        double[] knotValues = ReferenceSpline.ComputeLinearizedKnotValues();
                        // double.MaxValue disables the distance split, so only inclination changes
                        // add parameters.
                        this._cachedLinearizedKnotsWithInclination = ExtendedKnotValuesForInclination(knotValues, double.MaxValue);
                    }
                    return _cachedLinearizedKnotsWithInclination;

                case LinearizationMode.HighPrecision:
                    if (this._cachedLinearizedKnotsHighPrecision == null)
                    {
                        double[] knotValues = ReferenceSpline.ComputeLinearizedKnotValues();
                        // Also limits the straight-line gap between neighbouring parameters to
                        // 1.0.
                        this._cachedLinearizedKnotsHighPrecision = ExtendedKnotValuesForInclination(knotValues, 1.0);
                    }
                    return _cachedLinearizedKnotsHighPrecision;

                default:
                    throw new NotSupportedException("unknown mode: " + mode);
            }
        }

        /// <summary>
        /// Returns the linearized knot values for the range, always starting with tStart and ending
        /// with tEnd. Each end is inserted only when it does not already equal a knot exactly.
        /// </summary>
        public double[] ComputeLinearizedKnotValues(LinearizationMode mode, double tStart, double tEnd)
        {
            if (tStart < 0 || tStart >= tEnd)
            {
                string message = $"tStart ({tStart}) must be >= 0 and < tEnd ({tEnd})";
                throw new ArgumentOutOfRangeException(nameof(tStart), message);
            }
            if (tEnd > 1)
            {
                string message = $"tEnd ({tEnd}) must be <= 1";
                throw new ArgumentOutOfRangeException(nameof(tEnd), message);
            }

            double[] knots = ComputeLinearizedKnotValues(mode);
            int n = knots.Length;

            int i0 = ArrayUtils.BinarySearchIndexAfter(knots, tStart); // first before or equal tStart
            int iEnd = ArrayUtils.BinarySearchIndexBefore(knots, tEnd); // first after or equal tEnd

            int nn = iEnd - i0 + 1; // nn >= 1 guaranteed

            // Exact equality: a knot that differs from tStart only by rounding noise still gets
            // tStart added beside it.
            bool haveTStart = knots[i0].Equals(tStart);
            bool haveTEnd = knots[iEnd].Equals(tEnd);

            if (haveTStart & haveTEnd)
            {
                double[] values = new double[nn];
                Array.Copy(knots, i0, values, 0, nn);
                return values;
            }
            else if (haveTStart)
            {
                double[] values = new double[nn + 1];
                Array.Copy(knots, i0, values, 0, nn);
                values[nn] = tEnd;
                return values;
            }
            else if (haveTEnd)
            {
                double[] values = new double[nn + 1];
                Array.Copy(knots, i0, values, 1, nn);
                values[0] = tStart;
                return values;
            }
            else
            {
                double[] values = new double[nn + 2];
                Array.Copy(knots, i0, values, 1, nn);
                values[0] = tStart;
                values[nn + 1] = tEnd;
                return values;
            }
        }

        /// <summary>
        /// Each data row is [t, inclination, gauge] and maps directly onto InclinationAndGauge.
        /// </summary>
        public IEnumerable<InclinationAndGauge> EnumerateInclinationAndGaugeValues()
        {
            foreach (double[] data in this._inclinationAndGauge.EnumerateData())
            {
                yield return new InclinationAndGauge(data[0], data[1], data[2]);
            }
        }

        /// <summary>
        /// Takes the breakpoint pair that GetLargestDelta reports for column 0 (inclination) inside
        /// the interval, and returns the change in cant height over their station distance.
        /// Example: BaseCant 1.5 with inclinations 0 and 0.1 gives heights 0 and about 0.1498; over
        /// 100 station units the ratio is about 0.0015, negated when the height rail at t2 is
        /// Right.
        /// </summary>
        public double GetMaximumCantRampRatio(double localStation0, double localStation1)
        {
            double trackBegin = this.LocalBeginStation;
            double trackEnd = this.LocalEndStation;
            // NaN in localStation1 must be caught here, because comparisons with NaN are false and
            // would pass the ordering test; a NaN localStation0 is caught below.
            if (localStation0 >= localStation1 || Double.IsNaN(localStation1))
            {
                throw new ArgumentException($"invalid interval [ {localStation0} : {localStation1} ]");
            }

            if (localStation0 < trackBegin || Double.IsNaN(localStation0) || Double.IsInfinity(localStation0))
            {
                throw new ArgumentOutOfRangeException(nameof(localStation0));
            }

            if (localStation1 > trackEnd || Double.IsNaN(localStation1) || Double.IsInfinity(localStation1))
            {
                throw new ArgumentOutOfRangeException(nameof(localStation1));
            }

            double t0 = LocalChainage2Parametric(localStation0);
            double t1 = LocalChainage2Parametric(localStation1);

            var (t2, t3, inclination2, inclination3) = _inclinationAndGauge.GetLargestDelta(0, t0, t1);

            // dx is measured in local stations, not in parameter, so the ratio is per station
            // unit.
            double dx = Parametric2LocalChainage(t3) - Parametric2LocalChainage(t2);

            double height2 = BaseCant * Math.Sin(inclination2);
            double height3 = BaseCant * Math.Sin(inclination3);
            double dy = height3 - height2;

            // The rail side is read at t2 only, so a rail change between t2 and t3 does not alter
            // the sign.
            Side heightReferenceRail = LocalBSplineTrackConstruction.DoubleToSide(this._referenceRails.Evaluate(t2)[0]);
            if (heightReferenceRail == Side.Right)
            {
                return -dy / dx;
            }
            else
            {
                return dy / dx;
            }
        }

        /// <summary>
        /// Linear interpolation from knot parameters to stations. The inverse below swaps the two
        /// arrays, which relies on _localChainage increasing along the knots.
        /// </summary>
        internal double Parametric2LocalChainage(double t)
        {
            double[] times = this.ReferenceSpline.Knots;
            double[] values = this._localChainage;
            int nPoints = times.Length - 4;
            return LinearInterpolation.Interpolate(t, times, values, 4, nPoints);
        }

        internal double LocalChainage2Parametric(double localChainage)
        {
            double[] times = this.ReferenceSpline.Knots;
            double[] values = this._localChainage;
            int nPoints = times.Length - 4;
            return LinearInterpolation.Interpolate(localChainage, values, times, 4, nPoints);
        }

        public LocalBSplineTrack Copy()
        {
            return new LocalBSplineTrack(this);
        }

        /// <summary>
        /// Reverse changes the track in place, so it runs on a fresh copy and this track stays
        /// unchanged.
        /// </summary>
        public LocalBSplineTrack GetReversedCopy()
        {
            LocalBSplineTrack reversedCopy = this.Copy();
            reversedCopy.Reverse();
            return reversedCopy;
        }

        /// <summary>
        /// Reverses every knot-aligned component together. Leaving any one out would make stations,
        /// cant offsets or rails describe the track in the old direction.
        /// </summary>
        internal void Reverse()
        {
            this.ReferenceSpline.Reverse();
            // Per-column flags for the interpolator's reversal: set for inclination, clear for
            // gauge, and set for both rail columns.
            this._inclinationAndGauge.InternalReverseLikeBSpline(new[] { true, false });
            this._referenceRails.InternalReverseLikeBSpline(new[] { true, true });
            BSplineUtilities.ReverseChainageArray(this._localChainage);
            Array.Reverse(this._cantOffsets);

            // After reversal, each step boundary is approached from the other side, so the two
            // step modes swap. Going through the setter also updates SnapToNext.
            switch (this.ReferenceRailInterpolationMode)
            {
                case ReferenceRailCalculationMode.StepFunctionSnapToNext:
                    this.ReferenceRailInterpolationMode = ReferenceRailCalculationMode.StepFunctionStayAtValue;
                    break;

                case ReferenceRailCalculationMode.StepFunctionStayAtValue:
                    this.ReferenceRailInterpolationMode = ReferenceRailCalculationMode.StepFunctionSnapToNext;
                    break;

                default:
                    throw new NotSupportedException();
            }

            if (this._cachedLinearizedKnotsWithInclination != null)
            {
                BSplineUtilities.ReverseKnotsArray(this._cachedLinearizedKnotsWithInclination);
            }

            if (this._cachedLinearizedKnotsHighPrecision != null)
            {
                BSplineUtilities.ReverseKnotsArray(this._cachedLinearizedKnotsHighPrecision);
            }
        }

        /// <summary>
        /// Reads rows [t, height, position] and holds back entries with t &lt; 0. Only the last
        /// held entry is emitted, just before the first entry at or after 0, so the value in force
        /// at the start is reported. Reading stops after the first entry at or beyond 1.
        /// </summary>
        public IEnumerable<LocalReferenceRailInfo> EnumerateReferenceRailData()
        {
            var tLast = Double.NaN;

            Side heightReferenceRailLast = Side.Unknown;
            Side positionReferenceRailLast = Side.Unknown;

            foreach (double[] data in this._referenceRails.EnumerateData())
            {
                double t = data[0];

                Side heightReferenceRail = LocalBSplineTrackConstruction.DoubleToSide(data[1]);
                Side positionReferenceRail = LocalBSplineTrackConstruction.DoubleToSide(data[2]);

                if (t < 0.0)
                {
                    // first data point
                    tLast = t;
                    heightReferenceRailLast = heightReferenceRail;
                    positionReferenceRailLast = positionReferenceRail;
                    continue;
                }

                if (!Double.IsNaN(tLast) && tLast < 0 && t >= 0)
                {
                    // clamp start
                    yield return new LocalReferenceRailInfo(tLast, heightReferenceRailLast, positionReferenceRailLast);
                }

                yield return new LocalReferenceRailInfo(t, heightReferenceRail, positionReferenceRail);

                tLast = t;
                heightReferenceRailLast = heightReferenceRail;
                positionReferenceRailLast = positionReferenceRail;

                if (t >= 1.0)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// True only when every entry names Left or Right for both rails; an empty sequence also
        /// yields true.
        /// </summary>
        public bool HasReferenceRailData()
        {
            foreach (LocalReferenceRailInfo data in this.EnumerateReferenceRailData())
            {
                if ((data.HeightReferenceRail != Side.Left)
                    && (data.HeightReferenceRail != Side.Right))
                {
                    return false;
                }
                if ((data.PositionReferenceRail != Side.Left)
                    && (data.PositionReferenceRail != Side.Right))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reports only entries where either rail differs from the previous entry, and of those
        /// only the ones inside [0,1]. Entries outside that range still update the comparison
        /// value, though they are not yielded.
        /// </summary>
        internal IEnumerable<LocalReferenceRailInfo> EnumerateLocalReferenceRailChanges()
        {
            // sentinel side value that never matches real data, so the first entry is always reported
            LocalReferenceRailInfo last = new LocalReferenceRailInfo(-1.0, (Side)(-123), (Side)(-123));
            foreach (LocalReferenceRailInfo info in this.EnumerateReferenceRailData())
            {
                if ((info.HeightReferenceRail == last.HeightReferenceRail) && (info.PositionReferenceRail == last.PositionReferenceRail))
                {
                    continue;
                }
                if (0.0 <= info.ParametricLocation && info.ParametricLocation <= 1.0)
                {
                    yield return info;
                }

                last = info;
            }
        }



        /// <summary>
        /// Pads the design stations with three copies of the first and last value, matching the
        /// padding used for cant offsets; stations 0, 10, 25 become 0,0,0,0,10,25,25,25,25.
        /// </summary>
        private static double[] ExtractLocalChainage(IEnumerable<TrackDesignDataPoint> trackData)
        {
            List<double> data = trackData.Select(s => s.LocalChainage).ToList();

            double chainageBegin = data[0];
            double chainageEnd = data[data.Count - 1];
            for (int i = 0; i < 3; i++)
            {
                data.Insert(0, chainageBegin);
                data.Add(chainageEnd);
            }
            return data.ToArray();
        }

        /// <summary>
        /// Walks the linearized knot values and sums horizontal (2D) chord lengths. Each spline
        /// knot gets a station by linear interpolation inside the chord that contains it.
        /// </summary>
        private double[] ComputeLocalChainage(double start)
        {
            double[] times = this.ReferenceSpline.Knots;
            int n = times.Length;
            double[] result = new double[n];

            double[] knots = this.ReferenceSpline.ComputeLinearizedKnotValues();
            int ind = 0;
            double local = start;
            // The first knot is fixed at start, and filling resumes at index 1.
            result[ind++] = start;
            double t0 = knots[0];
            Point3D p0 = this.ReferenceSpline.EvaluateAtParametric(t0);
            double local0 = start;
            for (int i = 1; i < knots.Length; i++)
            {
                double t1 = knots[i];
                Point3D p1 = this.ReferenceSpline.EvaluateAtParametric(t1);
                local += Point3D.Distance2D(p0, p1);

                while (times[ind] <= t1)
                {
                    // When a chord spans at most 1e-10 in parameter, its knots take the chord's
                    // start station rather than dividing by that span.
                    if (t1 - t0 > 1e-10)
                    {
                        result[ind] = LinearInterpolation.Interpolate(times[ind], t0, t1, local0, local);
                        ind++;
                    }
                    else
                    {
                        result[ind++] = local0;
                    }

                    // Returns as soon as every knot has a station, and the remaining chords are
                    // ignored.
                    if (ind >= n)
                    {
                        return result;
                    }
                }

                t0 = t1;
                p0 = p1;
                local0 = local;
            }
            return result;
        }

        /// <summary>
        /// Rescales the length-based stations so the last one equals end; a NaN or infinite end
        /// keeps them unscaled. Example: start 100, computed last station 1100 and end 1050 give a
        /// scaling of 0.95, so a station of 600 becomes 575. An end of 1250 gives 1.15 and is
        /// rejected.
        /// </summary>
        private double[] ComputeLocalChainage(double start, double end)
        {
            double[] localChanages = this.ComputeLocalChainage(start);
            if (Double.IsNaN(end) || Double.IsInfinity(end))
            {
                return localChanages;
            }
            if (end <= start)
            {
                string message = string.Format(NumberFormatInfo.InvariantInfo, "localEndStation {0} <= localBeginStation {1}", end, start);
                throw new ArgumentOutOfRangeException(nameof(end), message);
            }
            int n = localChanages.Length;
            double length = localChanages[n - 1] - start;
            double length2 = end - start;
            double scaling = length2 / length;

            // The requested length must lie within 10% of the measured horizontal length.
            if (scaling < 0.9 || scaling > 1.1)
            {
                string message = string.Format(NumberFormatInfo.InvariantInfo, "desired length is {0}, actual length is {1} ({2:P})", length2, length, scaling);
                throw new ArgumentOutOfRangeException(nameof(end), message);
            }

            for (int i = 1; i < n; i++)
            {
                localChanages[i] = (localChanages[i] - start) * scaling + start;
            }
            // The last four entries are set to exactly end, so rounding in the scaling cannot
            // leave LocalEndStation slightly off.
            for (int i = n - 1; i >= n - 4; i--)
            {
                localChanages[i] = end;
            }
            return localChanages;
        }

        /// <summary>
        /// Refines the linearized knot values so that inclination changes by at most eps between
        /// neighbours. When maxDistance is finite, neighbours are also at most maxDistance apart in
        /// 3D.
        /// </summary>
        private double[] ExtendedKnotValuesForInclination(double[] knotValues, double maxDistance)
        {
            double maxLinearizationError = this.ReferenceSpline.MaxLinearizationError;
            // eps is half the sinh of the spline's linearization error; an error of 0.002 gives
            // eps of about 0.001.
            double eps = Math.Sinh(maxLinearizationError) / 2.0;
            // Lower bound for bisection, 0.001 divided by the track's station length. It makes the
            // halving stop even where inclination jumps.
            double step = 0.001 / (this.LocalEndStation - this.LocalBeginStation);

            var result = new List<double>(knotValues.Length);

            result.Add(knotValues[0]);
            ILocalTrackInfo b = this.EvaluateAtParametric(knotValues[0]);
            for (int i = 1; i < knotValues.Length; i++)
            {
                double param = knotValues[i];
                ILocalTrackInfo e = this.EvaluateAtParametric(param);
                double delta = Math.Abs(e.Inclination - b.Inclination);

                // Halves the span from b toward e until the inclination change from b is within
                // eps or the span falls below step. That parameter is recorded and b moves to it,
                // repeating until e is within eps of b.
                while (delta > eps)
                {
                    double delta2 = e.ParametricSplineLocation - b.ParametricSplineLocation;
                    double param2;
                    ILocalTrackInfo test;
                    double delta3;
                    do
                    {
                        delta2 /= 2;
                        param2 = b.ParametricSplineLocation + delta2;
                        test = this.EvaluateAtParametric(param2);
                        delta3 = Math.Abs(test.Inclination - b.Inclination);
                    }
                    while (delta3 > eps && delta2 > step);

                    result.Add(param2);

                    b = test;
                    delta = Math.Abs(e.Inclination - b.Inclination);
                }

                double deltaDistance = b.TrackCenter.Distance(e.TrackCenter);
                // A chord longer than maxDistance is split into n equal parametric parts; a chord
                // of 3.4 with maxDistance 1.0 gives n = 4 and adds three inner parameters.
                if (deltaDistance > maxDistance)
                {
                    double deltaParam = e.ParametricSplineLocation - b.ParametricSplineLocation;
                    int n = (int)Math.Ceiling(deltaDistance / maxDistance);
                    for (int j = 1; j < n; j++)
                    {
                        double param2 = b.ParametricSplineLocation + j * deltaParam / n;
                        result.Add(param2);
                    }
                }

                result.Add(knotValues[i]);
                b = e;
            }
            // Distinct removes parameters that were added more than once.
            return result.Distinct().ToArray();
        }


        /// <summary>
        /// Reads fields in exactly the order ToBytes writes them. Versions 1 and 2 are accepted,
        /// and they differ only in whether the stored end station rescales the computed stations.
        /// </summary>
        internal LocalBSplineTrack(byte[] buffer, int offset, out int newOffset)
        {
            offset = ByteConverter.ReadSerializerTag(buffer, offset, SerializerTag, out byte serializerVersion);
            if ((serializerVersion < 1) || (serializerVersion > 2))
            {
                throw new ArgumentException(string.Format("Unknown serializer version {0} for type {1}, expected 1", serializerVersion, System.Text.Encoding.UTF8.GetString(SerializerTag, 0, SerializerTag.Length)), "buffer");
            }

            offset = ByteConverter.Read(buffer, offset, out int enumValue);
            this.Source = (BSplineTrackSource)enumValue;

            offset = ByteConverter.Read(buffer, offset, out this._referenceGauge);
            offset = ByteConverter.Read(buffer, offset, out this._baseCant);

            offset = ByteConverter.Read(buffer, offset, out double localBeginStation);
            offset = ByteConverter.Read(buffer, offset, out double localEndStation);
            offset = ByteConverter.Read(buffer, offset, out int referenceRailInterpolationMode);

            // Read so that the offset moves past this field.
            offset = ByteConverter.Read(buffer, offset, out int numKnotOffsets);
            offset = BSpline.FromBytes(buffer, offset, out this._referenceSpline);
            offset = LinearInterpolation.FromBytes(buffer, offset, out this._inclinationAndGauge);
            offset = StepFunctionInterpolation.FromBytes(buffer, offset, out this._referenceRails);
            // Cant offsets are not part of the byte format and start at zero, so precise values
            // return only through SynchronizeMetadata.
            this._cantOffsets = new double[this._referenceSpline.Knots.Length];
            this.HasPreciseLocalChainageAndCantOffsets = false;

            // Goes through the setter, which also sets SnapToNext on the step function just read;
            // an unknown stored value throws NotSupportedException.
            this.ReferenceRailInterpolationMode = (ReferenceRailCalculationMode)referenceRailInterpolationMode;
            // Computed after the spline is read, because the stations are derived from it.
            this._localChainage = serializerVersion == 1
                ? this.ComputeLocalChainage(localBeginStation)
                : this.ComputeLocalChainage(localBeginStation, localEndStation);

            newOffset = offset;
        }


        /// <summary>
        /// After the tag come one version byte and 44 bytes of fixed fields (4+8+8+8+8+4+4), then
        /// the three component buffers. The output is always written as version 2.
        /// </summary>
        public static byte[] ToBytes(LocalBSplineTrack track)
        {
            if (track == null)
            {
                throw new ArgumentNullException(nameof(track));
            }

            byte[] positionBuffer = BSpline.ToBytes(track._referenceSpline);
            byte[] inclinationAndGaugeBuffer = LinearInterpolation.ToBytes(track._inclinationAndGauge);
            byte[] referenceRailBuffer = StepFunctionInterpolation.ToBytes(track._referenceRails);

            byte[] buffer =
                new byte[
                    SerializerTag.Length + 1 +
                    4 + // source
                    8 + // referenceGauge
                    8 + // baseCant
                    8 + // localBeginStation
                    8 + // localEndStation
                    4 + // referenceRailInterpolationMode
                    4 + // numKnotOffsets
                    positionBuffer.Length + inclinationAndGaugeBuffer.Length + referenceRailBuffer.Length];

            int offset = 0;
            offset = ByteConverter.WriteSerializerTag(buffer, offset, SerializerTag, 2);
            offset = ByteConverter.Write(buffer, offset, (int)track.Source);
            offset = ByteConverter.Write(buffer, offset, track._referenceGauge);
            offset = ByteConverter.Write(buffer, offset, track._baseCant);
            offset = ByteConverter.Write(buffer, offset, track.LocalBeginStation);
            offset = ByteConverter.Write(buffer, offset, track.LocalEndStation);
            offset = ByteConverter.Write(buffer, offset, (int)track.ReferenceRailInterpolationMode);
            // Always written as 1, and the reader does not use the value.
            offset = ByteConverter.Write(buffer, offset, 1);
            offset = ByteConverter.Write(buffer, offset, positionBuffer);
            offset = ByteConverter.Write(buffer, offset, inclinationAndGaugeBuffer);
            offset = ByteConverter.Write(buffer, offset, referenceRailBuffer);

            return buffer;
        }

        private const string SerializerTagString = "LocalBSplineTrack";

        private static readonly byte[] SerializerTag = ByteConverter.ConvertSerializerTag(SerializerTagString);

        /// <summary>
        /// Returns the offset just past the track, so callers can keep reading from the same
        /// buffer.
        /// </summary>
        public static int FromBytes(byte[] buffer, int offset, out LocalBSplineTrack track)
        {
            track = new LocalBSplineTrack(buffer, offset, out int newOffset);
            return newOffset;
        }

        /// <summary>
        /// Compares source, spline, mode, reference gauge, base cant, design correction and end
        /// stations. Inclination, gauge, reference rails, cant offsets and the extension are not
        /// compared.
        /// </summary>
        public bool Equals(LocalBSplineTrack other)
        {
            if (other == null)
            {
                return false;
            }

            if (this.Source != other.Source)
            {
                return false;
            }

            if (!this.ReferenceSpline.Equals(other.ReferenceSpline))
            {
                return false;
            }

            if (this.ReferenceRailInterpolationMode != other.ReferenceRailInterpolationMode)
            {
                return false;
            }

            if (!this.ReferenceGauge.Equals(other.ReferenceGauge))
            {
                return false;
            }

            if (!this.BaseCant.Equals(other.BaseCant))
            {
                return false;
            }

            if (!DesignProjectionCorrection.Equals(this._designProjectionCorrection, other._designProjectionCorrection))
            {
                return false;
            }

            if (!this.LocalBeginStation.Equals(other.LocalBeginStation))
            {
                return false;
            }

            return this.LocalEndStation.Equals(other.LocalEndStation);
        }

        /// <summary>
        /// Reference gauge and base cant are multiplied by 1000 for display, matching the
        /// millimetre labels.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "track with {0:F}m length, ref-gauge {1:F0}mm, base cant {2:F0}mm (spline with {3} data points)",
                this.ReferenceSpline.Length(), this.ReferenceGauge * 1000, this.BaseCant * 1000, this.ReferenceSpline.NumDataPoints);
        }
    }
}
