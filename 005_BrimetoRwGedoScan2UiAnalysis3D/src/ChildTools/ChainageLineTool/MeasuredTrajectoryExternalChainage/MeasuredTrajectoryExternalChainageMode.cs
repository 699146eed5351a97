/*
 * Replaces the current track's chainage with design chainage taken either from another track or
 * from a .tdt chainage file. Opening the drop-down refills AvailableDesignTracks from the
 * mediator. Either load command pairs the current local track and metadata with the new chainage
 * line, checks the resulting length with the user, and stores the result in UpdatedTrack.
 * UpdatedTrack drives HasUnsavedChanges and is what the save path receives. Changing the base
 * track discards any pending result.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.Logging;
using Brimeto.Rw.Core.Exceptions;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Metadata.Generic.ChainageScalePoints;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.Shared;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.IO.Track.Factory;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.MeasuredTrajectoryExternalChainage
{
    internal class MeasuredTrajectoryExternalChainageMode : ChainageLineToolModeBase<MeasuredTrajectoryExternalChainageMode>
    {
        /// <summary>
        /// The pending track with replaced chainage; null means nothing to save.
        /// </summary>
        private BSplineTrack? _updatedTrack;
        /// <summary>
        /// These three commands are created lazily on first access to their properties.
        /// </summary>
        private DelegateAsyncCommand? _openDesignTracksDropDownCommand;
        private DelegateCommand? _loadChainageFromExistingTrackCommand;
        private DelegateCommand? _loadChainageFromFileCommand;

        public MeasuredTrajectoryExternalChainageMode(ILogger logger)
            : base(logger)
        {
            AvailableDesignTracks = new ObservableCollection<ITrack>();
        }

        public override ChainageLineToolMode Mode => ChainageLineToolMode.MeasuredTrajectoryDesignChainage;

        protected override void OnTrackChanged(BSplineTrack? track)
        {
            base.OnTrackChanged(track);
            UpdatedTrack = null;
        }

        public ObservableCollection<ITrack> AvailableDesignTracks { get; }

        public System.Windows.Input.ICommand OpenDesignTracksDropDownCommand 
            => _openDesignTracksDropDownCommand ?? (_openDesignTracksDropDownCommand = new DelegateAsyncCommand(OpenDesignTracksDropDownExecuteAsync));

        private async Task OpenDesignTracksDropDownExecuteAsync(object? parameter, CancellationToken ct)
        {
            // The list is cleared before the await. A link whose Track is null is skipped.
            AvailableDesignTracks.Clear();

            var tracks = await Core.Messaging.Mediator.GetTracksAsync();

            foreach (var link in tracks.Where(link =>
                     {
                         var track = link.Track;
                         if (track == null)
                             return false;

                         // A design-sourced track always qualifies. Other tracks qualify only with
                         // station equations or chainage scale point metadata.
                         if (track.TrackSource == BSplineTrackSource.Design)
                             return true;

                         // Consider overlength tracks as potential alignments if they contain design information.
                         if (track.ChainageLine.HasStationEquations ||
                             track.Metadata.TryGetGenericMetadata(out ChainageScalePointsMetadata? _))
                         {
                             return true;
                         }

                         return false;
                     }))
            {
                AvailableDesignTracks.Add(link);
            }
        }

        public System.Windows.Input.ICommand LoadChainageFromExistingTrackCommand
            => _loadChainageFromExistingTrackCommand ?? (_loadChainageFromExistingTrackCommand = new DelegateCommand(LoadChainageFromExistingTrackExecute));

        private void LoadChainageFromExistingTrackExecute(object parameter)
        {
            var sourceTrack = Track ?? throw new InvalidOperationException();
            // The parameter must be an ITrack: null throws ArgumentNullException and another type
            // throws InvalidCastException. Only its chainage line is taken; the local track and
            // metadata come from the current track.
            var chainageLine = ((ITrack?)parameter ?? throw new ArgumentNullException(nameof(parameter))).Track.ChainageLine;
            var newTrack = new BSplineTrack(sourceTrack.LocalTrack, chainageLine, sourceTrack.Metadata);

            // A rejected length sets UpdatedTrack to null. That also drops any earlier result and
            // clears HasUnsavedChanges.
            UpdatedTrack = IsTrackLengthValid(sourceTrack, newTrack)
                ? newTrack
                : null;
        }

        public System.Windows.Input.ICommand LoadChainageFromFileCommand
            => _loadChainageFromFileCommand ?? (_loadChainageFromFileCommand = new DelegateCommand(LoadChainageFromFileExecute));

        private void LoadChainageFromFileExecute(object obj)
        {
            var sourceTrack = Track ?? throw new InvalidOperationException();
            // Cancelling the dialog returns early and leaves UpdatedTrack untouched.
            if (!Dialogs.OpenFile("chainage file|*.tdt", out var fileName))
                return;

            try
            {
                // Only the two exceptions below are caught and reported, and in either case
                // UpdatedTrack keeps its previous value. Any other failure propagates.
                var chainageLine = AngermeierChainageLoader.LoadChainageFromFile(fileName);
                var newTrack = new BSplineTrack(sourceTrack.LocalTrack, chainageLine, sourceTrack.Metadata);

                UpdatedTrack = IsTrackLengthValid(sourceTrack, newTrack)
                    ? newTrack
                    : null;
            }
            catch (AngermeierChainageLoader.ChainageContainsViennaArcException)
            {
                Dialogs.Show(
                    Localizer.Get("ChainageLineContainsViennaArcException/Message"),
                    Localizer.Get("ChainageLineContainsViennaArcException/Title"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (AmbiguousStationEquationException)
            {
                Dialogs.Show(
                    Localizer.Get("ChainageTdtFileContainsStationEquationException/Message"),
                    Localizer.Get("Common/Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// A new length equal to or greater than the old one passes silently. A shorter length of
        /// at least 1 asks OK/Cancel; for example, old 1200 and new 800 shows both formatted
        /// values. A length below 1, such as 0.5, shows an error and returns false.
        /// </summary>
        private static bool IsTrackLengthValid(BSplineTrack oldTrack, BSplineTrack newTrack)
        {
            var oldLength = GetTrackLength(oldTrack);
            var newLength = GetTrackLength(newTrack);

            if (newLength >= oldLength)
                return true;

            if (newLength >= 1)
            {
                var displayFormat = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.LengthDistance);
                var result = Dialogs.Show(
                    Localizer.Get("ChainageLineWillShortenTrackWarning/FormattedMessage", displayFormat.FormatWithUnit(oldLength), displayFormat.FormatWithUnit(newLength)),
                    Localizer.Get("ChainageLineWillShortenTrackWarning/Title"),
                    MessageBoxButton.OKCancel, MessageBoxImage.Warning);

                return result == MessageBoxResult.OK;
            }

            Dialogs.Show(
                Localizer.Get("ChainageLineDoesNotMatchTrackError/Message"),
                Localizer.Get("ChainageLineDoesNotMatchTrackError/Title"),
                MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        private static double GetTrackLength(BSplineTrack? track)
        {
            if (track == null)
                return 0;

            // Length is the internal end station minus the internal begin station, not a geometric
            // length.
            return track.InternalEndStation - track.InternalBeginStation;
        }

        public BSplineTrack? UpdatedTrack
        {
            get => _updatedTrack;
            set
            {
                // Every assignment notifies both properties. HasUnsavedChanges is true exactly
                // when a result is held.
                _updatedTrack = value;

                OnPropertyChanged(nameof(UpdatedTrack));
                OnPropertyChanged(nameof(IsDesignChainageAssigned));

                HasUnsavedChanges = value != null;
            }
        }

        /// <summary>
        /// The pending chainage is preferred, falling back to the current track's chainage; with
        /// neither, the result is false.
        /// </summary>
        public bool IsDesignChainageAssigned => (UpdatedTrack?.ChainageLine ?? Track?.ChainageLine)?.HasDesignInformation ?? false;

        /// <summary>
        /// Throws when nothing is loaded. The save command only runs when HasUnsavedChanges is
        /// true, which this class sets only together with a non-null UpdatedTrack.
        /// </summary>
        public override BSplineTrack CreateNewTrackWithUpdatedChainage() => UpdatedTrack ?? throw new InvalidOperationException();
    }
}
