/*
 * Represents one track file as a tree node. The base class loads the file and passes the stream to
 * LoadContent, which parses a BSplineTrack and publishes it with its begin and end stations on the
 * UI thread. The node also offers the track commands (loading height/position references, offset,
 * delete and export), each created once on first use and bound to this node. TrackFiles reaches
 * the shared file collection through the explorer tool's tracks root node.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Tracks;
using Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Tracks
{
    public class TrackNodeViewModel : ObservableFileLoaderTreeViewItemViewModel, ITrack
    {
        private BSplineTrack _track;
        private Station _trackBeginStation;
        private Station _trackEndStation;
        private bool _canBeDeleted;
        private LoadHeightPosReferencesCommand _loadHeightPosReferencesCommand;
        private OffsetTrackCommand _offsetTrackCommand;
        private ICommand _deleteSelfCommand;
        private ICommand _exportTrackCommand;

        /// <summary>
        /// Derives the file name from the path, so "tracks\main.track" gives "main.track".
        /// </summary>
        internal TrackNodeViewModel(string fullPath, bool canBeDeleted)
            : this(Path.GetFileName(fullPath), fullPath, canBeDeleted)
        {
        }

        public TrackNodeViewModel(string fileName, string fullPath, bool canBeDeleted)
            : base(fileName, fullPath)
        {
            CanBeDeleted = canBeDeleted;
        }

        #region Public

        public string Name => Header;

        public BSplineTrack Track
        {
            get => _track;
            private set
            {
                // Only a different instance raises PropertyChanged; assigning the same track
                // object again is ignored.
                if (ReferenceEquals(_track, value)) return;
                _track = value;
                OnPropertyChanged("Track");
            }
        }

        public bool CanBeDeleted
        {
            get => _canBeDeleted;
            set
            {
                if (_canBeDeleted == value) { return; }
                _canBeDeleted = value;
                OnPropertyChanged("CanBeDeleted");
            }
        }

        public Station TrackBeginStation
        {
            get => _trackBeginStation;
            private set
            {
                _trackBeginStation = value;
                OnPropertyChanged("TrackBeginStation");
            }
        }

        public Station TrackEndStation
        {
            get => _trackEndStation;
            private set
            {
                _trackEndStation = value;
                OnPropertyChanged("TrackEndStation");
            }
        }

        /// <summary>
        /// Null when no explorer tool instance exists.
        /// </summary>
        public ObservableFileCollection<TrackNodeViewModel> TrackFiles => ProjectExplorerTool.Instance?.TracksRootNode.TrackFiles;

        #endregion Public

        #region Implementation/Event-Handler

        /// <summary>
        /// Parsing runs on the loader's thread. Invoke then blocks until the UI thread has set all
        /// three properties, so bound views get their change notifications there. An exception from
        /// FromStream propagates to the base class before anything is assigned.
        /// </summary>
        protected override void LoadContent(FileStream stream)
        {
            var track = BSplineTrack.FromStream(stream);
            Application.Current.Dispatcher.Invoke(() =>
            {
                Track = track;
                TrackBeginStation = track.BeginStation;
                TrackEndStation = track.EndStation;
            });
        }

        public void DeleteSelf()
        {
            // Deletes through the same command the UI uses, passing a fixed string as its
            // parameter.
            DeleteSelfCommand.Execute("no confirmation required");
        }

        public override string ToString()
        {
            return $"Track {Header} ({FileContentStatus} {FullPath})";
        }

        #endregion Implementation/Event-Handler

        #region command methods

        public LoadHeightPosReferencesCommand LoadHeightPosReferencesCommand => _loadHeightPosReferencesCommand ?? (_loadHeightPosReferencesCommand = new LoadHeightPosReferencesCommand(this));

        public OffsetTrackCommand OffsetTrackCommand => _offsetTrackCommand ?? (_offsetTrackCommand = new OffsetTrackCommand(this));

        public ICommand DeleteSelfCommand => _deleteSelfCommand ?? (_deleteSelfCommand = new DeleteTrackCommand(this));

        public ICommand ExportTrackCommand => _exportTrackCommand ?? (_exportTrackCommand = new ExportTrackCommand(this));

        #endregion
    }
}
