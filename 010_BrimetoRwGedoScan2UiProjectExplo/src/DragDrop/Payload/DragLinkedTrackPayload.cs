/*
 * Lets a single linked track be dragged onto another linked track and merged with it. On every
 * drag-over a merge with the target is attempted, and the target is highlighted only if the
 * attempt succeeds. On drop the same merge goes through a verification dialog. After confirmation
 * the merged track is saved and the originals are removed or hidden. A background task then waits
 * for the new node's track and adds the node on the UI thread, while a modal progress dialog
 * deletes scan points from the measurements of both tracks and saves the project.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Merge;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedTracks;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.TrackMergeVerification;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Windows.Progress;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.DragDrop.Payload
{
    /// <summary>
    /// One payload is created per drag. It holds the dragged node, its track and the merge limits
    /// captured when the drag starts.
    /// </summary>
    internal class DragLinkedTrackPayload : IDragDropPayload
    {
        public DragDropEffects AllowedEffects => DragDropEffects.Copy;

        public LinkedTrackNodeViewModel TrackNode { get; }

        public string TrackName => TrackNode.Name;

        public BSplineTrack Track { get; }

        /// <summary>
        /// Read from application settings once, in the constructor, so a settings change during a
        /// drag does not affect this payload's merge checks.
        /// </summary>
        public TrackMergeSettings MergeSettings { get; }

        /// <summary>
        /// Accepts only a selection of exactly one item that is a linked track. Any other selection
        /// returns false with a null payload, and the drag does not start.
        /// </summary>
        public static bool TryDrag(DataTreeSelection selection, out IDragDropPayload payload)
        {
            if (selection.Count != 1 || !selection.Contains(DataTreeNodes.LinkedTrack))
            {
                payload = null;

                return false;
            }

            // Single is reached only after the count check above, so exactly one linked track node
            // is expected here.
            LinkedTrackNodeViewModel trackNode = selection.SelectedItems.OfType<LinkedTrackNodeViewModel>().Single();

            BSplineTrack track = trackNode.Track;
            payload = new DragLinkedTrackPayload(trackNode, track);

            return true;
        }

        private DragLinkedTrackPayload(LinkedTrackNodeViewModel trackNode, BSplineTrack track)
        {
            TrackNode = trackNode ?? throw new ArgumentNullException(nameof(trackNode));
            Track = track ?? throw new ArgumentNullException(nameof(track));

            var settings = AppSettings.Default;
            MergeSettings = new TrackMergeSettings
            {
                MaximumLateralHeightOffset = settings.TrackMergeMaxDqDh,
                MaximumGap = settings.TrackMergeMaxGap,
                MaximumOverlap = settings.TrackMergeMaxOverlap,
                OverlapMaxDeltaTangentAngle = settings.TrackMergeOverlapMaxDeltaTangentAngle,
                GapMaxDeltaTangentAnglePerMeter = settings.TrackMergeGapMaxDeltaTangentAnglePerMeter
            };
        }

        /// <summary>
        /// Runs the full merge attempt on every drag-over and discards the result. Leaving Effects
        /// untouched keeps the drop refused on any target that is not a mergeable linked track.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.TargetItem is not LinkedTrackNodeViewModel targetNode)
            {
                return;
            }

            if (!TryMerge(targetNode, out _))
            {
                return;
            }

            dropInfo.Effects = AllowedEffects;
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
        }

        /// <summary>
        /// The merge is computed again rather than reused from drag-over, so the dialog always
        /// receives a TrackMerge for this exact target.
        /// </summary>
        public void Drop(IDropInfo dropInfo, ProjectExplorerTool explorer)
        {
            if (dropInfo.TargetItem is not LinkedTrackNodeViewModel targetNode)
            {
                return;
            }

            if (!TryMerge(targetNode, out TrackMerge mergeResult))
            {
                return;
            }

            // The merged node is added to this parent and the originals are removed from it, so a
            // target outside an analysis node aborts with an exception before any dialog is shown.
            var analysis = targetNode.Parent as Analysis3DNodeViewModel;
            if (analysis is null)
            {
                throw new InvalidCastException("targetNode.Parent is not an Analysis3DNodeViewModel");
            }

            var dlg = new TrackMergeVerificationDialog(mergeResult);
            // Cancelling or closing the dialog leaves tracks, tree and scan data unchanged.
            if (dlg.ShowDialog() != true)
            {
                return;
            }

            BSplineTrack mergedTrack = dlg.MergedTrack;
            ITrackInfo mergeInfo = dlg.MergeInfo;
            string uniqueTrackName = dlg.UniqueTrackName;
            bool removeOriginalTracks = dlg.RemoveOriginalTracks;

            // The track is saved under the dialog's unique name before the node that refers to it
            // by that name is created.
            TrackService.SaveTrackAtRoot(mergedTrack, uniqueTrackName);

            var mergedTrackNode = new LinkedTrackNodeViewModel(targetNode.Analysis3DHeader, uniqueTrackName);

            // Both branches take the two originals out of view, but only the first deletes their
            // nodes from the analysis.
            if (removeOriginalTracks)
            {
                analysis.Remove(this.TrackNode);
                analysis.Remove(targetNode);
            }
            else
            {
                this.TrackNode.IsDisplayed = false;
                targetNode.IsDisplayed = false;
            }

            // The dispatcher is captured here, on the UI thread, so the background task can
            // marshal the node insertion and the cursor reset back to it.
            var dispatcher = Dispatcher.CurrentDispatcher;
            var mainWindow = Application.Current.MainWindow;
            if (mainWindow != null)
            {
                mainWindow.Cursor = Cursors.Wait;
            }
            // Fire-and-forget: Drop continues at once, and the wait cursor set above is cleared by
            // that task when it adds the node.
            _ = Task.Run(() => WaitForTrackBeforeAddAsync(mergedTrackNode, analysis, dispatcher).ConfigureAwait(false));

            // ToArray runs the iterator immediately, so the measurement lookups happen here,
            // before the progress dialog opens.
            var deletionRequests = CreationPartialScanDataDeletionRequests(
                TrackNode,
                targetNode,
                mergeResult,
                mergedTrack,
                mergeInfo).ToArray();

            // ShowDialog blocks until the deletion job ends. Its nested message loop still lets
            // the background task's dispatcher call run meanwhile.
            if (deletionRequests.Length > 0)
            {
                var job = new DeleteScanPointsByStationRangeJob(deletionRequests);
                var progressDialog = new ProgressDialog(Localizer.Get("DeleteScanPointsTool/Header"), job);
                progressDialog.ShowDialog();
            }
        }

        /// <summary>
        /// The drop target is the master segment and the dragged track is the slave. The merge is
        /// refused up front when the names match ignoring case, the target has no track, or the
        /// reference gauge or base cant differ; otherwise TrackMerge.TryCreate decides using
        /// MergeSettings.
        /// </summary>
        private bool TryMerge(ILinkedTrack targetNode, out TrackMerge result)
        {
            if (targetNode is null)
            {
                result = null;
                return false;
            }

            string targetName = targetNode.Name;
            if (string.Equals(TrackName, targetName, StringComparison.OrdinalIgnoreCase))
            {
                result = null;
                return false;
            }

            BSplineTrack targetTrack = targetNode.Track;
            if (targetTrack is null || !targetTrack.ReferenceGauge.Equals(Track.ReferenceGauge) || !targetTrack.BaseCant.Equals(Track.BaseCant))
            {
                result = null;
                return false;
            }

            var masterSegment = new TrackSegment(targetName, targetTrack);
            var slaveSegment = new TrackSegment(TrackName, Track);
            return TrackMerge.TryCreate(masterSegment, slaveSegment, MergeSettings, out result);
        }

        /// <summary>
        /// Yields at most two requests: one for the target's measurement and one for the dragged
        /// track's measurement, each covering the merged track on one side of the merge station.
        /// Example: merged track 0 to 3000, merge station 1200, slave appended. The target gets
        /// 1200 to 3000 with EverythingAfterStationRange, and the source gets 0 to 1200 with
        /// EverythingBeforeStationRange; when the slave is not appended, the two ranges and modes
        /// swap.
        /// </summary>
        private static IEnumerable<DeleteStationRangeRequest> CreationPartialScanDataDeletionRequests(
            LinkedTrackNodeViewModel trackNodeSrc,
            LinkedTrackNodeViewModel trackNodeTgt,
            TrackMerge mergeResult,
            BSplineTrack mergedTrack,
            ITrackInfo mergeInfo)
        {
            // True when the dragged (slave) track was appended after the target. This decides
            // which side of the merge station each measurement's request covers.
            bool appendDropSrc = mergeResult.LocalTrackMerge.IsSlaveAppended;
            // The same fixed bounds are passed with every request.
            var bounds = new Bounds2D(-50d, -50d, 50d, 50d);
            IAnalysis3D analysis = trackNodeSrc.Parent;

            if (MeasurementsService.TryGetMeasurementFromTrack(trackNodeTgt, out MeasurementNodeViewModel measurementNodeTgt))
            {
                double beginStation, endStation;
                DeleteStationRangeRequest.DeleteStationRangeMode mode;
                if (appendDropSrc)
                {
                    beginStation = mergeInfo.InternalStation;
                    endStation = mergedTrack.InternalEndStation;
                    mode = DeleteStationRangeRequest.DeleteStationRangeMode.EverythingAfterStationRange;
                }
                else
                {
                    beginStation = mergedTrack.InternalBeginStation;
                    endStation = mergeInfo.InternalStation;
                    mode = DeleteStationRangeRequest.DeleteStationRangeMode.EverythingBeforeStationRange;
                }

                // The names of this measurement's scans travel with the request. A measurement
                // with no scans, or an empty range (begin not below end), yields nothing.
                var alreadyMarkedScanNames = new HashSet<string>(measurementNodeTgt.Scans.Select(s => s.Name));
                if (alreadyMarkedScanNames.Count > 0 && beginStation < endStation)
                {
                    var r = new DeleteStationRangeRequest(analysis, mergedTrack, beginStation, endStation, bounds, mode, alreadyMarkedScanNames);
                    yield return r;
                }
            }

            // Mirrors the block above for the dragged track's measurement, with the sides swapped.
            if (MeasurementsService.TryGetMeasurementFromTrack(trackNodeSrc, out MeasurementNodeViewModel measurementNodeSrc))
            {
                double beginStation, endStation;
                DeleteStationRangeRequest.DeleteStationRangeMode mode;
                if (appendDropSrc)
                {
                    beginStation = mergedTrack.InternalBeginStation;
                    endStation = mergeInfo.InternalStation;
                    mode = DeleteStationRangeRequest.DeleteStationRangeMode.EverythingBeforeStationRange;
                }
                else
                {
                    beginStation = mergeInfo.InternalStation;
                    endStation = mergedTrack.InternalEndStation;
                    mode = DeleteStationRangeRequest.DeleteStationRangeMode.EverythingAfterStationRange;
                }

                var alreadyMarkedScanNames = new HashSet<string>(measurementNodeSrc.Scans.Select(s => s.Name));
                if (alreadyMarkedScanNames.Count > 0 && beginStation < endStation)
                {
                    var r = new DeleteStationRangeRequest(analysis, mergedTrack, beginStation, endStation, bounds, mode, alreadyMarkedScanNames);
                    yield return r;
                }
            }
        }

        /// <summary>
        /// Waits until the merged track is available, then adds its node to the parent.
        /// </summary>
        private static async Task WaitForTrackBeforeAddAsync(LinkedTrackNodeViewModel mergedTrackNode, TreeViewNodeViewModel parent, Dispatcher dispatcher)
        {
            // Polls the node's Track every 100 ms for up to 1.5 s, and an exception raised inside
            // the loop is swallowed before the next pass. After the timeout the node is added
            // anyway, even if its track is still null.
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < 1500)
            {
                try
                {
                    if (mergedTrackNode.Track != null)
                    {
                        break;
                    }
                    await Task.Delay(100).ConfigureAwait(false);
                }
                catch (Exception) { }
            }

            // Invoke runs synchronously on the captured UI dispatcher, because the node collection
            // and the window cursor belong to the UI thread.
            dispatcher.Invoke(() =>
            {
                var mainWindow = Application.Current.MainWindow;
                if (mainWindow != null)
                {
                    mainWindow.Cursor = null;
                }

                parent.Nodes.Add(mergedTrackNode);
                // Set after insertion, so the merged track becomes the primary track of the
                // analysis.
                mergedTrackNode.IsPrimaryTrack = true;
            });
        }

        /// <summary>
        /// Runs each deletion request in order, awaiting one before starting the next, then saves
        /// the current project if one is open. If a request throws, the loop stops and no save
        /// happens.
        /// </summary>
        private sealed class DeleteScanPointsByStationRangeJob : IProgressAsyncTask
        {
            private readonly DeleteStationRangeRequest[] _deletionRequests;

            public DeleteScanPointsByStationRangeJob(DeleteStationRangeRequest[] deletionRequests)
            {
                _deletionRequests = deletionRequests ?? throw new ArgumentNullException(nameof(deletionRequests));
            }

            public async Task RunAsync(IProgress<ProgressInfo> progressCallback, System.Threading.CancellationToken ct)
            {
                foreach (DeleteStationRangeRequest req in _deletionRequests)
                {
                    await Mediator.DeleteStationRange(req);
                }

                GedoScan2.IO.Project.GedoScan2Project.Current?.Save();
            }
        }
    }
}
