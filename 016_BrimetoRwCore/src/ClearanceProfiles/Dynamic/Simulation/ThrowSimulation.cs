/*
 * Measures how far the corners of a clearance rectangle swing past that rectangle while a wagon
 * composition moves along the track in fixed steps. At each step, every included wagon's rear,
 * critical middle and front reference points carry the four corners of Bounds. The corners are
 * projected onto the track, and the overhang beyond each side is stored in that reference point's
 * bin. After the sweep, each bin is turned into four side interpolators. The merge takes the
 * largest throw per side over all bins at each output chainage, giving an interpolation of four
 * throws and ExtendedBounds grown by the largest throw per side.
 */
using System;
using System.Linq;
using System.Threading;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Projections;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Wagon = Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model.Wagon;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Simulation
{
    public sealed class ThrowSimulation
        {
            /// <summary>
            /// Metres between simulated wagon positions and between output samples.
            /// </summary>
            public const double StepSize = 0.25;

            private const int IndexRear = 0;
            private const int IndexMid = 1;
            private const int IndexFront = 2;
            /// <summary>
            /// Indexed as _bins[wagon][rear/mid/front], matching WagonComposition.Wagons order.
            /// </summary>
            private readonly ThrowSimulationDataBin[][] _bins;
            private readonly LocalTrackProjection _projector;

            public ThrowSimulation(
                WagonComposition wagonComposition,
                LocalBSplineTrack track,
                Bounds2D bounds)
            {
                WagonComposition = wagonComposition ?? throw new ArgumentNullException(nameof(wagonComposition));
                Track = track ?? throw new ArgumentNullException(nameof(track));
                Bounds = bounds;
                if (!wagonComposition.IsValid)
                {
                    throw new ArgumentException("composition is not valid");
                }

                var wagonCount = wagonComposition.Wagons.Length;
                _bins = new ThrowSimulationDataBin[wagonCount][];
                for (var i = 0; i < wagonCount; i++)
                {
                    _bins[i] = new[]
                        {
                            new ThrowSimulationDataBin($"Wagon[{i}]-rear"),
                            new ThrowSimulationDataBin($"Wagon[{i}]-mid"),
                            new ThrowSimulationDataBin($"Wagon[{i}]-front")
                        };
                }

                _projector = new LocalTrackProjection(track);
            }

            public WagonComposition WagonComposition { get; }
            public LocalBSplineTrack Track { get; }
            public Bounds2D Bounds { get; }
            /// <summary>
            /// Set only when Simulate finishes without cancellation; it is Bounds pushed outward by
            /// the largest left, right, top and bottom throw found.
            /// </summary>
            public Bounds2D ExtendedBounds { get; private set; }

            public IInterpolation Simulate(
                double localBeginChainage,
                double localEndChainage,
                IProgress<int> progressCallback,
                CancellationToken ct)
            {
                // The sweep uses the composition's simulation range, while output samples span the
                // requested chainages.
                var (simStart, simEnd) = WagonComposition.GetSimulationRange(Track, localBeginChainage, localEndChainage);
                var simLength = simEnd - simStart;
                if (simLength < 1)
                {
                    throw new ArgumentOutOfRangeException(nameof(simLength), $"simulated length only {simLength:F3}m");
                }
                var lastReportedProgress = -1;

                for (double localChainage = simStart; localChainage <= simEnd; localChainage += StepSize)
                {
                    if (ct.IsCancellationRequested)
                    {
                        return null;
                    }

                    // The integer percentage is reported only when it rises; for example, a 40 m
                    // range at simStart + 20 reports 50.
                    var progress = (int) (100d * (localChainage - simStart) / simLength);
                    if (progress > lastReportedProgress)
                    {
                        lastReportedProgress = progress;
                        progressCallback.Report(lastReportedProgress);
                    }

                    SimulateAllWagons(localChainage);
                }

                // A cancellation during the last step still returns null instead of merging.
                if (ct.IsCancellationRequested)
                {
                    return null;
                }

                var mergedAndSmoothedCrvData = MergeSimulationDataIntoMasterInterpolator(localBeginChainage, localEndChainage, out var max);
                // max holds the left, right, top and bottom throws at indices 0 to 3. Left and
                // bottom lower the minimums, and right and top raise the maximums; for example,
                // MinX -1.6 with a left throw of 0.05 gives -1.65.
                ExtendedBounds = new Bounds2D(
                    Bounds.MinX - max[0],
                    Bounds.MinY - max[3],
                    Bounds.MaxX + max[1],
                    Bounds.MaxY + max[2]);
                return mergedAndSmoothedCrvData;
            }

            /// <summary>
            /// The wagons must be positioned at x before their reference points and directions are
            /// read; wagons marked Exclude at this chainage add no data.
            /// </summary>
            private void SimulateAllWagons(double x)
            {
                WagonComposition.SetWagonsToSimulationChainage(x, Track);

                var wagonStatus = WagonComposition.Status;
                var wagons = WagonComposition.Wagons;
                for (var i = 0; i < wagons.Length; i++)
                {
                    if (wagonStatus[i] == WagonStatus.Exclude)
                    {
                        continue;
                    }

                    SimulateSingleWagon(wagons[i], _bins[i]);
                }
            }

            /// <summary>
            /// All three reference points use the same wagon right and up directions, so only the
            /// base point differs between the three passes.
            /// </summary>
            private void SimulateSingleWagon(Wagon w, ThrowSimulationDataBin[] bins)
            {
                var bounds = Bounds;

                var bin = bins[IndexRear];
                var basePoint = w.RearConnectionPoint;
                SimulateSingleWagonDisplacements(basePoint, bin, bounds, w.DirectionRight, w.DirectionUp);

                bin = bins[IndexMid];
                basePoint = GetCriticalMidPoint(w);
                SimulateSingleWagonDisplacements(basePoint, bin, bounds, w.DirectionRight, w.DirectionUp);

                bin = bins[IndexFront];
                basePoint = w.FrontConnectionPoint;
                SimulateSingleWagonDisplacements(basePoint, bin, bounds, w.DirectionRight, w.DirectionUp);
            }

            /// <summary>
            /// Projects the four corners of bounds, placed around basePoint, onto the track and
            /// turns each one into a non-negative overhang per side. It then keeps, for each side,
            /// the larger of the two corners that touch it.
            /// </summary>
            private void SimulateSingleWagonDisplacements(Point3D basePoint, ThrowSimulationDataBin bin, Bounds2D bounds, Vector3D dirRight, Vector3D dirUp)
            {
                CoordinateOffset offsetToCenter;

                // A failed projection leaves the chainage NaN and the throw -1. Because successful
                // throws are clamped to zero or more, -1 always loses to a successful corner in
                // Store.
                double bottomLeftChainage = double.NaN;
                double bottomLeftX = -1;
                double bottomLeftY = -1;

                double bottomRightChainage = double.NaN;
                double bottomRightX = -1;
                double bottomRightY = -1;

                double topLeftChainage = double.NaN;
                double topLeftX = -1;
                double topLeftY = -1;

                double topRightChainage = double.NaN;
                double topRightX = -1;
                double topRightY = -1;

                var displacedPoint = basePoint + bounds.MinY * dirUp + bounds.MinX * dirRight;
                if (TryProject(displacedPoint, out var chainage, out offsetToCenter))
                {
                    bottomLeftChainage = chainage;
                    // Bottom throw is how far the projected height lies below MinY, and left throw
                    // is how far the lateral offset lies beyond MinX; for example, MinX -1.6 and
                    // lateral -1.65 give 0.05, while a corner still inside gives 0.
                    bottomLeftY = Math.Max(0, bounds.MinY - offsetToCenter.Height);
                    bottomLeftX = Math.Max(0, bounds.MinX - offsetToCenter.Lateral);
                }

                displacedPoint = basePoint + bounds.MinY * dirUp + bounds.MaxX * dirRight;
                if (TryProject(displacedPoint, out chainage, out offsetToCenter))
                {
                    bottomRightChainage = chainage;
                    bottomRightY = Math.Max(0, bounds.MinY - offsetToCenter.Height);
                    // The right side measures overhang past MaxX the other way round: lateral 1.7
                    // with MaxX 1.6 gives 0.1.
                    bottomRightX = Math.Max(0, offsetToCenter.Lateral - bounds.MaxX);
                }

                displacedPoint = basePoint + bounds.MaxY * dirUp + bounds.MinX * dirRight;
                if (TryProject(displacedPoint, out chainage, out offsetToCenter))
                {
                    topLeftChainage = chainage;
                    // The top side measures height above MaxY.
                    topLeftY = Math.Max(0, offsetToCenter.Height - bounds.MaxY);
                    topLeftX = Math.Max(0, bounds.MinX - offsetToCenter.Lateral);
                }

                displacedPoint = basePoint + bounds.MaxY * dirUp + bounds.MaxX * dirRight;
                if (TryProject(displacedPoint, out chainage, out offsetToCenter))
                {
                    topRightChainage = chainage;
                    topRightY = Math.Max(0, offsetToCenter.Height - bounds.MaxY);
                    topRightX = Math.Max(0, offsetToCenter.Lateral - bounds.MaxX);
                }

                // Each side is fed by the two corners on it: left from the bottom-left and
                // top-left corners, right from the right-hand pair, top from the upper pair, and
                // bottom from the lower pair.
                Store(bottomLeftChainage, bottomLeftX, topLeftChainage, topLeftX, bin.StoreLeft);
                Store(bottomRightChainage, bottomRightX, topRightChainage, topRightX, bin.StoreRight);
                Store(topLeftChainage, topLeftY, topRightChainage, topRightY, bin.StoreTop);
                Store(bottomLeftChainage, bottomLeftY, bottomRightChainage, bottomRightY, bin.StoreBottom);
            }

            /// <summary>
            /// Passes on the larger throw with its chainage. On a tie, such as both 0, the first
            /// corner wins if its projection succeeded, otherwise the second. When both projections
            /// failed (both -1 with NaN chainages), nothing is stored.
            /// </summary>
            private static void Store(double lc1, double thr1, double lc2, double thr2, Action<double, double> action)
            {
                if (thr1 > thr2)
                {
                    action.Invoke(lc1, thr1);
                }
                else if (thr2 > thr1)
                {
                    action.Invoke(lc2, thr2);
                }
                else if (!double.IsNaN(lc1))
                {
                    action.Invoke(lc1, thr1);
                }
                else if (!double.IsNaN(lc2))
                {
                    action.Invoke(lc2, thr2);
                }
            }

            /// <summary>
            /// On failure the out values are placeholders; callers assign them only when this
            /// returns true.
            /// </summary>
            private bool TryProject(Point3D point, out double localChainage, out CoordinateOffset offset)
            {
                var projection = _projector.ProjectAndExtrapolate(point, true);
                if (projection.IsValid())
                {
                    localChainage = projection.LocalStation;
                    offset = projection.MeasureOffsetToCenter(true, true);
                    return true;
                }

                localChainage = -1;
                offset = new CoordinateOffset();
                return false;
            }

            /// <summary>
            /// The middle reference point is halfway between two points chosen by wagon type: both
            /// bogie pins for Stable, the rear connection and front pin for PushOnly, and the rear
            /// pin and front connection for PullOnly.
            /// </summary>
            internal static Point3D GetCriticalMidPoint(Wagon w)
            {
                switch (w.WagonType)
                {
                    case Wagon.Type.Stable:
                        return (w.RearBogie.CenterPin + w.FrontBogie.CenterPin) / 2;
                    case Wagon.Type.PushOnly:
                        return (w.RearConnectionPoint + w.FrontBogie.CenterPin) / 2;
                    case Wagon.Type.PullOnly:
                        return (w.RearBogie.CenterPin + w.FrontConnectionPoint) / 2;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(w.WagonType), w.WagonType.ToString());
                }
            }

            /// <summary>
            /// Produces one sample per StepSize from the requested begin chainage, each holding the
            /// largest throw per side over every bin. It also collects the largest throw per side
            /// over all samples into max.
            /// </summary>
            private IInterpolation MergeSimulationDataIntoMasterInterpolator(
                double localBeginChainage,
                double localEndChainage,
                out double[] max)
            {
                // Building the interpolators throws if any side of any bin has fewer than two
                // stored throws.
                var allInterpolators = _bins
                    .SelectMany(s => s)
                    .Select(s => s.CreateBinInterpolators())
                    .ToList();
                // Ceiling makes the last sample reach or pass the end chainage, so for example a
                // length of 10.1 gives 42 samples.
                var capacity = (int) Math.Ceiling((localEndChainage - localBeginChainage) / StepSize) + 1;
                double[] data = new double[capacity];
                double[,] maxima = new double[capacity, 4];
                max = new double[4];
                for (var i = 0; i < capacity; i++)
                {
                    var chainage = localBeginChainage + i * StepSize;
                    data[i] = chainage;
                    // left, right, top and bottom throw over all bins
                    for (int dim = 0; dim < 4; dim++)
                    {
                        var maximum = allInterpolators
                            .Select(s => s[dim].EvaluateSingle(chainage))
                            .Max();
                        // A result below zero from interpolation is clamped, so no reported throw
                        // is negative.
                        maximum = Math.Max(maximum, 0);
                        max[dim] = Math.Max(max[dim], maximum);
                        maxima[i, dim] = maximum;
                    }
                }

                return new LinearInterpolation(data, maxima);
            }
        }
}
