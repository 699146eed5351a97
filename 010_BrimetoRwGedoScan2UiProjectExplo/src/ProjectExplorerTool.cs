/*
 * Hosts the project explorer tree. It builds the eight root nodes, registers itself with the
 * Mediator to answer the track-list, save-new-track and replace-track requests, and follows
 * project load and close events from the MessageBus. Loading sets the database path, lets each
 * root node load, logs free disk space and starts the job queues. Closing runs the same steps in
 * reverse: it stops the job queues first and closes the database last. Selection changes are
 * forwarded to the MessageBus, and the 3D analysis root is shown only while measurements exist.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Shell;
using System.Windows.Threading;
using FluentValidation;
using log4net;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.IO.Extensions;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Utils;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.DragDrop;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedTracks;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Tracks;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Windows.TextInputDialog;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer
{
	public sealed class ProjectExplorerTool : AvalonToolBase,
	                                      IRequestDataHandler<ITrack[]>,
	                                      IRequestHandler<SaveNewTrackRequest, ITrack>,
	                                      IRequestHandler<ReplaceTrackRequest, ITrack>
    {
	    private const string ProjectExplorerContentId = "ProjectExplorer";

	    private static readonly ILog Logger = LogManager.GetLogger("ProjectExplorerTool");
	    
	    /// <summary>
	    /// Set by every construction, so it refers to the most recent instance; a second
	    /// construction is logged as an error but still replaces the first.
	    /// </summary>
	    public static ProjectExplorerTool Instance { get; private set; }

	    /// <summary>
	    /// Captures the dispatcher of the constructing thread, which the replace-track handler uses
	    /// to change analysis nodes after awaits that may leave that thread.
	    /// </summary>
	    private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public ProjectExplorerTool()
            : base(ProjectExplorerContentId)
        {
            if (Instance is not null) Logger.Error("Multiple DataTreeViewModels loading");

            Instance = this;

            FixPointsRootNode = new RootFixPointsNodeViewModel();
            TracksRootNode = new RootTracksNodeViewModel();
            CalibrationsRootNode = new RootCalibrationsNodeViewModel();
            MeasurementsRootNode = new RootMeasurementsNodeViewModel();
            ImagesRootNode = new RootImagesNodeViewModel();
            // Starts collapsed; MeasurementsOnCollectionChanged shows it once the measurements
            // root has nodes.
            Analysis3DRootNode = new RootAnalysis3DNodeViewModel() { Visibility = Visibility.Collapsed };
            Profiles2DNode = new RootProfiles2DNodeViewModel();
            Exports2DNode = new RootExport2DNodeViewModel();

            RootNodes = new ObservableCollection<TreeViewItemViewModel>
            {
                FixPointsRootNode,
                TracksRootNode,
                CalibrationsRootNode,
                MeasurementsRootNode,
                ImagesRootNode,
                Analysis3DRootNode,
                Profiles2DNode,
                Exports2DNode,
            };

            SelectedItems = new Wpf.Core.ViewModels.ObservableCollectionEx<Wpf.Core.ViewModels.ITreeViewItemViewModel>();

            DragDropHandler = new DragDropHandler(this);

            JobQueuesState = new Core.LongRunningJobs.JobQueue.JobQueuesViewModel();

            Mediator.RegisterProjectExplorer(this, this, this);

            // We need to be notified of all project changes so we can update the database.
            MessageBus.ProjectLoaded += MessageBusOnProjectLoaded;
            MessageBus.ProjectClosing += MessageBusOnProjectClosing;

            MeasurementsRootNode.Nodes.CollectionChanged += MeasurementsOnCollectionChanged;
            SelectedItems.CollectionChanged += SelectedItemsOnCollectionChanged;
        }

        public ObservableCollection<TreeViewItemViewModel> RootNodes { get; }

        public Wpf.Core.ViewModels.ObservableCollectionEx<Wpf.Core.ViewModels.ITreeViewItemViewModel> SelectedItems { get; }

        public RootFixPointsNodeViewModel FixPointsRootNode { get; }
        public RootTracksNodeViewModel TracksRootNode { get; }
        public RootCalibrationsNodeViewModel CalibrationsRootNode { get; }
        public RootMeasurementsNodeViewModel MeasurementsRootNode { get; }
        public RootImagesNodeViewModel ImagesRootNode { get; }
        public RootAnalysis3DNodeViewModel Analysis3DRootNode { get; }

        public RootProfiles2DNodeViewModel Profiles2DNode { get; }
        public RootExport2DNodeViewModel Exports2DNode { get; }

        public DragDropHandler DragDropHandler { get; }

        public Core.LongRunningJobs.JobQueue.JobQueuesViewModel JobQueuesState { get; }

        async Task<ITrack[]> IRequestDataHandler<ITrack[]>.HandleRequestAsync()
        {
	        // Works on a snapshot of the track files, so changes to the collection during the
	        // awaits do not disturb the loop; tracks are awaited one at a time and returned in
	        // tree order.
	        var copy = TracksRootNode.TrackFiles.ToArray();
	        var tracks = new ITrack[copy.Length];
	        for (var i = 0; i < copy.Length; i++)
	        {
		        var node = copy[i];
		        await node.WaitForContentAsync();
		        tracks[i] = node;
	        }
	        return tracks;
        }

        public async Task<ITrack> HandleRequestAsync(SaveNewTrackRequest request)
        {
	        Logger.InfoFormat("SaveNewTrackRequest begin (suggested: '{0}')", request.SuggestedName);
	        // The validator gets the headers of the existing tracks plus the request's invalid
	        // names, and checks the entered name against them.
	        var nameInputValidator =  new NameInputValidator(TracksRootNode.Select(s => s.Header).Concat(request.InvalidNames).ToArray());
	        var dialog = new TextInputDialog(Application.Current.MainWindow, "RenameDialog/Title", "RenameDialog/Message", nameInputValidator)
	        {
		        Text = request.SuggestedName
	        };
	        // A closed or cancelled dialog gives a null or false result, and the method then
	        // returns null without saving.
	        if (!(dialog.ShowDialog() ?? false))
	        {
		        Logger.Info("SaveNewTrackRequest cancel");
		        return null;
	        }

	        var uniqueName = dialog.Text;
	        Logger.InfoFormat("SaveNewTrackRequest store: '{0}'", uniqueName);

	        TrackService.SaveTrackAtRoot(request.Track, uniqueName);

	        // Waits on TrackService.GetTrackAsync with a 30-second limit before looking the node
	        // up; the rest continues on the UI thread that owns the tree, and the lookup yields
	        // null if no track carries that name.
	        await TrackService.GetTrackAsync(uniqueName, TimeSpan.FromSeconds(30d));
	        var track = TracksRootNode.TrackFiles.FirstOrDefault(f => f.Name == uniqueName);
	        
	        Logger.InfoFormat("SaveNewTrackRequest done: {0}", track);
	        return track;
        }

        public async Task<ITrack> HandleRequestAsync(ReplaceTrackRequest request)
        {
	        Logger.InfoFormat("ReplaceTrackRequest begin '{0}'", request.TrackName);
	        // An unknown track name throws InvalidOperationException with the name as its message.
	        var node = TracksRootNode.TrackFiles.FirstOrDefault(f => f.Name == request.TrackName) ?? throw new InvalidOperationException(request.TrackName);

	        var path = node.FullPath;
	        var newTrack = request.NewTrack;
	        Logger.InfoFormat("ReplaceTrackRequest overwrite '{0}'", path);
	        // File.Create truncates the existing file, so the new track overwrites the old content
	        // at the node's path.
	        await using (var stream = File.Create(path))
	        {
		        Brimeto.Rw.Core.Track.BSplineTrack.ToStream(newTrack, stream);
	        }

	        // The node is told to reload and is awaited, so its new content is loaded before the
	        // analyses below are relinked.
	        node.OnUpdate();
	        await node.WaitForContentAsync();

	        foreach (var analysis in Analysis3DRootNode)
	        {
		        var link = analysis.LinkedTracks.FirstOrDefault(f => f.Name == request.TrackName);
		        if(link == null) continue;

		        // Changes to the analysis collections are marshalled to the captured dispatcher.
		        await _dispatcher.InvokeAsync(() =>
		        {
			        var wasPrimaryTrack = link.IsPrimaryTrack;

			        analysis.Remove(link);

			        // The link is re-added with IsPrimaryTrack cleared during AddTrack, and its
			        // former flag is then restored, so each analysis keeps the same primary track
			        // after the replacement.
			        link.IsPrimaryTrack = false;
			        analysis.AddTrack(link);

			        link.IsPrimaryTrack = wasPrimaryTrack;
		        });
	        }
	        
	        Logger.InfoFormat("ReplaceTrackRequest done: {0}", node);
	        return node;
        }

        private void MessageBusOnProjectClosing(object sender, ProjectChangedEventArgs args)
        {
	        // Any exception is logged and not rethrown; the steps after the failing one are
	        // skipped.
	        try
	        {
		        // Job queues are stopped before the nodes and the database go away.
		        JobQueues.Shutdown();
		        
		        // Iterating a ToList copy keeps the loop valid even if clearing IsSelected alters
		        // SelectedItems.
		        SelectedItems
			        .ToList()
			        .ForEach(item => item.IsSelected = false);

		        SelectedItems.Clear();

		        FixPointsRootNode.OnProjectClosing();
		        TracksRootNode.OnProjectClosing();
		        CalibrationsRootNode.OnProjectClosing();
		        MeasurementsRootNode.OnProjectClosing();
		        ImagesRootNode.OnProjectClosing();
		        Analysis3DRootNode.OnProjectClosing();
		        Profiles2DNode.OnProjectClosing();
		        Exports2DNode.OnProjectClosing();

		        Logger.Info("Dismiss database context path");
		        // The database is closed only after every root node has handled the closing.
		        DB.ScanOfficeDatabase.CloseDatabase();
	        }
	        catch (Exception e)
	        {
		        Logger.Error("error while closing the project", e);
	        }
        }

        private void MessageBusOnProjectLoaded(object sender, ProjectChangedEventArgs e)
        {
            Logger.Info("Loading Project...");

            // The database path is set before any root node is notified, the mirror of closing,
            // where the database is closed after them.
            DB.ScanOfficeDatabase.SetDatabasePath(GedoScan2Project.Current.SqlDatabaseFilename);

            FixPointsRootNode.OnProjectLoaded(e);
            TracksRootNode.OnProjectLoaded(e);
            CalibrationsRootNode.OnProjectLoaded(e);
            MeasurementsRootNode.OnProjectLoaded(e);
            ImagesRootNode.OnProjectLoaded(e);
            Analysis3DRootNode.OnProjectLoaded(e);
            Profiles2DNode.OnProjectLoaded(e);
            Exports2DNode.OnProjectLoaded(e);

            Logger.Debug("Done");

            var project = e.Project;
            // Free space on the project drive and on the system drive is logged only when the
            // event carries a project.
            if (project is not null)
            {
	            var driveProject = FileSystemUtils.GetDriveInfo(project.WorkingDirectory);
	            Logger.InfoFormat("Project Drive {0}", driveProject.GetFreeSpaceString());
	            var driveSystem = FileSystemUtils.GetDriveInfo(Environment.GetFolderPath(Environment.SpecialFolder.System));
	            Logger.InfoFormat("     OS Drive {0}", driveSystem.GetFreeSpaceString());
            }

            // Job queues start last, once the database and all nodes are ready, which is the
            // reverse of closing.
            JobQueues.Initialize();
        }

        /// <summary>
        /// Being async void, this handler must catch its own exceptions: the try block keeps a
        /// failing broadcast from reaching the dispatcher and logs it by type name. It sends a copy
        /// of the current selection and resumes on the UI context.
        /// </summary>
        private async void SelectedItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) 
        {
	        try
	        {
		        await MessageBus
			        .RaiseDataTreeSelectionChangedAsync([.. SelectedItems])
			        .ConfigureAwait(continueOnCapturedContext: true);
	        }
	        catch (Exception e)
	        {
		        Logger.Error(e.GetType().Name, e);
	        }
        }

        private void MeasurementsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
	        // Visibility follows the measurement count on every change, so removing the last
	        // measurement hides the 3D analysis root again.
	        Analysis3DRootNode.Visibility = MeasurementsRootNode.Nodes.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
