/*
 * Runs a detection from a picked point. It shows a modal busy dialog on the UI thread, then traces
 * the overhead wire forward and then backward with one finder, so both runs extend the same line.
 * Each run honours the per-direction switches, the distance limits and the cancellation token in
 * BusyContent, and every completed section is passed to the callback given at construction. While
 * the dialog is open, both point clouds hold their rendering locks and background loading is
 * paused; closing the dialog releases them.
 */
using log4net;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.OverheadLineFinder;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Sde;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineDetection
{
    public class OverheadLineDetector
    {
        private static readonly ILog Logger = LogManager.GetLogger(nameof(OverheadLineDetector));
        private readonly Dispatcher _uiDispatcher;
        private readonly PointCloud3DViewModel[] _pointCloudViewModel;
        private readonly Action<object> _selectionCompleted;
        private OverheadLineBusyDialog _busyDialog;
        private DispatcherOperation _startOperation;

        public OverheadLineDetector(PointCloud3DViewModel[] pointClouds, OverheadLineBusyContent busyContent, Action<object> sectionCompleted)
        {
            // Captures the constructing thread's dispatcher, so the detector has to be created on
            // the UI thread.
            _uiDispatcher = Dispatcher.CurrentDispatcher;
            _pointCloudViewModel = pointClouds;
            BusyContent = busyContent;
            _selectionCompleted = sectionCompleted;
        }

        public OverheadLineBusyContent BusyContent { get; }

        public ILinkedTrack CurrentTrack { get; set; }

        internal void DetectOverheadLine(PickingResultViewModel pickingResult, ILinkedTrack primaryTrack, OverheadLineDetectionViewModel detection)
        {
            if (!detection.DetectForward && !detection.DetectBackward)
            {
                return;
            }

            Logger.InfoFormat("Starting overhead line detection for point: {0}", pickingResult.Point);

            // Queued rather than invoked, because ShowDialog blocks until EndDetectionBusy closes
            // the dialog.
            _startOperation = _uiDispatcher.InvokeAsync(StartDetectionBusy);
            try
            {
                if (BusyContent.Cancel.IsCancellationRequested)
                {
                    return;
                }

                Logger.Info("Starting detection");

                CurrentTrack = primaryTrack;

                var pointSets = (from set in _pointCloudViewModel[0].PointCloudModels
                                 select set.SdePointSet).ToArray();
                var point = pickingResult.Point;

                BusyContent.TrackingDirection = Direction.Forward;
                if (CurrentTrack == null)
                {
                    // With no track there is nothing to follow, so the dialog is closed and
                    // detection ends.
                    EndDetectionBusy();
                    return;
                }

                using (var finder = new OverheadLineFinder(CurrentTrack.Track, CurrentTrack.Name, pointSets, point, 20))
                {
                    // Forward runs first; a cancel during the forward run skips the backward run.
                    TrackLine(BusyContent.TrackingDirection, finder, detection);

                    if (BusyContent.Cancel.IsCancellationRequested)
                    {
                        Logger.Info("Canceling detection");
                        EndDetectionBusy();
                        return;
                    }

                    // The backward run reuses the same finder and continues the line found so far.
                    BusyContent.TrackingDirection = Direction.Backward;
                    TrackLine(BusyContent.TrackingDirection, finder, detection);

                    Logger.Info("Detection completed");
                }
            }
            finally
            {
                // Runs on every exit path, so the dialog closes even when the finder throws.
                EndDetectionBusy();
            }
        }

        private void EndDetectionBusy()
        {
            _uiDispatcher.Invoke(() =>
            {
                // A still queued opening is dropped, so the dialog never opens after its close.
                if (_startOperation == null || !_startOperation.Abort())
                {
                    _busyDialog?.Close();
                }
            });
        }

        private void StartDetectionBusy()
        {
            _busyDialog = new OverheadLineBusyDialog { DataContext = BusyContent };

            // The awaits run on the thread pool, so blocking on Result from the UI thread does not
            // wait for a continuation posted back to that same thread.
            var setALock = Task.Run(async () => await _pointCloudViewModel[0].GetRenderingLockAsync());
            var setBLock = Task.Run(async () => await _pointCloudViewModel[1].GetRenderingLockAsync());

            // Both locks and the loading pause are held exactly as long as the modal dialog stays
            // open.
            using (setALock.Result)
            using (setBLock.Result)
            using (new SdeLoadingManagerPause())
            {
                _busyDialog.ShowDialog();
            }
        }

        private void TrackLine(Direction trackingDirection, OverheadLineFinder finder, OverheadLineDetectionViewModel detection)
        {
            double trackingLimit;
            if (trackingDirection == Direction.Forward)
            {
                if (!detection.DetectForward)
                {
                    return;
                }

                // A distance below 1e-6, such as the 0 written when the limit is off, means no
                // limit.
                trackingLimit = detection.DistanceForward < 1e-6 ? double.PositiveInfinity : detection.DistanceForward;
            }
            else
            {
                if (!detection.DetectBackward)
                {
                    return;
                }

                trackingLimit = detection.DistanceBackward < 1e-6 ? double.PositiveInfinity : detection.DistanceBackward;
            }


            // The handler is subscribed only for this run and removed in finally, so repeated runs
            // on the same finder never stack handlers.
            finder.SectionCompleted += OnOverheadLineSectionCompleted;

            try
            {
                // The finder's limit is a total length: with 250 already found and a backward
                // limit of 100, it receives 350.
                var currentLength = finder.OverheadLine?.Length ?? 0;
                finder.DetectOverheadLine(trackingDirection, trackingLimit + currentLength, BusyContent.Cancel.Token);
            }
            finally
            {
                finder.SectionCompleted -= OnOverheadLineSectionCompleted;
            }
        }

        private void OnOverheadLineSectionCompleted(object sender, EventArgs e)
        {
            _selectionCompleted(sender);
        }
    }
}
