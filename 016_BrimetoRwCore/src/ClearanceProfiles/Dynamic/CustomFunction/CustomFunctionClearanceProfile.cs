/*
 * Builds a clearance profile whose polygon varies along the track by calling a supplied shape
 * function. Called with null track and info, the function gives the base polygon; called with a
 * track evaluation, it gives the widened polygon at that station. Create samples it at stations
 * from one of two rasterizations, while CreateSimple samples once and uses that polygon over the
 * whole local track. Both feed a LinearVerticesInterpolation. Every query then interpolates the
 * polygon at a local chainage, with the overall Bounds as a quick reject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.CustomFunction
{
    public class CustomFunctionClearanceProfile : IDynamicClearanceProfile
    {
        /// <summary>
        /// The largest spacing between sampled stations in both rasterizations. Smaller values mean
        /// more function calls in Create.
        /// </summary>
        public const double InterpolationStepSize = 0.25;

        /// <summary>
        /// Bounds of the unwidened base polygon. GetThrow measures how far the interpolated polygon
        /// reaches beyond them.
        /// </summary>
        private readonly Bounds2D _baseBounds;
        private readonly LinearVerticesInterpolation _pointsInterpolator;

        /// <summary>
        /// Calls the function twice: once with nulls for the base shape, once with trackInfo for a
        /// single widened shape. That shape is stored at both local ends, so every chainage between
        /// gets the same polygon. Bounds here is only that widened polygon's box, not merged with
        /// the base box.
        /// </summary>
        public static CustomFunctionClearanceProfile CreateSimple(string filename, string name, Func<BSplineTrack, ITrackInfo, Point2D[]> function, BSplineTrack track, ITrackInfo trackInfo)
        {
            if (track == null || trackInfo == null || function == null) throw new ArgumentNullException();
            // The function must accept a null track and info and return the base shape.
            var basePoints = function.Invoke(null, null);
            var baseBounds = new Bounds2D(basePoints);
            var extendedPoints = function.Invoke(track, trackInfo);
            var maxBounds = new Bounds2D(extendedPoints);
            var domains = new[] { track.LocalTrack.LocalBeginStation, track.LocalTrack.LocalEndStation };
            var outputs = new[] { extendedPoints, extendedPoints };
            var interpolator = new LinearVerticesInterpolation(domains, outputs);
            return new CustomFunctionClearanceProfile(basePoints, interpolator, baseBounds, maxBounds, filename, name);
        }

        /// <summary>
        /// Samples the function at each rasterized station and grows maxBounds from the base
        /// bounds, so the result always covers the base polygon. Progress is reported as 100*i/n,
        /// from 0 up to below 100: with n 400 the last report is 99.
        /// </summary>
        public static CustomFunctionClearanceProfile Create(string filename, string name, Func<BSplineTrack, ITrackInfo, Point2D[]> function, BSplineTrack track, IProgress<int> progressCallback, CancellationToken ct)
        {
            if (track == null || progressCallback == null) throw new ArgumentNullException();
            var basePoints = function.Invoke(null, null);
            // Uses element-aware stations when the track has horizontal elements, otherwise evenly
            // spaced ones.
            var domains = track.Metadata.HorizontalElements.Any() ? CreateDesignElementRasterization(track) : CreateUniformRasterization(track);
            var n = domains.Length;
            var outputs = new Point2D[n][];
            // Seeding with the first base point gives exactly the base polygon's box. An empty
            // base array throws IndexOutOfRangeException here.
            var baseBounds = MaxBounds(basePoints[0], basePoints[0], basePoints);
            var maxBounds = new Bounds2D(baseBounds.MinX, baseBounds.MinY, baseBounds.MaxX, baseBounds.MaxY);
            for (var i = 0; i < n; i++)
            {
                // Checked before each sample, so cancellation returns null rather than a partial
                // profile, and callers must handle null.
                if (ct.IsCancellationRequested) return null;
                var localTrackInfo = track.EvaluateAtLocalStation(domains[i]);
                outputs[i] = function.Invoke(track, localTrackInfo);
                maxBounds = MaxBounds(maxBounds.Min, maxBounds.Max, outputs[i]);
                progressCallback.Report(100 * i / n);
            }

            var interpolator = new LinearVerticesInterpolation(domains, outputs);

            return new CustomFunctionClearanceProfile(basePoints, interpolator, baseBounds, maxBounds, filename, name);
        }

        /// <summary>
        /// Splits the local track into the fewest equal steps no longer than InterpolationStepSize,
        /// with both ends included. Example: length 1.1 gives ceil(4.4)+1 = 6 stations, 0.22 apart.
        /// </summary>
        private static double[] CreateUniformRasterization(BSplineTrack track)
        {
            var localBegin = track.LocalBeginStation;
            var localEnd = track.LocalEndStation;
            var totalLen = localEnd - localBegin;
            var n = (int)Math.Ceiling(totalLen / InterpolationStepSize) + 1;
            var localStationStep = totalLen / (n - 1);
            var localStations = new double[n];
            for (var i = 0; i < n; i++) localStations[i] = localBegin + i * localStationStep;
            return localStations;
        }

        /// <summary>
        /// Steps uniformly inside each horizontal element and also places stations half a
        /// millimetre inside each element's start and end. Elements are taken in order: those
        /// ending before the current position are skipped, and the loop stops at the first one
        /// starting at or past the track end.
        /// </summary>
        private static double[] CreateDesignElementRasterization(BSplineTrack track)
        {
            var localBegin = track.LocalBeginStation;
            var localEnd = track.LocalEndStation;
            var len = localEnd - localBegin;
            const double step = InterpolationStepSize;
            var list = new List<double>((int)(len / step));
            var localChainage = localBegin;
            list.Add(localChainage);
            foreach (var horzElem in track.Metadata.HorizontalElements)
            {
                if (horzElem.Length <= 0.002) continue; // only 2 millimeters long - skip
                if (horzElem.LocalEndChainage - 0.0015 <= localChainage) continue; // the track can start after the BEG and END of this element (or within 1.5 mm of its END)
                if (horzElem.LocalStartChainage >= localEnd) break; // the track can also end BEFORE this element
                var localStart = horzElem.LocalStartChainage + 0.0005; // half a millimeter after the beginning of this element
                var localEndLarger = Math.Min(horzElem.LocalEndChainage - 0.0005, localEnd); // half a millimeter before the end of this element, don't take into account elements after the end of the track
                if (localChainage < horzElem.LocalStartChainage)
                {
                    // add the beginning of the current element, since the track begins before in a NON-uniform manner
                    list.Add(localStart);
                    localChainage = localStart;
                }

                // fill all samples after where we left (if we haven't reach the end of this element)
                localChainage = FillUntil(list, localChainage, localEndLarger);

                // add the end of this element, since we did not sampled it uniformly (or we have done with this element)
                if (localEndLarger - localChainage > 0.001)
                {
                    // The element end is more than 1 mm past the last sample, so it becomes a
                    // station of its own.
                    list.Add(localEndLarger);
                }
                else
                {
                    // Otherwise the last sample moves onto the end instead of adding a near
                    // duplicate. Example: last sample 12.25 and end 12.2504 differ by 0.0004, so
                    // 12.25 becomes 12.2504.
                    list[list.Count - 1] = localEndLarger;
                }

                localChainage = localEndLarger;
            }

            // After the last element, fills evenly to 1 mm short of the track end and then adds
            // the end itself, so the final station is exactly localEnd.
            if (localChainage < localEnd)
            {
                FillUntil(list, localChainage, localEnd - 0.001);
                list.Add(localEnd);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Appends stations one step apart while the next one stays strictly below localEnd, and
        /// returns the last value reached. Example: last 0 and end 0.6 add 0.25 and 0.5 and return
        /// 0.5. If nothing fits, last comes back unchanged.
        /// </summary>
        private static double FillUntil(List<double> xs, double last, double localEnd)
        {
            while (last + InterpolationStepSize < localEnd)
            {
                last += InterpolationStepSize;
                xs.Add(last);
            }
            return last;
        }

        /// <summary>
        /// Grows the box given by min and max until it covers every point. Passing one array point
        /// as both min and max yields that array's own bounds.
        /// </summary>
        private static Bounds2D MaxBounds(Point2D min, Point2D max, Point2D[] points)
        {
            var minX = min.X;
            var minY = min.Y;
            var maxX = max.X;
            var maxY = max.Y;
            foreach (var p in points)
            {
                minX = Math.Min(minX, p.X);
                minY = Math.Min(minY, p.Y);
                maxX = Math.Max(maxX, p.X);
                maxY = Math.Max(maxY, p.Y);
            }
            return new Bounds2D(minX, minY, maxX, maxY);
        }

        private CustomFunctionClearanceProfile(Point2D[] basePoints, LinearVerticesInterpolation pointsInterpolator, Bounds2D baseBounds, Bounds2D maxBounds, string filename, string name)
        {
            _pointsInterpolator = pointsInterpolator ?? throw new ArgumentNullException();
            Points = basePoints.Select(s => s.ToArray()).ToArray();
            _baseBounds = baseBounds;
            Bounds = maxBounds;
            Filename = filename;
            Name = name;
            // A fixed straight-line profile of the base polygon that does not depend on chainage.
            InnerClearanceProfile = StraightLinesClearanceProfile.Create(filename, Points);
            TotalWindingNumber = ClearanceProfileBase.PolygonTotalWindingNumber(Points);
        }

        public IClearanceProfile InnerClearanceProfile { get; }

        public double[][] Points { get; }

        public double[][] Linearized => Points;

        /// <summary>
        /// Used by IsPointInside to reject points cheaply before any interpolation is done.
        /// </summary>
        public Bounds2D Bounds { get; }

        public string Filename { get; }

        public string Name { get; }

        public int TotalWindingNumber { get; }

        /// <summary>
        /// Any non-zero winding number counts as inside, so a region the polygon wraps twice is
        /// still inside.
        /// </summary>
        public bool IsPointInside(double x, double y, double localChainage)
        {
            if (Bounds.DoesNotContain(x, y)) return false;
            var polygon = _pointsInterpolator.InterpolateVertices(localChainage);
            var windingNumber = ClearanceProfileBase.PolyWind(x, y, polygon);
            return windingNumber != 0;
        }

        /// <summary>
        /// The box spans from to to using the widest bounds over all chainages, grown by tolerance
        /// on every side.
        /// </summary>
        public OrientedBoundingBox3D ComputeOientedBoundingBoxAlongTrack(BSplineTrack track, ILocalTrackInfo from, ILocalTrackInfo to, double tolerance)
        {
            if (tolerance < 0.0) throw new ArgumentOutOfRangeException($"given tolerance {tolerance} is negative");
            var bounds = Bounds.GetExtended(tolerance);
            return OrientedBoundingBox3D.Create(track, from, to, bounds);
        }

        public double ComputeDistanceToProfile(double x, double y, double localChainage)
        {
            var linearizedProfile = _pointsInterpolator.InterpolateVertices(localChainage);
            return ClearanceProfileBase.DistanceToProfile(x, y, linearizedProfile, out var _);
        }

        /// <summary>
        /// Edges of the base polygon, the same at every chainage.
        /// </summary>
        public IEnumerable<ISegment2D> GetStaticSegments()
        {
            return ConvertToLineSegments(Points);
        }

        public double[][] GetLinearizedProfileForRendering(double localChainage)
        {
            return _pointsInterpolator.InterpolateVertices(localChainage);
        }

        public IEnumerable<ISegment2D> GetDynamicSegments(double localChainage)
        {
            return ConvertToLineSegments(_pointsInterpolator.InterpolateVertices(localChainage));
        }

        /// <summary>
        /// Reports how far the interpolated polygon's box extends left (xd), right (xi) and up (yi)
        /// beyond the base box. Each value is clamped at zero, and downward growth is passed as 0.
        /// Example: base X from -1.6 to 1.6 and widened X from -1.65 to 1.7 give xd 0.05 and xi
        /// 0.1.
        /// </summary>
        public DynamicClearanceOffset GetThrow(double localChainage)
        {
            var before = _baseBounds;
            var points = _pointsInterpolator.InterpolatePoints(localChainage);
            var after = MaxBounds(points[0], points[0], points);
            var xd = Math.Max(0.0, before.MinX - after.MinX);
            var xi = Math.Max(0.0, after.MaxX - before.MaxX);
            var yi = Math.Max(0.0, after.MaxY - before.MaxY);
            return new DynamicClearanceOffset(localChainage, xd, xi, yi, 0.0);
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Lazily yields the closed ring of edges, including last to first, and skips zero-length
        /// edges from repeated vertices.
        /// </summary>
        private static IEnumerable<ISegment2D> ConvertToLineSegments(double[][] vertices)
        {
            var n = vertices.Length;
            for (var i = 0; i < n; ++i)
            {
                var p0 = new Point2D(vertices[i]);
                var p1 = new Point2D(vertices[(i + 1) % n]);
                if (p0.SquaredDistance(p1) <= 0.0) continue;
                yield return new LineSegment2D(p0, p1);
            }
        }
    }
}
