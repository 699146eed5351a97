/*
 * Creates a dynamic clearance envelope for a coupled wagon composition by running ThrowSimulation
 * over the whole track. The resulting displacement interpolator and extended bounds are kept
 * together with the composition. The constructor works out the bogie counts once, separating
 * independent bogies from shared Jacobs bogies so that each shared one is counted a single time.
 */
using System;
using System.Threading;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Simulation;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition
{
    public class WagonCompositionClearanceProfile : DynamicClearanceProfileBase
    {
        public static IDynamicClearanceProfile Create(
            IClearanceProfile innerProfile,
            WagonComposition wagonComposition,
            BSplineTrack track,
            IProgress<int> progresCallback,
            CancellationToken ct)
        {
            // An absent or invalid composition throws before any simulation work starts.
            if (wagonComposition == null || !wagonComposition.IsValid) throw new InvalidOperationException();

            var clearanceProfileBounds = innerProfile.Bounds;
            var throwSimulation = new ThrowSimulation(wagonComposition, track.LocalTrack, clearanceProfileBounds);
            var displacementInterpolator = throwSimulation.Simulate(
                track.LocalBeginStation,
                track.LocalEndStation,
                progresCallback,
                ct);

            // Cancellation yields null rather than a partial envelope, so callers must check the
            // result.
            if (ct.IsCancellationRequested) return null;


            var extendedBounds = throwSimulation.ExtendedBounds;
            return new WagonCompositionClearanceProfile(
                wagonComposition, innerProfile, track, displacementInterpolator, extendedBounds);
        }

        private WagonCompositionClearanceProfile(
            WagonComposition wagonComposition,
            IClearanceProfile innerProfile,
            BSplineTrack track,
            IInterpolation displacementInterpolator,
            Bounds2D extendedBounds)
            : base(wagonComposition.Name, innerProfile, track, displacementInterpolator, extendedBounds)
        {
            Composition = wagonComposition;
            RegularBogies = CountRegularBogies(wagonComposition);
            JacobsBogies = CountJacobsBogies(wagonComposition);
        }

        public WagonComposition Composition { get; }
        public int RegularBogies { get; }
        public int JacobsBogies { get; }
        public int NumberOfBogies => RegularBogies + JacobsBogies;

        private static int CountRegularBogies(WagonComposition composition)
        {
            // Counts each non-null bogie that is not flagged as shared; shared ones are left to
            // CountJacobsBogies.
            int nBogies = 0;
            foreach (var wagon in composition.Wagons)
            {
                if (wagon.RearBogie != null && !wagon.RearIsSharedJacobsBogie) nBogies++;
                if (wagon.FrontBogie != null && !wagon.FrontIsSharedJacobsBogie) nBogies++;
            }

            return nBogies;
        }

        private static int CountJacobsBogies(WagonComposition composition)
        {
            // Counts each wagon's shared front flag, plus the first wagon's shared rear flag.
            // Example: take three wagons where wagon 0 front and wagon 1 rear are shared, wagon 1
            // front and wagon 2 rear are shared, and wagon 0 rear and wagon 2 front are plain
            // bogies. That gives 2 Jacobs bogies, 2 regular ones, and a NumberOfBogies of 4.
            int nBogies = 0;
            for (var i = 0; i < composition.Wagons.Length; i++)
            {
                var wagon = composition.Wagons[i];
                if ((i == 0) && wagon.RearIsSharedJacobsBogie) nBogies++;
                if (wagon.FrontIsSharedJacobsBogie) nBogies++;
            }

            return nBogies;
        }
    }
}
