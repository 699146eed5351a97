/*
 * Builds a new measured track that keeps the geometry and chainage line of an existing measured
 * track but replaces its reference rails with section-wise values. The constructor checks the
 * section list once. CreateTrack then wraps the existing local track with those sections in custom
 * mode.
 */
using System;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Geometry;

namespace Brimeto.Rw.IO.Track.Factory
{
    /// <summary>
    /// Builds a new measured track, based on given raw track data
    /// Uses section-wise reference rail infos instead of whole track reference information
    /// </summary>
    internal class MeasuredTrackWithCustomReferenceRailsFactory : IBSplineTrackFactory
    {
        [Obsolete("use CreateTrack(Func<int, bool> progressCallback) instead")]
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        private readonly BSplineTrack _measuredTrack;
        private readonly LocalReferenceRailInfo[] _referenceRails;

        internal MeasuredTrackWithCustomReferenceRailsFactory(BSplineTrack measuredTrack, LocalReferenceRailInfo[] referenceRails)
        {
            _measuredTrack = measuredTrack ?? throw new ArgumentNullException();
            _referenceRails = referenceRails ?? throw new ArgumentNullException();

            // Design tracks are refused; only a measured source can take custom sections.
            if (measuredTrack.TrackSource == BSplineTrackSource.Design)
            {
                throw new ArgumentException("Second track is not a measured track, but design-track");
            }

            // At least two entries are required, and each must have both of its sides defined.
            int count = referenceRails.Length;
            if (count < 2)
            {
                throw new ArgumentException("not enough reference rail infos");
            }

            EnsureWellDefined(referenceRails[0]);
            for (int i = 1; i < count; i++)
            {
                EnsureWellDefined(referenceRails[i]);
                // Locations must rise strictly: 0, 12.5, 40.2 passes, while 0, 12.5, 12.5 or 0,
                // 40.2, 12.5 throw.
                if (!(referenceRails[i - 1].ParametricLocation < referenceRails[i].ParametricLocation))
                {
                    throw new ArgumentException("Reference rail infos not ordered or duplicated");
                }
            }
        }

        private static void EnsureWellDefined(LocalReferenceRailInfo info)
        {
            if (info.HeightReferenceRail == Side.Undefined || info.PositionReferenceRail == Side.Undefined)
            {
                throw new ArgumentException("Unknown reference side(s) for t=" + info.ParametricLocation);
            }
        }

        public BSplineTrack CreateTrack(Func<int, bool> progressCallback)
        {
            if (progressCallback.Invoke(0))
            {
                return null;
            }

            // The existing local track and chainage line are passed in as they are; only the
            // reference sections and the custom mode are new.
            LocalBSplineTrack local = _measuredTrack.LocalTrack;
            ChainageLine ci = _measuredTrack.ChainageLine;
            var impl = new LocalBSplineTrack(local, _referenceRails, ReferenceRailCalculationMode.Custom);
            var tracks = new BSplineTrack(impl, ci);

            // A cancel at 100 % still returns null, even though the track has already been built.
            return progressCallback.Invoke(100) ? null : tracks;
        }

        [Obsolete("use CreateTrack(Func<int, bool> progressCallback) instead")]
        public BSplineTrack CreateTrack(ref bool cancellationRequested)
        {
            // Legacy adapter: progress goes to ProgressChanged, and cancellation is never
            // requested.
            return CreateTrack(progress =>
            {
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(progress));
                return false;
            });
        }
    }
}
