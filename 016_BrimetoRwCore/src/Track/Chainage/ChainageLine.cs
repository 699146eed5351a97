/*
 * Models the centre line of a track as a BSpline flattened to z = 0, together with two chained
 * mappings. The first maps between global (file) stations and continuous internal stations through
 * GlobalInternalStationConverter. The second is a piecewise linear map between internal stations
 * and spline parameters, held in two paired knot arrays. Evaluation runs global → internal →
 * parameter → point. Projection runs the other way: point → parameter → internal, with an optional
 * design-based refinement, then → global. SetStartChainage, SetCustomStation and
 * SynchronizeMetadata change the knot arrays and converter in place. StationEquation describes one
 * forward gap or one overlength region of the global stationing.
 */
using System;
using System.Linq;
using Brimeto.Rw.Core.Exceptions;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Interpolation.Parametric;
using Brimeto.Rw.Core.Interpolation.Parametric.Internal;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Core.Track.Chainage.Internal;
using Brimeto.Rw.Core.Track.Metadata;
using Brimeto.Rw.Core.Track.Metadata.Generic.ChainageScalePoints;
using Brimeto.Rw.Core.Track.Metadata.Generic.ExtensionV1;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.Track.Projections;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track.Chainage
{
    /// <summary>
    /// Holds the knowledge about the chainage line for a single track (part).
    /// The chainage line is described by a parameterized spline with a
    /// continuous scaling across the BSpline knots.
    /// </summary>
    public sealed class ChainageLine : IEquatable<ChainageLine>
    {
        /// <summary>
        /// Converts between global stations, with their gaps and overlength regions, and the
        /// continuous internal stations. Its InternalMin and InternalMax bound the internal range,
        /// and it is always offset together with _knotInternalStations.
        /// </summary>
        private readonly GlobalInternalStationConverter _globalInternalStationConverter;
        /// <summary>
        /// Holds the horizontal design elements, which refine tangents and projections when
        /// present. Its non-empty element list makes every modifying operation throw.
        /// </summary>
        private readonly DesignProjectionCorrection _designProjectionCorrection;

        /// <summary>
        /// Spline parameter values that act as the x-values of the map read by Parametric2Internal.
        /// They pair index by index with _knotInternalStations, so both arrays always have the same
        /// length.
        /// </summary>
        private double[] _internalStationKnots;
        /// <summary>
        /// Internal station at each entry of _internalStationKnots. In Default mode both arrays
        /// hold two entries: the spline's first and last knot mapped to InternalMin and
        /// InternalMax, which gives a uniform scale.
        /// </summary>
        private double[] _knotInternalStations;

        /// <summary>
        /// Filled on the first call to GetPossibleGlobalStations and kept until the stationing is shifted.
        /// </summary>
        private StationEquation[] _stationEquations;

        private const string SerializerTagString = "ChainageLine";

        /// <summary>
        /// Builds a line with one plain interval between the two global stations, using zero
        /// offsets. Points closer together than minDistance are filtered out first.
        /// </summary>
        public ChainageLine(System.Collections.Generic.IEnumerable<Point3D> points, double minDistance, double globalStationStart, double globalStationEnd)
            : this(points, minDistance, new[] { globalStationStart, globalStationEnd }, new[] { 0.0, 0.0 })
        {
        }

        public ChainageLine(System.Collections.Generic.IEnumerable<Point3D> points, double minDistance, double[] globalStations, double[] stationOffsets)
            : this(points.FilterMinDistance(minDistance), globalStations, stationOffsets)
        {
        }

        public ChainageLine(System.Collections.Generic.IEnumerable<Point3D> points, double globalStationStart, double globalStationEnd)
            : this(points, globalStationStart, globalStationEnd, null)
        {
        }

        public ChainageLine(System.Collections.Generic.IEnumerable<Point3D> points, double globalStationStart, double globalStationEnd,
            System.Collections.Generic.IEnumerable<HorizontalTrackElement> horizontalElements)
            : this(points, new[] { globalStationStart, globalStationEnd }, new[] { 0.0, 0.0 }, horizontalElements)
        {
        }

        public ChainageLine(System.Collections.Generic.IEnumerable<Point3D> points, double[] globalStations, double[] stationOffsets)
            : this(points, globalStations, stationOffsets, null)
        {
        }

        public ChainageLine(System.Collections.Generic.IEnumerable<Point3D> points, double[] globalStations, double[] stationOffsets,
            System.Collections.Generic.IEnumerable<HorizontalTrackElement> horizontalElements)
            : this(points, null, globalStations, stationOffsets, horizontalElements)
        {
        }

        /// <summary>
        /// Main constructor. When pointInternalStations is given, each value pins the internal
        /// station at the matching interior spline knot (PreciseDesign). Otherwise the whole
        /// parameter range maps linearly onto the converter's internal range.
        /// </summary>
        public ChainageLine(System.Collections.Generic.IEnumerable<Point3D> points, System.Collections.Generic.IList<double> pointInternalStations, double[] globalStations, double[] stationOffsets,
            System.Collections.Generic.IEnumerable<HorizontalTrackElement> horizontalElements)
        {
            Spline = new BSpline(Flatten(points));
            _globalInternalStationConverter = new GlobalInternalStationConverter
                (globalStations, stationOffsets);

            var knots = Spline.Knots;

            if (pointInternalStations != null)
            {
                InternalChainageScaleMode = ScaleMode.PreciseDesign;
                // Throws unless there is exactly one station per interior knot, that is
                // knots.Length - 6 values.
                CreatePreciseDesignInternalStationMap(knots, pointInternalStations, out _internalStationKnots, out _knotInternalStations);
            }
            else
            {
                InternalChainageScaleMode = ScaleMode.Default;
                _internalStationKnots = new[] { knots[0], knots[knots.Length - 1] }; // calling _globalInternalStationConverter.ToInternal would create an infinite loop
                _knotInternalStations = new[] { _globalInternalStationConverter.InternalMin, _globalInternalStationConverter.InternalMax };
            }

            Projection = BSplineProjection.CreateProjection(Spline, false);

            // Internal2Parametric is passed as a method group, so the correction reads whatever
            // knot arrays the instance holds at the moment it calls it, including after later
            // offsets.
            _designProjectionCorrection = new DesignProjectionCorrection(Spline, Internal2Parametric, horizontalElements);
        }

        /// <summary>
        /// Used by copying, scaling and deserialization. It stores the given spline, converter and
        /// arrays as references, without copying them. If either array is null, both are replaced
        /// by the default two-point linear map over the converter's range.
        /// </summary>
        private ChainageLine(BSpline spline, GlobalInternalStationConverter stationConverter,
            System.Collections.Generic.IEnumerable<HorizontalTrackElement> horizontalElements,
            double[] internalStationKnots, double[] knotInternalStations, ScaleMode scaleMode)
        {
            Spline = spline;
            _globalInternalStationConverter = stationConverter;

            Projection = BSplineProjection.CreateProjection(Spline, false);

            _designProjectionCorrection = new DesignProjectionCorrection(Spline, Internal2Parametric, horizontalElements);

            if (internalStationKnots != null && knotInternalStations != null)
            {
                _internalStationKnots = internalStationKnots;
                _knotInternalStations = knotInternalStations;
            }
            else
            {
                var knots = Spline.Knots;
                _internalStationKnots = new[] { knots[0], knots[knots.Length - 1] };
                _knotInternalStations = new[] { _globalInternalStationConverter.InternalMin, _globalInternalStationConverter.InternalMax };
            }

            InternalChainageScaleMode = scaleMode;
        }

        /// <summary>
        /// Gets the length of the chainage line in internal stations.
        /// </summary>
        internal double InternalLength
        {
            // Example: an internal range of 100 to 350 gives a length of 250.
            get { return InternalEndStation - InternalBeginStation; }
        }

        /// <summary>
        /// Gets the minimal station value on the chainage line.
        /// </summary>
        public double InternalBeginStation
        {
            get { return _globalInternalStationConverter.InternalMin; }
        }

        /// <summary>
        /// Gets the maximum station value on the chainage line.
        /// </summary>
        public double InternalEndStation
        {
            get { return _globalInternalStationConverter.InternalMax; }
        }

        /// <summary>
        /// Global counterparts of the internal bounds, as reported by the converter.
        /// </summary>
        public double BeginStation
        {
            get { return _globalInternalStationConverter.GlobalMin; }
        }

        public double EndStation
        {
            get { return _globalInternalStationConverter.GlobalMax; }
        }

        /// <summary>
        /// Gets if this chainage line has station equations.
        /// </summary>
        public bool HasStationEquations
        {
            get { return _globalInternalStationConverter.HasStationEquations; }
        }

        /// <summary>
        /// Gets if this chainage line has over-length (back station equations) regions.
        /// </summary>
        public bool HasOverlengthRegions
        {
            get { return _globalInternalStationConverter.HasOverlengthRegions; }
        }

        /// <summary>
        /// True as soon as any horizontal design element is stored. It is the guard that blocks
        /// offsetting, scaling, reversing and equation changes.
        /// </summary>
        public bool HasDesignInformation
        {
            get { return _designProjectionCorrection.HorizontalTrackElements.Any(); }
        }

        /// <summary>
        /// Gets the underlying BSpline.
        /// </summary>
        public BSpline Spline { get; }

        // this one is not immutable, it holds temporary data to speed up the projection, when projecting many points
        public BSplineProjection Projection { get; private set; }

        /// <summary>
        /// Records how the knot arrays were built. SynchronizeMetadata can switch it from Default
        /// to PreciseDesign or ScaledManually.
        /// </summary>
        internal ScaleMode InternalChainageScaleMode { get; private set; }

        /// <summary>
        /// Compares the smallest and largest slope of internal station over spline parameter across
        /// the map's segments. A value of 1.0 means a uniform scale. Example: segment slopes of 2
        /// and 4 give 0.5. Segments with a zero or negative parameter width are skipped.
        /// </summary>
        public double IsometricQuality
        {
            get
            {
                double[] internals = _internalStationKnots;
                double[] actuals = _knotInternalStations;

                double min = double.MaxValue;
                double max = double.MinValue;

                for (int i = 1; i < actuals.Length; i++)
                {
                    var d1 = actuals[i] - actuals[i - 1];
                    var d2 = internals[i] - internals[i - 1];
                    if (d2 <= 0)
                        continue;
                    var d = d1 / d2;
                    min = Math.Min(min, d);
                    max = Math.Max(max, d);
                }

                return min / max;
            }
        }

        /// <summary>
        /// Converts a global / file station, respectively, into the internal station.
        /// The global station is specified in a way that is compatible with the underlying track file format.
        /// </summary>
        /// <param name="globalStation">The global station, compatible with the track file format</param>
        /// <param name="extrapolate">Whether to allow values outside the normal range</param>
        public double ConvertGlobalToInternalStation(Station globalStation, bool extrapolate)
        {
            return extrapolate
                ? _globalInternalStationConverter.ToInternalAndExtrapolate(globalStation)
                : _globalInternalStationConverter.ToInternal(globalStation);
        }

        /// <summary>
        /// The resulting Station is tagged with this line, so it can later be read or reformatted
        /// (for example in overlength notation) against it.
        /// </summary>
        public Station ConvertInternalToGlobalStation(double internalStation, bool extrapolate = false)
        {
            var station = extrapolate
                ? _globalInternalStationConverter.ToGlobalAndExtrapolate(internalStation)
                : _globalInternalStationConverter.ToGlobal(internalStation);
            Station.SetChainageLine(ref station, this);
            return station;
        }

        /// <summary>
        /// Indicates whether the StationEquation convention allows converting the global station
        /// on this chainage line.
        /// </summary>
        /// <param name="globalStation">The global station</param>
        /// <returns>True, if the station can be converted, false otherwise.</returns>
        public bool Contains(Station globalStation)
        {
            return _globalInternalStationConverter.Contains(globalStation);
        }

        /// <summary>
        /// Lists every reading of a plain global number. Outside all equations, it yields a single
        /// plain station. Inside an overlength region, it yields the overlength-notation reading
        /// first and then the plain one. Inside a forward gap it yields nothing, because those
        /// values do not occur on the line.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Station> GetPossibleGlobalStations(double globalStation)
        {
            if (_stationEquations == null)
                _stationEquations = EnumerateStationEquations().ToArray();

            // Contains is half-open, so a value exactly at the end of a region counts as outside
            // it.
            var stationEquation = _stationEquations.FirstOrDefault(f => f.Contains(globalStation));
            if (stationEquation == null)
                yield return new Station(globalStation);
            else if (stationEquation.IsOverLength)
            {
                var start = new Station(globalStation, false, this);
                var overlength = start.ToOverlengthNotation();
                yield return overlength;
                yield return start;
            }
        }

        /// <summary>
        /// Gets the interval in which <paramref name="globalStation"/> lies.
        /// </summary>
        /// <param name="globalStation"></param>
        /// <returns></returns>
        public StationInterval GetStationInterval(Station globalStation)
        {
            return _globalInternalStationConverter.GetStationInterval(globalStation);
        }

        /// <summary>
        /// Evaluates the chainage point.
        /// </summary>
        public Point3D EvaluateChainageLine(Station value)
        {
            // Example with a Default map of parameter 0..10 onto internal 100..200: internal
            // station 150 becomes parameter 5, which is then evaluated on the spline.
            double internalStation = _globalInternalStationConverter.ToInternal(value);
            var tt = Internal2Parametric(internalStation);

            return Spline.EvaluateAtParametric(tt);
        }

        public Point3D EvaluateChainageLine(Station value, out Vector3D chainageDirection)
        {
            double internalStation = _globalInternalStationConverter.ToInternal(value);
            var tt = Internal2Parametric(internalStation);

            var point = Spline.EvaluateAtParametric(tt, out chainageDirection);

            // When design elements cover this station, the design tangent replaces the spline
            // derivative; otherwise the spline derivative is kept.
            if (_designProjectionCorrection.TryCalculateDesignTangent(point, internalStation, out var designTangent))
                chainageDirection = designTangent;

            return point;
        }

        public Point3D ExtrapolateChainageLine(Station value, out Vector3D chainageDirection)
        {
            // Differs from EvaluateChainageLine only in using the extrapolating conversion and
            // spline evaluation, so stations beyond the ends still give a point.
            double internalStation = _globalInternalStationConverter.ToInternalAndExtrapolate(value);
            var tt = Internal2Parametric(internalStation);

            var point = Spline.ExtrapolateAtParametric(tt, out chainageDirection);

            if (_designProjectionCorrection.TryCalculateDesignTangent(point, internalStation, out var designTangent))
                chainageDirection = designTangent;

            return point;
        }

        /// <summary>
        /// Projects a point onto the chainage line.
        /// </summary>
        public Station ProjectToChainage(Point3D point, out double internalStation)
        {
            return ProjectToChainage(point, false, out internalStation);
        }

        /// <summary>
        /// Projects a point onto the chainage line.
        /// </summary>
        public Station ProjectToChainage(Point3D point, bool extrapolate, out double internalStation)
        {
            // An invalid result means no perpendicular foot point was found. This overload throws
            // in that case, while TryProjectToChainage returns false.
            var projected = Projection.Project(point, extrapolate);

            if (!projected.IsValid())
                throw new ProjectionToChainageLineNotPerpendicularException(projected);

            return ConvertToGlobalStation(projected, extrapolate, out internalStation);
        }

        /// <summary>
        /// Tries to project a point onto the chainage line, and returns true, if valid projection was found, i.e.
        /// if the point could be projected perpendicularly onto the chainage line within a reasonable precision.
        /// </summary>
        public bool TryProjectToChainage(Point3D point, out Station globalStation, out double internalStation)
        {
            return TryProjectToChainage(point, false, out globalStation, out internalStation);
        }

        /// <summary>
        /// Tries to project a point onto the chainage line, and returns true, if valid projection was found, i.e.
        /// if the point could be projected perpendicularly onto the chainage line within a reasonable precision.
        /// </summary>
        public bool TryProjectToChainage(Point3D point, bool extrapolate, out Station globalStation, out double internalStation)
        {
            var projected = Projection.Project(point, extrapolate);

            if (!projected.IsValid())
            {
                // On failure both outputs hold default values, so callers must check the return
                // value before using them.
                globalStation = new Station();
                internalStation = 0;
                return false;
            }

            globalStation = ConvertToGlobalStation(projected, extrapolate, out internalStation);

            return true;
        }

        /// <summary>
        /// Enumerates all station equations (between track stations and geodetic linear units stations).
        /// This includes all overlength regions as defined.
        /// </summary>
        public System.Collections.Generic.IEnumerable<StationEquation> EnumerateStationEquations()
        {
            return _globalInternalStationConverter.EnumerateStationEquations();
        }

        /// <summary>
        /// Shifts the stationing without touching the geometry. The same delta goes into both the
        /// knot stations and the converter, so the parameter-to-global mapping stays consistent.
        /// Example: GlobalMin 1000 and startChainage 1200 give a delta of 200 added everywhere. The
        /// spline and Projection stay as they are.
        /// </summary>
        public void SetStartChainage(double startChainage)
        {
            if (HasDesignInformation)
                throw new InvalidOperationException("cannot modify design chainage");

            double delta = startChainage - _globalInternalStationConverter.GlobalMin;

            ArrayUtils.AddOffset(_knotInternalStations, delta);
            _globalInternalStationConverter.Offset(delta);
            _stationEquations = null;
        }

        /// <summary>
        /// Creates a clone of this chainage line.
        /// </summary>
        /// <returns>Clone</returns>
        public ChainageLine Copy()
        {
            // Spline, converter and both knot arrays are copied, so later offsets or reversals on
            // either line do not affect the other. The horizontal elements go into a new array,
            // and the scale mode is kept.
            var spline = Spline.Copy();
            var internalStationConverter = _globalInternalStationConverter.Copy();
            var horizontalElements = _designProjectionCorrection.HorizontalTrackElements.ToArray();

            var internalStationKnots = (double[])_internalStationKnots.Clone();
            var knotInternalStations = (double[])_knotInternalStations.Clone();

            return new ChainageLine(spline, internalStationConverter, horizontalElements, 
                                    internalStationKnots, knotInternalStations, InternalChainageScaleMode);
        }

        /// <summary>
        /// Builds a manually scaled copy with no design elements. When CheckOrder reports the
        /// points are not forward, the copied spline and the scale points are reversed together, so
        /// the map runs in the spline's direction. The new converter has zero offsets and spans the
        /// interpolated stations at the first and last knot.
        /// </summary>
        public ChainageLine CopyScaled(System.Collections.Generic.IEnumerable<ChainageScalePoint> scalePoints)
        {
            if (HasStationEquations || HasOverlengthRegions || HasDesignInformation)
                throw new InvalidOperationException("design chainage cannot be modified");

            var scalePointsArray = scalePoints.ToArray();
            bool forward = ChainageScalePoint.CheckOrder(scalePointsArray);

            var spline = Spline.Copy();

            if (!forward)
            {
                spline.Reverse();
                BSplineUtilities.ReverseScaledChainageArray(scalePointsArray);
            }

            var scaleMetadata = new ChainageScalePointsMetadata(scalePointsArray);

            scaleMetadata.GetInterpolationArrays(out var internalStationKnots, out var knotInternalStations);

            double startStation = spline.Knots[0];
            double endStation = spline.Knots[spline.Knots.Length - 1];
            // Example: scale points mapping parameter 0 to 500 and 100 to 600, on a spline with
            // knots 0..100, give a converter range of 500 to 600.
            double minStation = LinearInterpolation.Interpolate(startStation, internalStationKnots, knotInternalStations);
            double maxStation = LinearInterpolation.Interpolate(endStation, internalStationKnots, knotInternalStations);
            var stationConverter = new GlobalInternalStationConverter(new[] { minStation, maxStation }, new double[2]);

            return new ChainageLine(spline, stationConverter, null, internalStationKnots, knotInternalStations, ScaleMode.ScaledManually);
        }

        /// <summary>
        /// Replaces the station equations of an unscaled line. The copy gets the default two-point
        /// map over the new converter's internal range.
        /// </summary>
        public ChainageLine CopyWithCustomEquations(double[] globalStations, double[] stationOffsets)
        {
            if (HasDesignInformation)
                throw new InvalidOperationException("design chainage cannot be modified");

            if (InternalChainageScaleMode != ScaleMode.Default)
                throw new NotSupportedException("custom station equations are supported for default scaling, only");

            var stationConverter = new GlobalInternalStationConverter(globalStations, stationOffsets);

            return new ChainageLine(Spline.Copy(), stationConverter, null, null, null, ScaleMode.Default);
        }

        /// <summary>
        /// Creates a new chainage line that is the reverse of this chainagew line.
        /// </summary>
        public ChainageLine GetReversedCopy()
        {
            // Rebuilds the line from the spline's points evaluated at each data index, in reverse
            // order, keeping the same begin and end stations. The geometry direction flips while
            // the station values keep their order. The result uses Default scaling.
            if (HasStationEquations || HasOverlengthRegions || HasDesignInformation)
                throw new InvalidOperationException("design chainage cannot be modified");

            int n = Spline.NumDataPoints;

            var pts1 = new Point3D[n];

            for (int i = 0; i < n; i++)
            {
                pts1[n - i - 1] = Spline.EvaluateAtIndex(i);
            }

            return new ChainageLine(pts1, BeginStation, EndStation);
        }

        public bool Equals(ChainageLine other)
        {
            // Compares the spline, the converter and the design correction; the knot arrays and
            // the scale mode are not part of the comparison.
            return other != null
                && Spline.Equals(other.Spline)
                && _globalInternalStationConverter.Equals(other._globalInternalStationConverter)
                && _designProjectionCorrection.Equals(other._designProjectionCorrection);
        }

        public override string ToString()
        {
            if (HasOverlengthRegions)
                return _globalInternalStationConverter?.ToString() + " with over-length regions!";
            if (HasStationEquations)
                return _globalInternalStationConverter?.ToString() + " with fwd gaps only";
            return _globalInternalStationConverter.ToString();
        }

        internal void SynchronizeMetadata(TrackMetadata metadata)
        {
            // In PreciseDesign and ScaledManually modes the current map is written into the
            // metadata. In Default mode it first tries to read a precise per-knot map from the
            // BSpline extension data, then scale points, and switches mode on the first success.
            // If neither is found it stays Default. Any other mode value throws.
            switch (InternalChainageScaleMode)
            {
                case ScaleMode.PreciseDesign:
                    metadata.EnsureChainageLineMetadataIsStored(_knotInternalStations);
                    break;

                case ScaleMode.ScaledManually:
                {
                    var meta = ChainageScalePointsMetadata.FromInterpolationArrays(_internalStationKnots, _knotInternalStations);
                    metadata.EnsureChainageLineMetadataIsStored(meta);
                    break;
                }

                case ScaleMode.Default:
                {
                    // The arrays are passed by ref and are replaced only when the helper returns
                    // true.
                    if (metadata.TryGetGenericMetadata(out BSplineTrackExtensionDataV1 bsp) && TryCreatePreciseDesignInternalStationMap(Spline.Knots, bsp, ref _internalStationKnots, ref _knotInternalStations))
                    {
                        InternalChainageScaleMode = ScaleMode.PreciseDesign;
                    }
                    else if (metadata.TryGetGenericMetadata(out ChainageScalePointsMetadata scp))
                    {
                        scp.GetInterpolationArrays(out _internalStationKnots, out _knotInternalStations);
                        InternalChainageScaleMode = ScaleMode.ScaledManually;
                    }
                }
                break;

                default:
                    throw new System.IO.InvalidDataException(InternalChainageScaleMode.ToString());
            }
        }

        /// <summary>
        /// Converts a projection's spline parameter to internal and global stations. If the design
        /// correction returns an improved projection, its parameter replaces the original before
        /// the global conversion.
        /// </summary>
        internal Station ConvertToGlobalStation(BSplineProjectionResult projectionResult, bool extrapolate, out double internalStation)
        {
            double t = projectionResult.ParametricSplineLocation;
            internalStation = Parametric2Internal(t);

            // if we have design information, we ask DesignProjectionCorrection, whether the above projection should be improved
            if (_designProjectionCorrection.TryImproveProjection(Projection, projectionResult, internalStation, out var improvedProjection))
            {
                t = improvedProjection.ParametricSplineLocation;
                internalStation = Parametric2Internal(t);
            }

            var result = extrapolate
                ? _globalInternalStationConverter.ToGlobalAndExtrapolate(internalStation)
                : _globalInternalStationConverter.ToGlobal(internalStation);
            
            Station.SetChainageLine(ref result, this);
            return result;
        }

        private static System.Collections.Generic.IEnumerable<Point3D> Flatten(System.Collections.Generic.IEnumerable<Point3D> points)
        {
            return points.Select(p => new Point3D(p.X, p.Y, 0));
        }

        /// <summary>
        /// Shifts the stationing so that the station found at point becomes knownStation, and
        /// returns the shift. Only lines with exactly two converter deltas and no design data are
        /// accepted. When reverseDirection is set, the spline and knot stations are reversed in
        /// place first. Projection is then rebuilt, because it holds data for the old direction.
        /// </summary>
        internal double SetCustomStation(Point3D point, Station knownStation, bool reverseDirection)
        {
            if (_globalInternalStationConverter.Deltas.Length != 2 || HasDesignInformation)
                throw new InvalidOperationException("design chainage cannot be modified");

            if (knownStation.IsOverlength)
                throw new NotSupportedException("Cannot set overlength station");

            if (reverseDirection)
            {
                Spline.Reverse();
                BSplineUtilities.ReverseChainageArray(_knotInternalStations);
                Projection = BSplineProjection.CreateProjection(Spline, false);
            }

            // The returned global Station goes into internalStation and the internal value into
            // srcStationAtPoint. The delta is computed from the global value.
            var internalStation = ProjectToChainage(point, out var srcStationAtPoint);

            if (internalStation.IsOverlength)
                throw new NotSupportedException("Cannot set station inside overlength region");

            double src = internalStation.Value;
            double dst = knownStation.Value;

            // Example: a point projecting to 250 with a known station of 300 gives a delta of 50.
            double delta = dst - src;

            ArrayUtils.AddOffset(_knotInternalStations, delta);
            _globalInternalStationConverter.Offset(delta);
            _stationEquations = null;

            return delta;
        }

        /// <summary>
        /// Linearly interpolates from spline parameter to internal station through the knot map.
        /// Internal2Parametric is the inverse, with the same arrays swapped, so it reads
        /// _knotInternalStations as the x-values.
        /// </summary>
        internal double Parametric2Internal(double t)
        {
            var internalStationKnots = _internalStationKnots;
            var knotInternalStations = _knotInternalStations;
            return LinearInterpolation.Interpolate(t, internalStationKnots, knotInternalStations);
        }

        internal double Internal2Parametric(double internalChainage)
        {
            var knotInternalStations = _knotInternalStations;
            var internalStationKnots = _internalStationKnots;

            return LinearInterpolation.Interpolate(internalChainage, knotInternalStations, internalStationKnots);
        }

        /// <summary>
        /// Drops three knots at each end of the knot vector and pairs the remaining interior knots
        /// one to one with the given stations. Example: 16 knots give n = 10, and knots[3..12]
        /// become the parameter values.
        /// </summary>
        private static void CreatePreciseDesignInternalStationMap(double[] knots, System.Collections.Generic.IList<double> pointInternalStations, out double[] internalStationKnots, out double[] knotInternalStations)
        {
            int n = pointInternalStations.Count;

            if (n != (knots.Length - 6))
                throw new ArgumentException("points.Count != actualStations.Count");

            internalStationKnots = new double[n];

            Array.Copy(knots, 3, internalStationKnots, 0, n);

            knotInternalStations = pointInternalStations.ToArray();
        }

        /// <summary>
        /// Accepts precise stations either as one per interior knot (n values) or one per knot (n +
        /// 6 values, whose three outer entries at each end are dropped). For any other length it
        /// returns false and leaves the arrays unchanged.
        /// </summary>
        private static bool TryCreatePreciseDesignInternalStationMap(double[] knots, BSplineTrackExtensionDataV1 meta, ref double[] internalStationKnots, ref double[] knotInternalStations)
        {
            int n = knots.Length - 6;

            if (meta.ChainageLinePreciseKnotStations.Length == n)
            {
                knotInternalStations = new double[n];
                internalStationKnots = new double[n];

                Array.Copy(knots, 3, internalStationKnots, 0, n);
                Array.Copy(meta.ChainageLinePreciseKnotStations, knotInternalStations, n);

                return true;
            }

            if (meta.ChainageLinePreciseKnotStations.Length == (n + 6))
            {
                knotInternalStations = new double[n];
                internalStationKnots = new double[n];

                Array.Copy(knots, 3, internalStationKnots, 0, n);
                Array.Copy(meta.ChainageLinePreciseKnotStations, 3, knotInternalStations, 0, n);

                return true;
            }

            return false;
        }

        #region Serialization

        /// <summary>
        /// Marks the start of a serialized chainage line; it is followed by a one-byte version.
        /// </summary>
        private static readonly byte[] SerializerTag = ByteConverter.ConvertSerializerTag("ChainageLine");

        /// <summary>
        /// Layout is the tag, one version byte, then the spline, converter and design-correction
        /// blocks. The knot arrays and scale mode are not written, so a deserialized line starts in
        /// Default mode until SynchronizeMetadata restores its map.
        /// </summary>
        public static byte[] ToBytes(ChainageLine chainageLine)
        {
            if (chainageLine == null)
                throw new ArgumentNullException(nameof(chainageLine));

            const int serializerVersion = 2;

            var bv = BSpline.ToBytes(chainageLine.Spline);
            var bv2 = GlobalInternalStationConverter.ToBytes(chainageLine._globalInternalStationConverter);
            var bv3 = DesignProjectionCorrection.ToBytes(chainageLine._designProjectionCorrection);
            var buffer = new byte[SerializerTag.Length + 1 + bv.Length + bv2.Length + bv3.Length];

            int ofs = 0;
            ofs = ByteConverter.WriteSerializerTag(buffer, ofs, SerializerTag, serializerVersion);
            ofs = ByteConverter.Write(buffer, ofs, bv);
            ofs = ByteConverter.Write(buffer, ofs, bv2);
            ofs = ByteConverter.Write(buffer, ofs, bv3);

            return buffer;
        }

        /// <summary>
        /// Returns the offset just past the data it read. Version 1 has no design block, and
        /// versions other than 1 and 2 throw.
        /// </summary>
        public static int FromBytes(byte[] buffer, int offset, out ChainageLine chainageLine)
        {
            offset = ByteConverter.ReadSerializerTag(buffer, offset, SerializerTag, out byte version);

            if (version < 1 || version > 2)
                throw new NotSupportedException("unknown ChainageLine serializer version " + version);

            offset = BSpline.FromBytes(buffer, offset, out BSpline bspline);
            offset = GlobalInternalStationConverter.FromBytes(buffer, offset, out var globalInternalStationConverter);

            HorizontalTrackElement[] horizontalElements;

            if (version >= 2)
                offset = DesignProjectionCorrection.FromBytes(buffer, offset, out horizontalElements);
            else
                horizontalElements = null;

            chainageLine = new ChainageLine(bspline, globalInternalStationConverter, horizontalElements, null, null, ScaleMode.Default);

            return offset;
        }

        #endregion

        /// <summary>
        /// Default is the two-point linear map, PreciseDesign has one internal station per interior
        /// knot, and ScaledManually is built from scale points.
        /// </summary>
        public enum ScaleMode
        {
            Default,

            PreciseDesign,

            ScaledManually
        }
    }

    /// <summary>
    /// One place where the global stationing jumps. A raw start greater than the raw end marks an
    /// overlength region, where stations repeat; otherwise it is a forward gap. The plain start and
    /// end are always stored in ascending order.
    /// </summary>
    public sealed class StationEquation
    {
        public StationEquation(double rawStartStation, double rawEndStation, double internalStation)
        {
            InternalEquationStation = internalStation;

            if (rawStartStation > rawEndStation)
            {
                IsOverLength = true;
                PlainStartStation = rawEndStation;
                PlainEndStation = rawStartStation;
            }
            else // RawEndStation >= RawStartStation
            {
                IsOverLength = false;
                PlainStartStation = rawStartStation;
                PlainEndStation = rawEndStation;
            }
        }

        public bool IsOverLength { get; }

        /// <summary>
        /// For an overlength region the internal span reaches |Delta| on each side of the equation
        /// point; for a gap, start and end coincide. Example: raw stations 120 then 100 with
        /// internal station 500 give plain 100..120, Delta -20 and an internal span of 480..520.
        /// </summary>
        public double InternalStartStation
        {
            get { return IsOverLength ? (InternalEquationStation - Math.Abs(Delta)) : InternalEquationStation; }
        }

        public double InternalEquationStation { get; }

        public double InternalEndStation
        {
            get { return IsOverLength ? (InternalEquationStation + Math.Abs(Delta)) : InternalEquationStation; }
        }

        /// <summary>
        /// Positive for forward gaps and negative for overlength regions.
        /// </summary>
        public double Delta
        {
            get { return IsOverLength ? (PlainStartStation - PlainEndStation) : (PlainEndStation - PlainStartStation); }
        }

        /// <summary>
        /// For an overlength region the start is shown in overlength notation, while
        /// EquationStation is always plain.
        /// </summary>
        public Station StartStation
        {
            get { return IsOverLength ? new Station(PlainStartStation).ToOverlengthNotation() : new Station(PlainStartStation); }
        }

        public Station EquationStation
        {
            get { return new Station(PlainStartStation); }
        }

        public Station EndStation
        {
            get { return new Station(PlainEndStation); }
        }

        public double PlainStartStation { get; }

        public double PlainEndStation { get; }

        public bool Contains(double globalStation)
        {
            // Half-open: the plain start is included and the plain end is excluded.
            return PlainStartStation <= globalStation && globalStation < PlainEndStation;
        }

        public bool Contains(Station globalStation)
        {
            return Contains(globalStation.Value);
        }

        /// <summary>
        /// Returns the formatted start and end. For an overlength region, a temporary line along
        /// the x-axis is built whose equations reproduce this region, so the start station can be
        /// formatted in overlength notation against it. Example: plain 100..120 gives global
        /// stations 79, 101 and 130 with offsets 0, 21 and 0.
        /// </summary>
        public (string, string) ToString(GlobalStationFormat fmt, Units.UnitDisplayStyle style, IFormatProvider provider, bool appendUnitSymbol = false)
        {
            string start, end;

            if (!IsOverLength)
            {
                var s1 = new Station(PlainStartStation);
                var s2 = new Station(PlainEndStation);

                start = s1.Format(fmt, style, provider, appendUnitSymbol);
                end = s2.Format(fmt, style, provider, appendUnitSymbol);
            }
            else
            {
                double abs = Math.Abs(Delta);
                double[] globalStations = { PlainStartStation - abs - 1.0, PlainStartStation + 1.0, PlainEndStation + 10.0 };
                double[] stationOffsets = { 0, abs + 1.0, 0 };

                var chainageLine = new ChainageLine(new[] { new Point3D(InternalStartStation, 0, 0), new Point3D(InternalEndStation, 0, 0) }, globalStations, stationOffsets);

                var s1 = new Station(PlainEndStation, true, chainageLine);
                var s2 = new Station(PlainStartStation);

                start = s1.Format(fmt, style, provider, appendUnitSymbol);
                end = s2.Format(fmt, style, provider, appendUnitSymbol);
            }

            return (start, end);
        }

        public override string ToString()
        {
            var fi = System.Globalization.NumberFormatInfo.InvariantInfo;

            if (!IsOverLength)
            {
                // Example: "100.0 forward+20.0 to 120.0 (gap)". The overlength form, shown below,
                // yields "120.0 back-20.0 to 100.0 (ambiguous overlength)".
                return string.Format(fi, "{0:0.0##} forward{1:+0.0##;-0.0##} to {2:0.0##} (gap)", PlainStartStation, Delta, PlainEndStation);
            }

            return string.Format(fi, "{0:0.0##} back{1:+0.0##;-0.0##} to {2:0.0##} (ambiguous overlength)", PlainEndStation, Delta, PlainStartStation);
        }
    }
}
