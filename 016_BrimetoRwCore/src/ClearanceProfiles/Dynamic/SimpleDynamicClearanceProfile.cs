/*
 * Builds offset-based dynamic profiles in two ways. One applies a single fixed set of offsets
 * along the whole track; the other uses offsets simulated for a wagon composition around a
 * chainage. Both routes end in the private constructor, so Create is the only way to get an
 * instance.
 */
using System;
using System.Threading;

using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Simulation;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic
{
    /// <summary>
    /// A clearance profile with computed offsets. Left and right offset 
    /// may be different. Mainly intended as a return value for simulation.
    /// </summary>
    public class SimpleDynamicClearanceProfile : DynamicClearanceProfileBase
    {
        public static SimpleDynamicClearanceProfile Create(string name, DynamicClearanceOffset offset,
                                                         IClearanceProfile innerProfile, BSplineTrack track)
        {
            return Create(null, name, offset, innerProfile, track);
        }

        /// <summary>
        /// Stores the same four offsets at the track's begin and end stations, so the linear
        /// interpolation is constant over the track. The extended bounds grow the inner bounds by
        /// each offset: an inner MinX of -1.6 with Left 0.1 gives -1.7. A negative offset shrinks
        /// them, which the base constructor rejects.
        /// </summary>
        public static SimpleDynamicClearanceProfile Create(string filename, string name, DynamicClearanceOffset offset,
                                                         IClearanceProfile innerProfile, BSplineTrack track)
        {
            double[] independentPoints = new double[] { track.LocalBeginStation, track.LocalEndStation };
            double[,] offsets = new double[,]
                {
                        {
                            offset.Left,
                            offset.Right,
                            offset.Top,
                            offset.Bottom
                        },
                        {
                            offset.Left,
                            offset.Right,
                            offset.Top,
                            offset.Bottom
                        }
                };
            IInterpolation displacementInterpolator = new LinearInterpolation(independentPoints, offsets);

            Bounds2D innerBounds = innerProfile.Bounds;
            Bounds2D extendedBounds = new Bounds2D(
                innerBounds.MinX - offset.Left, innerBounds.MinY - offset.Bottom,
                innerBounds.MaxX + offset.Right, innerBounds.MaxY + offset.Top);
            return new SimpleDynamicClearanceProfile(filename, name,
                                                   innerProfile, track, displacementInterpolator, extendedBounds);
        }

        public static SimpleDynamicClearanceProfile Create(string filename, WagonComposition comp, 
                                                           IClearanceProfile innerProfile,
                                                           BSplineTrack track, double localChainage)
        {
            LocalBSplineTrack localTrack = track.LocalTrack;
            
            // find points on the edge of the simulated chainage
            double simStart = localChainage - comp.Length - 0.25;
            // The window reaches one composition length plus 0.25 each way and is then clipped to
            // the local track. Chainage 100 with length 20 gives 79.75 to 120.25, and a window
            // that would start before LocalBeginStation starts there instead.
            double simEnd = localChainage + comp.Length + 0.25;
            simStart = Math.Max(localTrack.LocalBeginStation, simStart);
            simEnd = Math.Min(localTrack.LocalEndStation, simEnd);

            // The simulation takes the inner bounds; its interpolator and ExtendedBounds feed the
            // base constructor, and the profile is named after the composition.
            ThrowSimulation sim = new ThrowSimulation(comp, localTrack, innerProfile.Bounds);
            // Progress reports are discarded, and the run cannot be cancelled.
            IInterpolation displacementInterpolator = sim.Simulate(
                simStart, simEnd, new System.Progress<int>(), CancellationToken.None);
            Bounds2D extendedBounds = sim.ExtendedBounds;
            return new SimpleDynamicClearanceProfile(filename, comp.Name,
                                                     innerProfile, track, displacementInterpolator, extendedBounds);
        }

        private SimpleDynamicClearanceProfile(string filename, string name,
                                           IClearanceProfile innerProfile,
                                           BSplineTrack track,
                                           IInterpolation displacementInterpolator,
                                           Bounds2D extendedBounds)
            : base(filename, name, innerProfile, track, displacementInterpolator, extendedBounds)
        {
        }
    }
}
