/*
 * Lists the project's *.track files as child nodes and keeps a second list of those whose loaded
 * track is a design track. On project load a watched file collection is created for the tracks
 * directory. Its change events add and remove child nodes. Each new node is awaited in the
 * background until its content is loaded and, if its track source is Design, added to
 * DesignTrackFiles on the UI dispatcher. On project close the watcher is unhooked and disposed and
 * both lists are emptied.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Tracks;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes
{

    // ReSharper disable once ClassNeverInstantiated.Global
    public class RootTracksNodeViewModel : TreeViewNodeViewModel
    {
        private ObservableFileCollection<TrackNodeViewModel> _trackFiles;
        private ICommand _importTrackFromDesignDataCommand;
        private ICommand _importTrackFromRecTrackDataCommand;
        private ICommand _importTrackFromGenericCsvCommand;
        private ICommand _importTrackFromOfficeCompleteTrack;
        private ICommand _importTrackFromFileCommand;
        /// <summary>
        /// Captured at construction so background continuations can return to the thread that
        /// created this node and owns its bound collections.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public ObservableCollection<TrackNodeViewModel> DesignTrackFiles { get; } = new ObservableCollection<TrackNodeViewModel>();

        public RootTracksNodeViewModel()
            : base("RootTracksNodeViewModel")
        {
            CanBeSelected = false;
            IsExpanded = true;
        }

        public ObservableFileCollection<TrackNodeViewModel> TrackFiles
        {
            get => _trackFiles;
            set
            {
                _trackFiles = value;
                OnPropertyChanged("TrackFiles");
            }
        }

        #region ICommand implementations

        public ICommand ImportTrackFromDesignDataCommand => _importTrackFromDesignDataCommand ?? (_importTrackFromDesignDataCommand = new ImportTrackFromDesignDataCommand(this));

        public ICommand ImportTrackFromRecTrackDataCommand => _importTrackFromRecTrackDataCommand ?? (_importTrackFromRecTrackDataCommand = new ImportTrackFromGedoTrackDataCommand());

        public ICommand ImportTrackFromGenericCsvCommand => _importTrackFromGenericCsvCommand ?? (_importTrackFromGenericCsvCommand = new ImportTrackFromGenericCsvCommand());

        public ICommand ImportTrackFromOfficeCompleteTrack => _importTrackFromOfficeCompleteTrack ?? (_importTrackFromOfficeCompleteTrack = new ImportTrackFromOfficeCompleteTrack());

        public ICommand ImportTrackFromFileCommand => _importTrackFromFileCommand ?? (_importTrackFromFileCommand = new ImportTrackFromFileCommand());

        #endregion

        #region eventhandlers

        /// <summary>
        /// Returns early when no project was ever loaded. The handler is detached before Dispose so
        /// the collection being torn down no longer reaches this node's children.
        /// </summary>
        public void OnProjectClosing()
        {
            if (TrackFiles == null) return;
            DesignTrackFiles.Clear();
            TrackFiles.CollectionChanged -= TrackFilesOnCollectionChanged;
            TrackFiles.Dispose();
            Clear();
        }

        /// <summary>
        /// The handler is attached before the initial sync so files found by that sync also pass
        /// through TrackFilesOnCollectionChanged and become child nodes.
        /// </summary>
        public void OnProjectLoaded(ProjectChangedEventArgs e)
        {
            var project = e?.Project;
            if (project == null) { return; }
            TrackFiles = new ObservableFileCollection<TrackNodeViewModel>(project.TracksDirectory, "*.track", TrackViewModelFactory);
            TrackFiles.CollectionChanged += TrackFilesOnCollectionChanged;
            TrackFiles.SyncWithExistingFilesAndStartWatching();
        }

        /// <summary>
        /// Every track created from the directory is marked as deletable.
        /// </summary>
        private static TrackNodeViewModel TrackViewModelFactory(string fileName, string fullPath)
        {
            return new TrackNodeViewModel(fileName, fullPath, true);
        }

        /// <summary>
        /// Removed items leave both lists; DesignTrackFiles.Remove simply does nothing for a track
        /// that was never a design track.
        /// </summary>
        private void TrackFilesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (TrackNodeViewModel item in e.OldItems)
                {
                    Remove(item);
                    DesignTrackFiles.Remove(item);
                }

            if (e.NewItems != null)
                foreach (TrackNodeViewModel item in e.NewItems)
                {
                    Add(item);
                    // Waiting for the file content runs on the thread pool so the change handler
                    // returns at once.
                    Task.Run(() => ItemOnPropertyChanged(item));
                }
        }

        /// <summary>
        /// After ConfigureAwait(false) the check runs off the UI thread, so the add to
        /// DesignTrackFiles is marshalled through the captured dispatcher. A track whose content
        /// never loads stays null and is never added, and neither is one no longer listed here.
        /// </summary>
        private async Task ItemOnPropertyChanged(TrackNodeViewModel item)
        {
            await item.WaitForContentAsync().ConfigureAwait(false);
            if (item.Track is { TrackSource: Brimeto.Rw.Core.Track.BSplineTrackSource.Design })
                await _dispatcher.InvokeAsync(() =>
                {
                    if (Contains(item))
                        DesignTrackFiles.Add(item);
                });
        }




        #endregion
    }
}
