/*
 * Holds a user-defined profile position as a global station plus a thickness and checks it against
 * a track. Update hands the track's chainage line, or null, to the stored station and evaluates
 * the track there. It then stores the internal station and the track states at both ends of the
 * profile, clamped to the track's local range. A missing track or a station that cannot be
 * evaluated resets all three. Property change notices follow every Update so bound views refresh.
 */
using System.Globalization;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Modes
{
    /// <summary>
    /// View model for a custom profile.
    /// Can validate the start and end points/station.
    /// </summary>
    public class CustomProfileViewModel : ViewModelBase
    {
        private Station _globalStation;

        /// <summary>
        /// Instantiate custom profile
        /// </summary>
        /// <param name="globalStation">Original global station</param>
        /// <param name="thickness">Profile thickness</param>
        public CustomProfileViewModel(Station globalStation, double thickness)
        {
            // Thickness must lie in [0.001, 1000] with both bounds inclusive; any other value
            // throws with the value in invariant text.
            if (thickness is < 0.001 or > 1000)
            {
                throw new ArgumentOutOfRangeException(nameof(thickness), thickness.ToString(CultureInfo.InvariantCulture));
            }

            _globalStation = globalStation;
            Thickness = thickness;
            // NaN marks the profile as not validated until Update succeeds.
            InternalStation = double.NaN;
        }

        /// <summary>
        /// The current global station value
        /// </summary>
        public Station GlobalStation => _globalStation;

        /// <summary>
        /// Profile thickness
        /// </summary>
        public double Thickness { get; }

        /// <summary>
        /// Valid internal station or <see cref="double.NaN"/>.
        /// </summary>
        public double InternalStation { get; private set; }

        /// <summary>
        /// Validated section start or <c>null</c> if internal station is <see cref="double.NaN"/>.
        /// </summary>
        public ITrackInfo? Start { get; private set; }

        /// <summary>
        /// Validated section end or <c>null</c> if internal station is <see cref="double.NaN"/>.
        /// </summary>
        public ITrackInfo? End { get; private set; }

        /// <summary>
        /// True when start and end points has been evaluated at least once.
        /// If false the global station is somehow out of scope of the specified track
        /// or the track could not be evaluated.
        /// </summary>
        public bool IsValid => Start != null && End != null;

        /// <summary>
        /// Update validation results
        /// </summary>
        /// <param name="track">Track to update</param>
        /// <returns></returns>
        public bool Update(BSplineTrack? track)
        {
            // The field is passed by ref so Station.SetChainageLine can replace the stored
            // station; without a track it receives null.
            Station.SetChainageLine(ref _globalStation, track?.ChainageLine);

            if (track != null && track.TryEvaluateAtGlobalStation(GlobalStation, out var trackInfo))
            {
                InternalStation = trackInfo.InternalStation;

                var halfThickness = Thickness / 2;
                // Example: thickness 2, local station 10 and a track local range of 9.5 to 20 give
                // start max(9, 9.5) = 9.5 and end min(11, 20) = 11, so near a track end the
                // profile becomes shorter instead of leaving the track.
                var start = Math.Max(trackInfo.LocalStation - halfThickness, track.LocalBeginStation);
                var end = Math.Min(trackInfo.LocalStation + halfThickness, track.LocalEndStation);
                Start = track.EvaluateAtLocalStation(start);
                End = track.EvaluateAtLocalStation(end);
            }
            else
            {
                InternalStation = double.NaN;
                Start = End = null;
            }

            // Start, End and IsValid raise no notices of their own, so the changes are announced
            // here on both branches.
            OnPropertyChanged(nameof(Start));
            OnPropertyChanged(nameof(End));
            OnPropertyChanged(nameof(IsValid));
            return Start != null && End != null;
        }
    }
}
