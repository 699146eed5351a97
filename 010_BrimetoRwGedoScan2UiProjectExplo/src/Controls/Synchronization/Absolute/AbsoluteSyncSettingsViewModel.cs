/*
 * Lets the user pick an absolute track file and builds the synchronized track directly from that
 * file and the trolley data. Setting GtdFileName resets any user matching edits and raises
 * SettingsHaveChanged. TryCreateTrackWithSyncPoints then builds the track, or clears the matching
 * list and plot when the file is missing. The last file name that produced a track is kept in a
 * static field, so a new instance starts with it.
 */
using System;
using System.IO;
using Brimeto.Rw.GedoScan2.Ui.Core.OxyPlots;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.Matching;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.Absolute
{
    /// <summary>
    /// ViewModel for the UI that allows settings the custom
    /// settings for a synchronization.
    /// </summary>
    public class AbsoluteSyncSettingsViewModel : ViewModelBase, ISynchronizationSettings
    {
        private string _gtdFileName;
        /// <summary>
        /// Shared by all instances and written only when a track is built from an existing file.
        /// </summary>
        private static string _lastGtdFileName;

        public AbsoluteSyncSettingsViewModel(TrolleyData trolleyData)
        {
            TrolleyData = trolleyData;
            TrolleyTrackMatching = new TrolleyTrackMatchingViewModel(trolleyData);
            TrolleyTrackMatching.UserModification += (_, _) => SettingsHaveChanged?.Invoke(this, EventArgs.Empty);
            TrackPlot = new TrackWithSyncPointsPlotModel();
            // Goes through the setter, so even a null cached name resets the matching edits and
            // raises SettingsHaveChanged.
            GtdFileName = RestoreFileNameFromCache();
        }

        public SynchronizationMode Mode => SynchronizationMode.Absolute;

        /// <summary>
        /// Occurs when the settings have changed notifying the view model to update.
        /// </summary>
        public event EventHandler SettingsHaveChanged;

        /// <summary>
        /// Null when no file is set; for line7.gtd it is line7.
        /// </summary>
        public string TrackName => Path.GetFileNameWithoutExtension(_gtdFileName);

        /// <summary>
        /// Gets the trolley data used for synchronization.
        /// </summary>
        public TrolleyData TrolleyData { get; }

        public TrolleyTrackMatchingViewModel TrolleyTrackMatching { get; }

        public TrackWithSyncPointsPlotModel TrackPlot { get; }

        /// <summary>
        /// Gets or sets the GTD file name that is used for synchronization.
        /// </summary>
        public string GtdFileName
        {
            get => _gtdFileName;
            set
            {
                // The reset and the event below run even when the same name is assigned again.
                if (_gtdFileName != value)
                {
                    _gtdFileName = value;
                    OnPropertyChanged("GtdFileName");
                }
                TrolleyTrackMatching.ResetUserModifications();
                SettingsHaveChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public BSplineTrackWithSyncPoints TryCreateTrackWithSyncPoints()
        {
            // A null or no longer existing file clears the matching list and the plot; the cast
            // picks the plain track overload of Update.
            if(GtdFileName == null || File.Exists(GtdFileName) == false)
            {
                TrolleyTrackMatching.Update(null);
                TrackPlot.Update((BSplineTrack)null);
                return null;
            }
            // Cached before building, so the name is kept even if CreateAbsoluteTrack throws.
            SaveFileNameToCache(GtdFileName);
            var startPointNoMap = TrolleyTrackMatching.CreateEditPointNoMap();
            var track = SynchronizationTrackService.CreateAbsoluteTrack(GtdFileName, 3, TrolleyData, startPointNoMap);
            TrolleyTrackMatching.Update(track);
            TrackPlot.Update(track);
            return track;
        }

        private static void SaveFileNameToCache(string fileName)
        {
            _lastGtdFileName = fileName;
        }

        private static string RestoreFileNameFromCache()
        {
            return _lastGtdFileName;
        }
    }

    internal class DesignTimeViewModel : AbsoluteSyncSettingsViewModel
    {
        public DesignTimeViewModel()
            : base(new TrolleyData(Items, true))
        {
        }

        private static readonly ITrolleyItem[] Items =
        {
            new TrolleySynchronizationPoint("s1", 12345, -4.321),
            new TrolleyMeasurement(12346, -4.321, 0, 1.435),
            new TrolleyMeasurement(12347, 0, 0, 1.435),
            new TrolleyMeasurement(12348, 54.321, 0, 1.435),
            new TrolleySynchronizationPoint("s2", 23456, 54.321)
        };
    }
}
