/*
 * Loads a dynamic clearance envelope from a CSV file the user picks and stores it in
 * SelectedDynamicClearanceProfile on the clearance-profile selection view model. The integer
 * command parameter chooses one of three formats, and CanExecute and ExecuteAsync each parse it
 * the same way. Station-and-throw loading is built on the selected static profile. The two
 * radius-and-points formats may first ask the context for pantograph or design metadata, replace
 * the primary track with the merged one, and then load against that new track.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Csv;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.IO.CsvFiles.ClearanceProfiles;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection.Commands
{
    internal class OpenDynamicProfileFileCommand : AsyncCommandBase
    {
        // 1: static profile chainage and dynamic profile throw
        public const int ModeStationAndThrow = 1;

        // 2: dynamic profile with radius and list of points for each point of the static clearance profile
        public const int ModeMeasuredRadiusAndPoints = 2;

        // 3: same as 2, but radius values are store in track, instead of as a csv column
        public const int ModeDesignRadiusAndPoints = 3;

        /// <summary>
        /// Supplies the current track and the selected static profile, and receives the loaded
        /// dynamic profile. It is never null after construction.
        /// </summary>
        private readonly ClearanceProfileSelectionViewModel _tool;

        public OpenDynamicProfileFileCommand(ClearanceProfileSelectionViewModel tool)
        {
            _tool = tool ?? throw new ArgumentNullException(nameof(tool));

            // CanExecute reads both of these properties, so the command listens on each one.
            ListenOn<ClearanceProfileSelectionViewModel, IClearanceProfile>(tool, vm => vm.SelectedClearanceProfile);
            ListenOn<ClearanceProfileSelectionViewModel, BSplineTrack>(tool, vm => vm.CurrentTrack);
        }

        public IClearanceProfileSelectionContext Context => _tool.Context;

        public override bool CanExecute(object parameter)
        {
            // Every mode needs the 202u check. Modes 2 and 3 also need the 211u check further
            // down.
            if (!AppArmor.Check(202u))
            {
                return false;
            }
            if (_tool.CurrentTrack == null)
            {
                return false;
            }

            // A parameter that is not an int throws here instead of disabling the command, so
            // every binding must pass a boxed 1, 2 or 3.
            int mode = parameter is int ? (int) parameter : throw new ApplicationException(parameter?.ToString());
            switch (mode)
            {
                case ModeStationAndThrow:
                    // both profiles are necessary
                    return _tool.SelectedClearanceProfile != null && !(_tool.SelectedClearanceProfile is EmptyClearanceProfile);

                case ModeMeasuredRadiusAndPoints:
                case ModeDesignRadiusAndPoints:
                    // No static profile is needed here, because LoadRadiusAndPointsAsync puts in
                    // an empty profile when none is selected.
                    return AppArmor.Check(211u);

                default:
                    throw new NotSupportedException(mode.ToString());
            }
        }

        protected override async Task ExecuteAsync(object parameter, CancellationToken ct)
        {
            // capture current clearance profiles and track
            var clearanceProfile = _tool.SelectedClearanceProfile;
            var track = _tool.CurrentTrack;

            // The track is checked again because the property can change between CanExecute and
            // execution. A null track ends the command without any message.
            if (track == null)
            {
                return;
            }

            // If the user cancels the file dialog, the command ends without logging and without
            // changing any state.
            if (!Dialogs.OpenFile("Comma Separated Files|*.csv", out var filename))
            {
                return;
            }

            int mode = parameter is int ? (int) parameter : throw new ApplicationException(parameter?.ToString());

            Logger.Info($"Loading dynamic clearance (mode {mode}) from csv file '{filename}'...");
            switch (mode)
            {
                case ModeStationAndThrow:
                    // Mode 1 uses the static profile captured before the dialog opened, not
                    // whatever is selected now.
                    LoadStationAndThrow(filename, clearanceProfile, track);
                    break;

                case ModeMeasuredRadiusAndPoints:
                    await LoadRadiusAndPointsAsync(filename, track);
                    break;

                case ModeDesignRadiusAndPoints:
                    await LoadDesignRadiusAndPointsAsync(filename, track);
                    break;

                default:
                    throw new NotSupportedException(mode.ToString());
            }
        }

        /// <summary>
        /// Reads the static-profile chainage and the dynamic-profile throw against inner, and
        /// replaces the selected dynamic profile synchronously. A null or empty inner profile makes
        /// this a no-op.
        /// </summary>
        private void LoadStationAndThrow(string filename, IClearanceProfile? inner, BSplineTrack track)
        {
            if (inner == null || inner is EmptyClearanceProfile)
            {
                // 1: clearance profile is not fitting
                return;
            }

            Logger.Info("Loading station+throw format...");
            _tool.SelectedDynamicClearanceProfile = CsvDynamicClearanceReader.Load(filename, inner, track);
        }

        /// <summary>
        /// Shared by modes 2 and 3. If the track is missing pantograph heights the file calls for,
        /// the user supplies them first and the merged track becomes the primary track. Cancelling
        /// or a failed replacement stops before the file is read. A file that TryLoad rejects
        /// throws InvalidDataException, and ExecuteAsync does not catch it.
        /// </summary>
        private async Task LoadRadiusAndPointsAsync(string filename, BSplineTrack track)
        {
            if (NeedsPantographHeight(filename, track))
            {
                Logger.Info("request pantograph metadata");
                // The returned track is used from here on. Null means no metadata was supplied.
                track = await Context.RequestPantographMetaDataFromUserSelectionAsync(track);
                if (track == null)
                {
                    return;
                }

                Logger.Info("track merged");
                // The replacement track's name gets a "P" suffix, for example "Line7" becomes
                // "Line7P".
                if (!await Context.TryReplacePrimaryTrackAsync(track, name => name + "P", Logger))
                {
                    Logger.Error("failed to replace the track");
                    return;
                }
            }

            Logger.Info("Loading radius+points format...");
            if (!RadiusBasedDynamicClearanceProfile.TryLoad(filename, track, out IDynamicClearanceProfile profile))
            {
                throw new InvalidDataException("Invalid file format");
            }

            Logger.Info($"success: {profile.Name} with {profile.Points.Length} points");

            // An empty placeholder is set only when no static profile is selected. An existing
            // selection is kept, and it is set before the dynamic profile.
            _tool.SelectedClearanceProfile ??= _tool.GetOrCreateEmptyProfile();
            _tool.SelectedDynamicClearanceProfile = profile;
        }

        /// <summary>
        /// Returns true only when the file name contains "pantograph" in any letter case and the
        /// track has no PantographHeightElement interval items. For example, "Pantograph_A.csv" on
        /// a track that already carries such items gives false. The file content is never
        /// inspected.
        /// </summary>
        private static bool NeedsPantographHeight(string filename, BSplineTrack track)
        {
            // check track for metadata
            if (!filename.Contains("pantograph", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var items = track.Metadata.IntervalItems;
            var pantographHeightInts = items.OfType<PantographHeightElement>();
            bool containsPantographInts = pantographHeightInts.Any();
            return !containsPantographInts;
        }

        /// <summary>
        /// Any horizontal element counts as design metadata, so a track that has them skips the
        /// merge entirely. Otherwise the user merges design metadata and the primary track is
        /// replaced with a "D" suffix. Loading then continues on the new track, which can add the
        /// pantograph step and a further "P", as in "Line7DP".
        /// </summary>
        private async Task LoadDesignRadiusAndPointsAsync(string filename, BSplineTrack track)
        {
            // design MD is very similar to raster MD, both are horizontal and annotation elements
            if (track.Metadata.HorizontalElements.Any())
            {
                // there is already horizontal metadata, so we assume it's the design metadata
                await LoadRadiusAndPointsAsync(filename, track);
                return;
            }

            track = await Context.RequestMergedDesignMetaDataFromUserAsync(track, true, Logger);
            if (track == null)
            {
                return;
            }

            // A failed replacement returns without loading and without logging here, unlike the
            // pantograph path, which logs an error.
            if (!await Context.TryReplacePrimaryTrackAsync(track, trackName => trackName + "D", Logger))
            {
                return;
            }

            await LoadRadiusAndPointsAsync(filename, track);
        }
    }
}
