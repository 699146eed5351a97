/*
 * Tree node for a track linked to a 3D analysis. It stores only the analysis header and its own
 * header. The track is fetched from TrackService by header on every access, and the parent
 * analysis is looked up through TreeViewNodeService. Changes to primary-track status and
 * visibility raise property notifications, an event or a bus message so that other views can
 * react. Commands for references, offsetting, export and removal are created lazily, each bound to
 * this node.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Tracks;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedTracks
{
    public class LinkedTrackNodeViewModel : TreeViewItemViewModel, ILinkedTrack
    {
        #region private fields
        private bool _isPrimaryTrack;
        private LoadHeightPosReferencesCommand _loadHeightPosReferencesCommand;
        private OffsetTrackCommand _offsetTrackCommand;
        private ICommand _removeLinkedTracksCommand;
        private ICommand _exportTrackCommand;
        private ICommand _toggleTracksVisibilityCommand;
        private bool _isDisplayed = true;
        #endregion private fields

        /// <summary>
        /// Raised only on an actual change of IsPrimaryTrack, after the property notification.
        /// </summary>
        public event EventHandler<PrimaryTrackChangedEventArgs> IsPrimaryTrackChanged;

        public LinkedTrackNodeViewModel(string analysis3DHeader, string header) : base(header)
        {
            CanBeSelected = true;
            Analysis3DHeader = analysis3DHeader;
        }

        public override string ToString() => $"{Analysis3DHeader} > {Header}";

        public string Name => Header;

        public bool IsMeasurementTrajectory => TrackService.IsMeasurementTrajectory(Header);

        public string Analysis3DHeader { get; }

        /// <summary>
        /// Looked up on every access rather than stored, so it reflects the tree's current
        /// structure.
        /// </summary>
        public IAnalysis3D Parent => TreeViewNodeService.GetParent(this);

        public bool IsPrimaryTrack
        {
            get => _isPrimaryTrack;
            set
            {
                if (_isPrimaryTrack != value)
                {
                    _isPrimaryTrack = value;
                    OnPropertyChanged(nameof(IsPrimaryTrack));

                    IsPrimaryTrackChanged?.Invoke(this, new PrimaryTrackChangedEventArgs(this));
                }
            }
        }

        public bool IsDisplayed
        {
            get => _isDisplayed;
            set
            {
                if (_isDisplayed != value)
                {
                    _isDisplayed = value;
                    OnPropertyChanged(nameof(IsDisplayed));

                    // Sent only on an actual change, after the property notification.
                    TrackMessageBus.RaiseTrackVisibilityChanged(this);
                }
            }
        }

        /// <summary>
        /// Each read queries TrackService again. SaveTrack reads it once into a local so that the
        /// track it checks is the one it saves.
        /// </summary>
        public BSplineTrack Track => TrackService.GetTrack(Header);

        public Task<BSplineTrack> GetTrackAsync(TimeSpan fileSystemTimeout)
        {
            // A zero timeout, the default TimeSpan, is passed on as one second; any other value is
            // used unchanged.
            if (fileSystemTimeout.Equals(default(TimeSpan)))
            {
                fileSystemTimeout = TimeSpan.FromSeconds(1);
            }

            return TrackService.GetTrackAsync(Header, fileSystemTimeout);
        }

        public void SaveTrack()
        {
            var track = Track;

            // Only drawn tracks ask for confirmation; tracks from other sources are saved at the
            // root without a prompt.
            if (track.TrackSource == BSplineTrackSource.Drawn)
            {
                var caption = Localizer.Get("ConfirmReplaceDesignTrack/Title");
                var result = Dialogs.Show(
                    Localizer.Get("ConfirmReplaceDesignTrack/Message"),
                    caption,
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Warning);

                // Cancel, or any result other than OK, returns without saving.
                if (result != MessageBoxResult.OK)
                {
                    return;
                }
            }

            TrackService.SaveTrackAtRoot(track, Header);
        }

        #region LoadPosReferencesCommand

        public LoadHeightPosReferencesCommand LoadHeightPosReferencesCommand => _loadHeightPosReferencesCommand ?? (_loadHeightPosReferencesCommand = new LoadHeightPosReferencesCommand(this));

        #endregion LoadPosReferencesCommand

        #region Offset track

        public OffsetTrackCommand OffsetTrackCommand => _offsetTrackCommand ?? (_offsetTrackCommand = new OffsetTrackCommand(this));

        #endregion Offset track

        #region ExportCommand

        public ICommand ExportTrackCommand => _exportTrackCommand ?? (_exportTrackCommand = new ExportTrackCommand(this));

        #endregion ExportCommand

        #region RemoveLinkedTracksCommand

        public ICommand RemoveLinkedTracksCommand => _removeLinkedTracksCommand ?? (_removeLinkedTracksCommand = new RemoveLinkedTracksFromAnalysisCommand(this));

        #endregion RemoveLinkedTracksCommand

        #region ToggleTracksVisibilityCommand

        public ICommand ToggleTracksVisibilityCommand => _toggleTracksVisibilityCommand ??
                                                         (_toggleTracksVisibilityCommand = new DelegateCommand(ToggleTracksVisibilityExecute, nameof(ToggleTracksVisibilityCommand)));


        private void ToggleTracksVisibilityExecute(object obj)
        {
            // Collects the other selected linked tracks plus this one; the `w != this` filter
            // keeps this node from being listed twice. This node is toggled even when it is not
            // selected. Each track flips its own state, so a mixed selection stays mixed. For
            // example, if this track is shown and one other selected track is hidden, this one
            // becomes hidden and the other becomes shown.
            var tracks = Parent.LinkedTracks
                               .OfType<LinkedTrackNodeViewModel>()
                               .Where(w => w.IsSelected && w != this)
                               .Append(this)
                               .ToArray();

            foreach (var track in tracks)
            {
                track.IsDisplayed = !track.IsDisplayed;
            }
        }

        #endregion ToggleTracksVisibilityCommand
    }
}
