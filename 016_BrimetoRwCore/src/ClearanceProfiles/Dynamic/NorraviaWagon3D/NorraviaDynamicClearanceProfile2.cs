/*
 * Builds a dynamic clearance profile by running two simulations of the same wagon parameters along
 * a track stretch and joining their outlines. CreateAsync runs the CreateWagon(true) and
 * CreateWagon(false) variants in parallel and reports their combined progress, while CreateShort
 * runs them one after the other on a short window around one chainage. Merge takes each vertex
 * from the false-variant run when it lies at the profile's highest Y, takes it from the
 * true-variant run otherwise, and widens the bounds as it goes. Both simulations share one
 * per-vertex point-selection factory, which classifies vertices by whether their neighbouring
 * segments lie at or below Kraftraum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.PointSelection;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.PointSelection.Strategies;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Simulation;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.NorraviaWagon3D
{
    /// <summary>
    /// Can only be created through the static factories because the constructor is private; it
    /// holds the merged vertex interpolation and the wagon parameters.
    /// </summary>
    public class NorraviaDynamicClearanceProfile2 : DynamicClearanceProfileBase2
    {
        /// <summary>
        /// Y threshold for the point-selection factory: a segment counts as within it when both of
        /// its endpoints have Y at or below 0.5.
        /// </summary>
        public const double Kraftraum = 0.5;

        public static Task<IDynamicClearanceProfile> CreateAsync(
            BSplineTrack track,
            NorraviaDynamicClearanceParameters wagon,
            IClearanceProfile clearanceProfile,
            IProgress<int> progressCallback,
            CancellationToken ct)
        {
            // Uses the track's whole local span, so the range check in the other overload fails
            // only when the track's begin is not below its end.
            double localStart = track.LocalBeginStation;
            double localEnd = track.LocalEndStation;
            return CreateAsync(track, localStart, localEnd, wagon, clearanceProfile, progressCallback, ct);
        }

        public static async Task<IDynamicClearanceProfile> CreateAsync(
            BSplineTrack track,
            double localStart,
            double localEnd,
            NorraviaDynamicClearanceParameters wagon,
            IClearanceProfile clearanceProfile,
            IProgress<int> progressCallback,
            CancellationToken ct)
        {
            // Requires begin <= start < end <= track end; for example, on a track spanning [0,
            // 100], the range [20, 20] throws because start is not below end.
            if (localStart < track.LocalBeginStation || localStart >= localEnd || localEnd > track.LocalEndStation)
            {
                throw new ArgumentException(
                    string.Format("invalid local chainage range[{0:F3} : {1:F3}] ", localStart, localEnd) +
                    string.Format("for track[{0:F3} : {1:F3}]", track.LocalBeginStation, track.LocalEndStation));
            }

            // One factory instance serves both simulations, and its strategies are indexed like
            // the profile points.
            IPointSelectionStrategyFactory selectionStrategyFactory = GetPointSelectionStrategyFactory(clearanceProfile);

            int progressGsl = 0;
            int progressKl = 0;

            // Each wrapper stores its own latest value and averages it with the other run's latest
            // value, so 60 here with 20 from the other run reports (60 + 20) / 2 = 40, and integer
            // division truncates odd sums. Interlocked reads and writes are used because, when no
            // synchronization context was captured, Progress<int> can run the two handlers at the
            // same time on thread-pool threads.
            IProgress<int> progressWrapperGsl = new Progress<int>(p =>
            {
                Interlocked.Exchange(ref progressGsl, p);
                int other = Interlocked.CompareExchange(ref progressKl, 0, 0);
                progressCallback.Report((p + other) / 2);
            });

            IProgress<int> progressWrapperKl = new Progress<int>(p =>
            {
                int other = Interlocked.CompareExchange(ref progressGsl, 0, 0);
                Interlocked.Exchange(ref progressKl, p);
                progressCallback.Report((other + p) / 2);
            });

            // LongRunning asks for a dedicated thread for each simulation; both runs start before
            // either is awaited, so they overlap.
            Task<LinearVerticesInterpolation> gslTask = Task.Factory.StartNew(() =>
            {
                // A single-wagon composition of the CreateWagon(true) variant; its run supplies
                // every vertex that is not on the profile top.
                var composition = new WagonComposition(new Wagon[] { wagon.CreateWagon(true) }, null);
                var simulation = new DynamicProfileSimulation(track.LocalTrack, composition, clearanceProfile, selectionStrategyFactory);
                return simulation.Simulate(localStart, localEnd, progressWrapperGsl, ct);
            }, TaskCreationOptions.LongRunning);

            Task<LinearVerticesInterpolation> klTask = Task.Factory.StartNew(() =>
            {
                // The CreateWagon(false) variant; Merge takes only the top vertices from its run.
                var composition = new WagonComposition(new Wagon[] { wagon.CreateWagon(false) }, null);
                var simulation = new DynamicProfileSimulation(track.LocalTrack, composition, clearanceProfile, selectionStrategyFactory);
                return simulation.Simulate(localStart, localEnd, progressWrapperKl, ct);
            }, TaskCreationOptions.LongRunning);

            // gslTask is awaited first, so an exception from it surfaces before one from klTask;
            // ConfigureAwait(false) keeps the continuation off the caller's context.
            LinearVerticesInterpolation interpolatorGsl = await gslTask.ConfigureAwait(false);
            LinearVerticesInterpolation interpolatorKl = await klTask.ConfigureAwait(false);

            // Cancellation, or a null result from either run, yields null instead of a profile, so
            // callers must handle a null task result.
            if (ct.IsCancellationRequested || interpolatorGsl == null || interpolatorKl == null)
            {
                return null;
            }

            Bounds2D extendedBounds;
            LinearVerticesInterpolation merged = Merge(interpolatorGsl, interpolatorKl, clearanceProfile, out extendedBounds);
            return new NorraviaDynamicClearanceProfile2(clearanceProfile, wagon, merged, extendedBounds, wagon.Filename, wagon.Name);
        }

        public static IDynamicClearanceProfile CreateShort(
            BSplineTrack track,
            double localChainage,
            NorraviaDynamicClearanceParameters wagon,
            IClearanceProfile clearanceProfile)
        {
            // Takes a window of 0.25 on each side, clamped to the track: on [0, 100], chainage 10
            // gives [9.75, 10.25] and chainage 0.1 gives [0, 0.35], while chainage 200 gives
            // [199.75, 100], which the check below rejects.
            double localStart = Math.Max(localChainage - 0.25, track.LocalBeginStation);
            double localEnd = Math.Min(localChainage + 0.25, track.LocalEndStation);

            if (localStart < track.LocalBeginStation || localStart >= localEnd || localEnd > track.LocalEndStation)
            {
                throw new ArgumentException(
                    string.Format("invalid local chainage range[{0:F3} : {1:F3}] ", localStart, localEnd) +
                    string.Format("for track[{0:F3} : {1:F3}]", track.LocalBeginStation, track.LocalEndStation));
            }

            // This Progress<int> has no handler, so the simulations' reports are discarded, and
            // passing CancellationToken.None means the runs cannot be cancelled.
            IProgress<int> progress = new Progress<int>();
            IPointSelectionStrategyFactory selectionStrategyFactory = GetPointSelectionStrategyFactory(clearanceProfile);

            // Runs the two variants one after the other on the calling thread and reuses the
            // composition variable for the second run.
            var composition = new WagonComposition(new Wagon[] { wagon.CreateWagon(true) }, null);
            var simulationGsl = new DynamicProfileSimulation(track.LocalTrack, composition, clearanceProfile, selectionStrategyFactory);
            LinearVerticesInterpolation interpolatorGsl = simulationGsl.Simulate(localStart, localEnd, progress, CancellationToken.None);

            composition = new WagonComposition(new Wagon[] { wagon.CreateWagon(false) }, null);
            var simulationKl = new DynamicProfileSimulation(track.LocalTrack, composition, clearanceProfile, selectionStrategyFactory);
            LinearVerticesInterpolation interpolatorKl = simulationKl.Simulate(localStart, localEnd, progress, CancellationToken.None);

            Bounds2D extendedBounds;
            LinearVerticesInterpolation merged = Merge(interpolatorGsl, interpolatorKl, clearanceProfile, out extendedBounds);
            return new NorraviaDynamicClearanceProfile2(clearanceProfile, wagon, merged, extendedBounds, wagon.Filename, wagon.Name);
        }

        public static IPointSelectionStrategyFactory GetPointSelectionStrategyFactory(IClearanceProfile clearanceProfile)
        {
            return new NorraviaPointSelectionStrategyFactory(clearanceProfile.Points);
        }

        /// <summary>
        /// Keeps only those chainages of the true-variant run that fall inside the false-variant
        /// run's [MinX, MaxX], so the second run is never asked to interpolate outside its range.
        /// Each interpolated vertex array is indexed one-to-one with the profile points.
        /// </summary>
        private static LinearVerticesInterpolation Merge(
            LinearVerticesInterpolation simGsl,
            LinearVerticesInterpolation simKl,
            IClearanceProfile clearanceProfile,
            out Bounds2D extended)
        {
            Point2D[] basePoints = clearanceProfile.Points.Select(p => new Point2D(p)).ToArray();
            int pointCount = basePoints.Length;
            bool[] isTop = FindTopIndices(basePoints);

            var chainages = new List<double>(simGsl.NumDataPoints);
            var vertices = new List<Point2D[]>(simGsl.NumDataPoints);
            // Bounds start from the static profile and only grow as merged vertices are included.
            extended = clearanceProfile.Bounds;

            foreach (double x in simGsl.EnumerateXs())
            {
                if (x < simKl.MinX || x > simKl.MaxX)
                {
                    continue;
                }

                Point2D[] gslPoints = simGsl.InterpolatePoints(x);
                Point2D[] klPoints = simKl.InterpolatePoints(x);
                var mergedPoints = new Point2D[pointCount];
                for (int i = 0; i < pointCount; i++)
                {
                    // For example, with top flags [false, true, true, false], vertices 1 and 2
                    // come from the false-variant run and vertices 0 and 3 from the true-variant
                    // run.
                    mergedPoints[i] = isTop[i] ? klPoints[i] : gslPoints[i];
                }

                extended = extended.Including(mergedPoints);
                chainages.Add(x);
                vertices.Add(mergedPoints);
            }

            return new LinearVerticesInterpolation(chainages.ToArray(), vertices.ToArray());
        }

        /// <summary>
        /// Marks every point whose Y equals the maximum, so ties all count: Y values [0, 3.5, 4.2,
        /// 4.2, 3.5] mark indices 2 and 3. An empty profile makes Max throw
        /// InvalidOperationException.
        /// </summary>
        private static bool[] FindTopIndices(Point2D[] basePoints)
        {
            int count = basePoints.Length;
            double maxY = basePoints.Max(p => p.Y);
            var isTop = new bool[count];
            for (int i = 0; i < count; i++)
            {
                isTop[i] = basePoints[i].Y >= maxY;
            }
            return isTop;
        }

        private NorraviaDynamicClearanceProfile2(
            IClearanceProfile clearanceProfile,
            NorraviaDynamicClearanceParameters parameters,
            LinearVerticesInterpolation pointsInterpolator,
            Bounds2D extendedBounds,
            string filename,
            string name)
            : base(clearanceProfile, pointsInterpolator, extendedBounds, filename, name)
        {
            Parameters = parameters;
        }

        public NorraviaDynamicClearanceParameters Parameters { get; }
    }

    /// <summary>
    /// Classifies each profile vertex once, in the constructor, as None, PartialLeft, PartialRight
    /// or Complete; Create then maps that code to a strategy for the vertex index.
    /// </summary>
    internal class NorraviaPointSelectionStrategyFactory : DefaultPointSelectionStrategyFactory
    {
        private const char None = ' ';
        private const char PartialLeft = 'L';
        private const char PartialRight = 'R';
        private const char Complete = 'K';

        /// <summary>
        /// Holds one code per profile point, indexed like the points array.
        /// </summary>
        private readonly char[] _kraftraum;

        public NorraviaPointSelectionStrategyFactory(double[][] profilePoints)
            : base(profilePoints)
        {
            int count = profilePoints.Length;
            _kraftraum = new char[count];
            for (int i = 0; i < count; i++)
            {
                Point2D previous, current, next;
                GetPoints(i, out previous, out current, out next);

                // The neighbours come from the base class's GetPoints; a segment is inside when
                // both of its endpoints have Y at or below Kraftraum. For example, previous Y 0.0,
                // current Y 0.3 and next Y 0.8 make only the previous segment inside, so the
                // vertex is partial.
                bool previousSegmentInside = previous.Y <= NorraviaDynamicClearanceProfile2.Kraftraum && current.Y <= NorraviaDynamicClearanceProfile2.Kraftraum;
                bool nextSegmentInside = current.Y <= NorraviaDynamicClearanceProfile2.Kraftraum && next.Y <= NorraviaDynamicClearanceProfile2.Kraftraum;

                if (previousSegmentInside & nextSegmentInside)
                {
                    _kraftraum[i] = Complete;
                }
                else if (previousSegmentInside | nextSegmentInside)
                {
                    // Partial vertices are split by the side of X = 0: X of -0.7 gives
                    // PartialLeft, while X of exactly 0 falls to PartialRight.
                    _kraftraum[i] = current.X < 0d ? PartialLeft : PartialRight;
                }
                else
                {
                    _kraftraum[i] = None;
                }
            }
        }

        public override IPointSelectionStrategy Create(int index)
        {
            switch (_kraftraum[index])
            {
                case None:
                    // A vertex with no adjacent segment at or below Kraftraum keeps the base
                    // factory's strategy.
                    return base.Create(index);
                case PartialLeft:
                    return new SelectMinXBaseYStrategy();
                case PartialRight:
                    return new SelectMaxXBaseYStrategy();
                case Complete:
                    return new SelectBasePointStrategy();
                default:
                    throw new InvalidOperationException(string.Format("[{0}]={1}", index, _kraftraum[index]));
            }
        }
    }
}
