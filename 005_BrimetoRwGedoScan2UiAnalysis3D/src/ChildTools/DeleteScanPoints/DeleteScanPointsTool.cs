/*
 * Deletes scan points from the active 3D analysis through one of three selectable modes, which can
 * first show the points to be removed as preview models. Every mode's SettingsChanged event clears
 * the preview and requeries both commands, and the preview blocks added through AddPreview are
 * kept in a list until a reset or a single removal takes them out. While a preview is shown, the
 * selected mode's own OpenGL overlay is suppressed. HandleRequestAsync does a station-range
 * deletion directly: it replaces each affected cloud on the dispatcher thread, waits for the
 * rendering threads, and only then removes the old cloud ids from the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using log4net;
using SharpGL;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.DeleteScanPoints.Commands;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.DeleteScanPoints.Modes;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.DeleteScanPoints
{
    /// <summary>
    /// Removes scan data points from the analysis; most notably in order to get rid of
    /// poisonous data that was caused by epprox. normal vector when stitching with ICP.
    /// CAUTION: Deleting that much data will increase the amount storage of the container, as we do not perform any file rearragenment!
    /// </summary>
    public sealed class DeleteScanPointsTool : AvalonToolBase, IAnalysisAvalonTool, IRequestHandler<DeleteStationRangeRequest, long>
    {
        /// <summary>
        /// Passed to the base class as this tool's identifier.
        /// </summary>
        private const string Id = "DeleteScanPointsTool";
        private readonly PointCloud3DViewModel _pointCloud3DViewModel;
        private bool _isBusy;
        private BSplineTrack _activeTrack;
        private IDeleteScanPointsMode _selectedDeletionMode;
        private bool _isDeletionPreviewReady;
        /// <summary>
        /// Blocks whose deletion models are currently added to the point cloud view; the list and
        /// the view are kept in step by AddPreview, RemoveDeletionPreview and
        /// ResetTemporaryRenderingModels.
        /// </summary>
        private readonly List<DeletionBlock> _previewDeletionBlocks = new List<DeletionBlock>();
        /// <summary>
        /// Controls whether Draw forwards to the selected mode. It becomes false when a preview
        /// becomes ready and true again only through ResetTemporaryRenderingModels.
        /// </summary>
        private bool _isOpenGlRenderingEnabled;
        private PreviewDeletionCommand _previewDeletionCommand;
        private DeleteScanPointsCommand _deleteScanPointsCommand;
        private ICommand _cancelCommand;
        /// <summary>
        /// Captures the dispatcher of the thread that constructs the tool; HandleRequestAsync uses
        /// it to run each cloud replacement on that thread.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public DeleteScanPointsTool(PointCloud3DViewModel pointCloud3DViewModel) : base(Id)
        {
            _pointCloud3DViewModel = pointCloud3DViewModel ?? throw new ArgumentNullException(nameof(pointCloud3DViewModel));

            AvailableDeletionModes = new IDeleteScanPointsMode[]
            {
                new DeleteScanPointsByStationRange(),
                new DeleteScanPointsByBox(), new DeleteScanPointsByFence()
            };
            // Station range, the first entry, is the default mode.
            _selectedDeletionMode = AvailableDeletionModes[0];

            foreach (var mode in AvailableDeletionModes)
            {
                // All modes are subscribed, not only the selected one, so a settings change in any
                // mode discards the current preview.
                mode.SettingsChanged += OnSettingsChanged;
            }

            Mediator.RegisterDeleteScanPointsTool(this);
        }

        public IAnalysis3D ActiveAnalysis { get; set; }


        public async ValueTask OnToolActivatedAsync(IAnalysis3D activeAnalysis, ITrackInfo trackInfo, CameraChangedEventArgs cameraOrientation)
        {
            // The track is loaded before the mode is activated, so the mode already has its
            // ActiveTrack when Activate runs.
            await OnPrimaryTrackChangedAsync(activeAnalysis.PrimaryTrack);
            SelectedDeletionMode.Activate(_pointCloud3DViewModel);
        }

        public ValueTask OnToolDeactivatedAsync()
        {
            // All modes are deactivated, not just the selected one, which also covers any mode
            // still holding view state.
            foreach (var mode in AvailableDeletionModes)
            {
                mode.Deactivate(_pointCloud3DViewModel);
            }
            return default;
        }

        public async ValueTask OnPrimaryTrackChangedAsync(ILinkedTrack primaryLink)
        {
            // A null link gives a null track, and otherwise the wait is bounded at 5 seconds. The
            // preview is then discarded because it was computed against the previous track.
            ActiveTrack = primaryLink != null ? await primaryLink.GetTrackAsync(TimeSpan.FromSeconds(5)) : null;
            ResetTemporaryRenderingModels(enableOpenGlRendering: true);
        }

        public ValueTask<bool> OnScanPointClickAsync(PickingResultViewModel pickingResult, MeasurementViewModel measurement)
        {
            return SelectedDeletionMode.OnScanPointClickAsync(pickingResult, measurement);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        public BSplineTrack ActiveTrack
        {
            get => _activeTrack;
            private set
            {
                _activeTrack = value;
                OnPropertyChanged();
                // Only the selected mode is given the track here; any other mode receives it when
                // it becomes selected (see the SelectedDeletionMode setter).
                SelectedDeletionMode.ActiveTrack = value;
            }
        }

        public IDeleteScanPointsMode[] AvailableDeletionModes { get; }
        public IDeleteScanPointsMode SelectedDeletionMode
        {
            get => _selectedDeletionMode;
            set
            {
                // Selecting the same mode again is a no-op, so the mode is not deactivated and
                // reactivated for nothing.
                if (ReferenceEquals(_selectedDeletionMode, value))
                    return;
                // The old mode must release the view before the new one is activated on it.
                _selectedDeletionMode.Deactivate(_pointCloud3DViewModel);
                _selectedDeletionMode = value;
                value.Activate(_pointCloud3DViewModel);

                OnPropertyChanged();

                // The new mode has not been given the current track yet, so it is passed here. The
                // old preview is then dropped, and the commands are requeried for the new mode's
                // settings.
                _selectedDeletionMode.ActiveTrack = ActiveTrack;
                ResetTemporaryRenderingModels(enableOpenGlRendering: true);
                OnSettingsChanged(this, EventArgs.Empty);
            }
        }

        public bool IsDeletionPreviewReady
        {
            get => _isDeletionPreviewReady;
            private set
            {
                // Returns early when the value is unchanged, so no change notification is raised
                // and the overlay flag is left alone.
                if (_isDeletionPreviewReady == value)
                    return;

                _isDeletionPreviewReady = value;
                OnPropertyChanged();
                // Setting this to false does not turn the overlay back on; only
                // ResetTemporaryRenderingModels does.
                if (value)
                    _isOpenGlRenderingEnabled = false;
            }
        }

        /// <summary>
        /// Any settings change makes an existing preview stale, so it is removed and both commands
        /// reevaluate whether they can run.
        /// </summary>
        private void OnSettingsChanged(object o, EventArgs eventArgs)
        {
            ResetTemporaryRenderingModels(enableOpenGlRendering: true);
            _previewDeletionCommand?.RaiseCanExecuteChanged();
            _deleteScanPointsCommand?.RaiseCanExecuteChanged();
        }

        /// <inheritdoc/>
        public void Draw(OpenGL gl, Point3D cameraOffset)
        {
            // The mode overlay is drawn only while the tool is visible and selected, a GL context
            // exists, and no preview is shown.
            if (!IsVisible || !IsSelected)
                return;
            if (gl == null)
                return;

            if (!_isOpenGlRenderingEnabled)
                return;

            _selectedDeletionMode?.Draw(gl, cameraOffset);
        }

        /// <summary>
        /// The commands are created on first access, so the null-conditional calls elsewhere skip
        /// any command that was never requested.
        /// </summary>
        public ICommand PreviewDeletionCommand => _previewDeletionCommand ??= new PreviewDeletionCommand(this);
        public ICommand DeleteScanPointsCommand => _deleteScanPointsCommand ??= new DeleteScanPointsCommand(this);
        public ICommand CancelCommand => _cancelCommand ??= new DelegateCommand(CancelExecute);

        /// <summary>
        /// Cancels both commands, because either one may be running.
        /// </summary>
        private void CancelExecute(object obj)
        {
            _previewDeletionCommand?.Cancel();
            _deleteScanPointsCommand?.Cancel();
        }

        /// <summary>
        /// Returns the total number of points deleted across all affected clouds; it returns 0 when
        /// no render model is relevant.
        /// </summary>
        public async Task<long> HandleRequestAsync(DeleteStationRangeRequest request)
        {
            ArgumentNullException.ThrowIfNull(request.Track);
            ArgumentNullException.ThrowIfNull(request.Analysis);

            // Only the two exact plane cut modes map to a deletion direction; any other request
            // mode throws before the database is touched.
            var mode =
                request.Mode switch
                {
                    DeleteStationRangeRequest.DeleteStationRangeMode.ExactPlaneCutAtMinStation => DeleteScanPointsByStationRange.DeletionDirectionMode.ExactPlaneCutForward,
                    DeleteStationRangeRequest.DeleteStationRangeMode.ExactPlaneCutAtMaxStation => DeleteScanPointsByStationRange.DeletionDirectionMode.ExactPlaneCutBackward,
                    _ => throw new ArgumentOutOfRangeException(nameof(request), request.Mode, request.Mode.ToString())
                };

            var requestMode = new DeleteScanPointsByStationRange(
                mode,
                request.Track,
                request.InternalStationMin,
                request.InternalStationMax,
                request.Bounds);

            var renderModels = request
                .EnumerateRelevantRenderModels(_pointCloud3DViewModel.PointCloudModels)
                .ToList();

            // With no relevant render models, nothing is replaced and no database work is done.
            if (renderModels.Count == 0)
                return 0;

            var dataSources = DeletionScanDataSource.Enumerate(request.Analysis, renderModels);
            long deletedScanPoints = 0;
            var oldCloudIdsToDelete = new List<CloudId>();
            var db = GedoScan2Project.Current.Database;
            // CancellationToken.None is passed, so the Cancel command cannot stop a request
            // deletion partway through.
            await foreach (var block in requestMode
                .EnumerateCloudsAsync(dataSources, CancellationToken.None))
            {
                deletedScanPoints += block.DeletedPointCount;
                // Replacing a cloud in the analysis goes through the dispatcher captured at
                // construction rather than running on the thread that enumerates blocks.
                await await _dispatcher.InvokeAsync(() => block.ReplaceInAnalysisAsync(db));

                // Only sources that had an earlier cloud id found again in the database are
                // queued; the ids are removed only after rendering has stopped, as described
                // below.
                if (block.Source.TryGetPreviousCloudId(out var oldCloudId))
                {
                    var cloudId = db.GetCloudId(oldCloudId);
                    if (cloudId != null)
                        oldCloudIdsToDelete.Add(cloudId);
                }
            }

            // Wait until all background threads are terminated - note that this
            // is inevitibly deadlocky if a new OpenGl model is requested!
            await _pointCloud3DViewModel.WaitForOpenGlRenderingThreadsAsync(20000);

            // Remove old cloud ids and associated cloud data from storage
            // -> this must be done once all previewed models are COMPLETELY INVISIBLE
            // i.e. after WaitForOpenGlRenderingThreadsAsync (to ensure that the models
            // have been removed the host ownership is revoked)
            if (oldCloudIdsToDelete.Count > 0)
                await Task.Run(() => Database.RemoveIdList(oldCloudIdsToDelete), CancellationToken.None);

            return deletedScanPoints;
        }



#nullable enable
        internal SdeRenderModel[] GetDeletableRenderModels()
        {
            // Only non-empty models whose source is a scan or a cloud of the database can be deleted from.
            return _pointCloud3DViewModel
                .PointCloudModels
                .Where(w => w.PointCount > 0 &&
                    w.Source is SdeRenderSource.ScanId or SdeRenderSource.CloudId)
                .ToArray();
        }

        internal void AddPreview(DeletionBlock preview)
        {
            // The cached model is added to the view before the block is recorded; marking the
            // preview as ready then switches off the mode overlay.
            var model = preview.GetOrCreateRenderingModel();
            _pointCloud3DViewModel.Add(model);
            _previewDeletionBlocks.Add(preview);
            IsDeletionPreviewReady = true;
        }

        internal DeletionBlock[] GetDeletionBlocksCopy()
        {
            // Returns a snapshot, so callers can iterate while blocks are added or removed.
            return _previewDeletionBlocks.ToArray();
        }

        public void RemoveDeletionPreview(DeletionBlock block)
        {
            ArgumentNullException.ThrowIfNull(block, nameof(block));

            // GetOrCreateRenderingModel returns the cached instance, so the model removed here is
            // the same one AddPreview added. The preview stays ready while any other block
            // remains.
            var model = block.GetOrCreateRenderingModel();
            _previewDeletionBlocks.Remove(block);
            _pointCloud3DViewModel.Remove(model);
            IsDeletionPreviewReady = _previewDeletionBlocks.Count > 0;
        }

        internal void ResetTemporaryRenderingModels(bool enableOpenGlRendering)
        {
            // The flag is cleared before the overlay value is assigned, because setting it to true
            // would force the overlay off again.
            IsDeletionPreviewReady = false;
            _isOpenGlRenderingEnabled = enableOpenGlRendering;

            if (_previewDeletionBlocks.Count == 0)
                return;

            // The list is emptied before the models are removed, so the tool holds no blocks by
            // the time the view removals run.
            var snapshot = _previewDeletionBlocks.ToArray();
            _previewDeletionBlocks.Clear();

            var models = snapshot
                .Select(s => s.GetOrCreateRenderingModel());
            foreach (var model in models)
            {
                _pointCloud3DViewModel.Remove(model);
            }
        }

        /// <summary>
        /// Waits on the point cloud view with a default of 1000 ms, which is much shorter than the
        /// 20000 ms that HandleRequestAsync uses.
        /// </summary>
        internal Task<bool> WaitForOpenGlRenderingThreadsAsync(int timeoutMilliseconds = 1000)
        {
            return _pointCloud3DViewModel.WaitForOpenGlRenderingThreadsAsync(timeoutMilliseconds);
        }
#nullable restore


    }
}
