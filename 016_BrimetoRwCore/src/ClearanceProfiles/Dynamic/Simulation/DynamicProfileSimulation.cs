/*
 * Sweeps a wagon composition along a track section in fixed steps and records where each clearance
 * profile point lands relative to the track centre. For every wagon, the points are carried at the
 * rear connection, the critical middle and the front connection. At each step Simulate first
 * positions the wagons, then runs one SimulationTask per wagon and reference point in parallel.
 * Each task appends one array of projected points to its own bin list. After the sweep the bins
 * become per-vertex interpolators over chainage, a point selection strategy picks one displaced
 * point per vertex and sample, and the result is returned as a chainage-indexed vertex
 * interpolation plus ExtendedBounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.PointSelection;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Projections;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Simulation
{
    public class DynamicProfileSimulation
        {
            /// <summary>
            /// Spacing in metres both between simulated wagon positions and between output samples;
            /// for example begin 0 and end 10 give 10 / 0.25 + 1 = 41 samples.
            /// </summary>
            public const double StepSize = 0.25d;
            public const double ProjectionPrecision = 0.001d;
            /// <summary>
            /// Indexes into each wagon's three bins, in the same rear, middle, front order that
            /// EnumerateSimulationTasks yields tasks.
            /// </summary>
            private const int IndexRear = 0;
            private const int IndexMid = 1;
            private const int IndexFront = 2;
            private readonly LocalTrackProjection _projector;
            /// <summary>
            /// Indexed as _bins[wagon][rear/mid/front]; each list gets one array per simulation
            /// step in which the wagon was included, and each array is indexed by clearance profile
            /// point, so _bins[w][b][k][dim] is vertex dim at step k.
            /// </summary>
            private readonly List<DynamicProfileSimulationPoint[]>[][] _bins;
            private readonly IPointSelectionStrategyFactory _pointSelectionStrategyFactory;
            public DynamicProfileSimulation(
                LocalBSplineTrack track,
                WagonComposition wagonComposition,
                IClearanceProfile clearanceProfile,
                IPointSelectionStrategyFactory pointSelectionStrategyFactory = null)
            {
                Track = track ?? throw new ArgumentNullException(nameof(track));
                WagonComposition = wagonComposition ?? throw new ArgumentNullException(nameof(wagonComposition));
                ClearanceProfile = clearanceProfile ?? throw new ArgumentNullException(nameof(clearanceProfile));
                if (!wagonComposition.IsValid)
                {
                    throw new ArgumentException("composition is not valid");
                }

                // Only non-arc segments are accepted, because the simulation carries nothing but
                // the profile's point list.
                if (clearanceProfile.GetStaticSegments().Any(a => a.SegmentType == SegmentType.Arc2D))
                {
                    throw new NotSupportedException("Arcs are not supported, yet");
                }

                // Without an explicit factory, a default one built from the static profile points
                // chooses which simulated point represents each vertex.
                _pointSelectionStrategyFactory = pointSelectionStrategyFactory ??
                                                 new DefaultPointSelectionStrategyFactory(clearanceProfile.Points);
                _projector = new LocalTrackProjection(track, ProjectionPrecision);
                var wagonCount = wagonComposition.Wagons.Length;
                // One bin triple per wagon, in the same order as WagonComposition.Wagons, so a
                // wagon's array index doubles as its bin index.
                _bins = new List<DynamicProfileSimulationPoint[]>[wagonCount][];
                var sampleCount = (int) ((track.LocalEndStation - track.LocalBeginStation) / StepSize) + 1; // guess of the maximum number of points
                for (var i = 0; i < wagonCount; i++)
                {
                    // simulate rear, middle and front connection point per wagon:
                    _bins[i] = new[]
                        {
                            new List<DynamicProfileSimulationPoint[]>(sampleCount),
                            new List<DynamicProfileSimulationPoint[]>(sampleCount),
                            new List<DynamicProfileSimulationPoint[]>(sampleCount)
                        };
                }
            }

            public LocalBSplineTrack Track { get; }
            public WagonComposition WagonComposition { get; }
            public IClearanceProfile ClearanceProfile { get; }
            // @formatter:off
            public Bounds2D Bounds => ClearanceProfile.Bounds;
            /// <summary>
            /// Set only when Simulate runs to completion; a cancelled run returns null and leaves
            /// any earlier value in place.
            /// </summary>
            public Bounds2D ExtendedBounds { get; private set; }
            // @formatter:on
            public LinearVerticesInterpolation Simulate(
                double localBeginChainage,
                double localEndChainage,
                IProgress<int> progressCallback,
                CancellationToken ct)
            {
                // The sweep covers the range returned by the composition, while the output samples
                // span the requested begin and end chainages.
                var (simStart, simEnd) = WagonComposition.GetSimulationRange(Track, localBeginChainage, localEndChainage);
                var simLength = simEnd - simStart;
                // A simulated range shorter than 1 m is rejected before any wagon is moved.
                if (simLength < 1)
                {
                    throw new ArgumentOutOfRangeException(nameof(simLength), $"simulated length only {simLength:F3}m");
                }

                foreach (var wagonBins in _bins)
                {
                    foreach (var bin in wagonBins)
                    {
                        bin.Clear();
                    }
                }

                // Starting at -1 makes the first step report 0; after that a report is sent only
                // when the integer percentage rises. For example, with simLength 40 the step at
                // simStart + 10.25 reports 25.
                var lastReportedProgress = -1;
                for (var localChainage = simStart; localChainage <= simEnd; localChainage += StepSize)
                {
                    // Cancellation is checked once per step, so a step that has started always
                    // completes all of its tasks.
                    if (ct.IsCancellationRequested)
                    {
                        return null;
                    }

                    var progress = (int) (100d * (localChainage - simStart) / simLength);
                    if (progress > lastReportedProgress)
                    {
                        lastReportedProgress = progress;
                        progressCallback.Report(lastReportedProgress);
                    }

                    // might not be the most efficient way - passing step sizes in order would be better
                    WagonComposition.SetWagonsToSimulationChainage(localChainage, Track);

                    // The wagons are positioned before this call because EnumerateSimulationTasks
                    // is lazy and reads wagon positions and directions while the loop pulls tasks.
                    // Within one step each task appends to a different bin list, and ForEach
                    // returns before the next step moves the wagons.
                    Parallel.ForEach(EnumerateSimulationTasks(), t => t.Process());
                }

                // A cancellation that arrives during the last step still discards the data and
                // returns null instead of merging.
                if (ct.IsCancellationRequested)
                {
                    return null;
                }

                var result = MergeSimulationDataIntoMasterInterpolator(localBeginChainage, localEndChainage);
                // 100 is reported only after the merge, so observers never see completion before
                // the result exists.
                progressCallback.Report(100);
                return result;
            }

            /// <summary>
            /// Yields three tasks per included wagon. A wagon whose status is Exclude at this
            /// chainage adds nothing for this step, so different bins can hold different numbers of
            /// arrays.
            /// </summary>
            private IEnumerable<SimulationTask> EnumerateSimulationTasks()
            {
                var wagons = WagonComposition.Wagons;
                var status = WagonComposition.Status;
                for (var i = 0; i < wagons.Length; i++)
                {
                    if (status[i] == WagonStatus.Exclude)
                    {
                        continue;
                    }

                    var wagon = wagons[i];
                    var vri = wagon.DirectionRight;
                    var vup = wagon.DirectionUp;
                    // The middle reference point depends on the wagon type and is shared with
                    // ThrowSimulation.
                    var midConnectionPoint = ThrowSimulation.GetCriticalMidPoint(wagon);
                    var bins = _bins[i];
                    // ReSharper disable once CoVariantArrayConversion
                    yield return new SimulationTask(ClearanceProfile.Points, wagon.RearConnectionPoint, vri, vup, _projector, bins[IndexRear]);
                    // ReSharper disable once CoVariantArrayConversion
                    yield return new SimulationTask(ClearanceProfile.Points, midConnectionPoint, vri, vup, _projector, bins[IndexMid]);
                    // ReSharper disable once CoVariantArrayConversion
                    yield return new SimulationTask(ClearanceProfile.Points, wagon.FrontConnectionPoint, vri, vup, _projector, bins[IndexFront]);
                }
            }

            /// <summary>
            /// Produces one output sample per StepSize from the requested begin chainage. For each
            /// profile vertex it evaluates every bin's interpolator at that chainage and lets the
            /// selection strategy reduce those candidates to a single displaced point.
            /// </summary>
            private LinearVerticesInterpolation MergeSimulationDataIntoMasterInterpolator(
                double localBeginChainage,
                double localEndChainage)
            {
                // Ceiling makes the last sample reach or pass the end: a length of 10.1 gives
                // ceil(40.4) + 1 = 42 samples, the last one at begin + 10.25.
                var sampleCount = (int) Math.Ceiling((localEndChainage - localBeginChainage) / StepSize) + 1;
                var chainages = new double[sampleCount];
                var allPoints = ClearanceProfile.Points.Select(s => new Point2D(s)).ToArray();
                // The lowest static Y is the floor that selected points are clamped to.
                var minimumPoint = allPoints.Min(m => m.Y);
                var vertexCount = allPoints.Length;
                var displacements = new Point2D[sampleCount][];
                for (var i = 0; i < sampleCount; i++)
                {
                    var chainage = localBeginChainage + i * StepSize;
                    chainages[i] = chainage;
                    displacements[i] = new Point2D[vertexCount];
                }

                for (var dim = 0; dim < vertexCount; dim++)
                {
                    // Interpolators are rebuilt for every vertex because each one is built from
                    // only that vertex's simulated samples.
                    var interpolators = CreateInterpolators(dim);
                    var pointSelectionStrategy = _pointSelectionStrategyFactory.Create(dim);
                    for (var i = 0; i < sampleCount; i++)
                    {
                        var chainage = chainages[i];
                        // Lazy sequence with one candidate per bin, evaluated when the strategy
                        // enumerates it.
                        var actualProfilesForCrs = interpolators.Select(s => new Point2D(s.Evaluate(chainage)));
                        var d = pointSelectionStrategy.Select(actualProfilesForCrs, allPoints[dim]);
                        // Points below the static profile's lowest Y are lifted onto it while
                        // keeping their X; for example, with a minimum of 0.0, the point (1.2,
                        // -0.02) becomes (1.2, 0.0).
                        displacements[i][dim] = d.Y < minimumPoint ? new Point2D(d.X, minimumPoint) : d;
                    }
                }

                // The static bounds are grown to include every displaced vertex at every sample.
                ExtendedBounds = Bounds.Including(displacements.SelectMany(s => s));
                return new LinearVerticesInterpolation(chainages, displacements);
            }

            /// <summary>
            /// After flattening, bins holds three entries per wagon (rear, middle, front), so the
            /// loop counter steps through every bin rather than every wagon.
            /// </summary>
            private IInterpolation[] CreateInterpolators(int dim)
            {
                // ReSharper disable once CoVariantArrayConversion
                var bins = _bins.SelectMany(s => s).ToArray();
                var wagonCount = bins.Length;
                var interpolators = new IInterpolation[wagonCount];
                for (var wagonNo = 0; wagonNo < wagonCount; wagonNo++)
                {
                    // Undefined projections are dropped. The chainages kept are the projected
                    // track chainages of the points, not the step chainages.
                    var relevant = bins[wagonNo]
                        .Select(s => s[dim])
                        .Where(w => !w.IsUndefined);
                    var chainages = new List<double>();
                    var points = new List<double[]>();
                    foreach (var ns in relevant)
                    {
                        chainages.Add(ns.LocalChainage);
                        points.Add(ns.ProfilePoint.ToArray());
                    }

                    // Repeating the first and last values 1 m beyond each end keeps evaluation
                    // constant just outside the sampled range. This needs at least one defined
                    // sample; with none, chainages[0] throws.
                    chainages.Insert(0, chainages[0] - 1);
                    points.Insert(0, points[0]);
                    chainages.Add(chainages[chainages.Count - 1] + 1);
                    points.Add(points[points.Count - 1]);
                    interpolators[wagonNo] = new LinearInterpolation(chainages.ToArray(), points.ToArray());
                }

                return interpolators;
            }

            /// <summary>
            /// Work item for one reference point at one step: it places every profile point in the
            /// wagon's cross-section at that point, projects it onto the track, and appends the
            /// results as one array.
            /// </summary>
            private sealed class SimulationTask
            {
                private readonly double[][] _points;
                private readonly Point3D _basePoint;
                private readonly Vector3D _wagonRight;
                private readonly Vector3D _wagonUp;
                private readonly LocalTrackProjection _projector;
                private readonly List<DynamicProfileSimulationPoint[]> _bin;
                public SimulationTask(
                    double[][] points,
                    Point3D basePoint,
                    Vector3D wagonRight,
                    Vector3D wagonUp,
                    LocalTrackProjection projector,
                    List<DynamicProfileSimulationPoint[]> bin)
                {
                    _points = points;
                    _basePoint = basePoint;
                    _wagonRight = wagonRight;
                    _wagonUp = wagonUp;
                    _projector = projector;
                    _bin = bin;
                }

                public void Process()
                {
                    var points = _points;
                    var pointCountPerProfile = points.Length;
                    var simulatedPoints = new DynamicProfileSimulationPoint[pointCountPerProfile];
                    for (var dim = 0; dim < pointCountPerProfile; dim++)
                    {
                        var point = points[dim];
                        // The profile X runs along the wagon's right direction and Y along its up
                        // direction, starting from the 3D reference point.
                        var shiftedPoint = _basePoint + point[0] * _wagonRight + point[1] * _wagonUp;
                        var projection = _projector.ProjectAndExtrapolate(shiftedPoint, true);
                        simulatedPoints[dim] = new DynamicProfileSimulationPoint(projection);
                    }
                    // One array per call, with index dim matching the clearance profile point
                    // order that the merge relies on.
                    _bin.Add(simulatedPoints);
                }
            }
        }
}
