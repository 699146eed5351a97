/*
 * Links dragged scan and track nodes into a 3D analysis node. TryDrag proceeds only when the
 * selection holds nothing but scans and tracks, then splits the selected items into track and scan arrays. A
 * drop on an Analysis3DNodeViewModel wraps each scan in a LinkedScanNodeViewModel and each track
 * header in a LinkedTrackNodeViewModel, both tied to the analysis header. It adds them, calls
 * EnsurePrimaryTrack, and expands the node.
 */
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedScans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedTracks;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Tracks;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.DragDrop.Payload
{
    internal class DragScanTrackPayload : IDragDropPayload
    {
        public static bool TryDrag(DataTreeSelection selection, out IDragDropPayload payload)
        {
            payload = null;
            // A selection mixing scans and tracks with any other node type is rejected with a null payload.
            if (!selection.ContainsOnly(DataTreeNodes.Scan | DataTreeNodes.Track))
            {
                return false;
            }

            var trackNodes = selection.SelectedItems.OfType<TrackNodeViewModel>().ToArray();
            var scanNodes = selection.SelectedItems.OfType<ScanNodeViewModel>().ToArray();
            payload = new DragScanTrackPayload(trackNodes, scanNodes);

            return true;
        }

        private DragScanTrackPayload(TrackNodeViewModel[] trackNodes, ScanNodeViewModel[] scanNodes)
        {
            ScanNodes = scanNodes;
            TrackNodes = trackNodes;
        }

        public TrackNodeViewModel[] TrackNodes { get; }
        public ScanNodeViewModel[] ScanNodes { get; }

        public DragDropEffects AllowedEffects => DragDropEffects.Move;

        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.TargetItem is Analysis3DNodeViewModel)
            {
                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            }
        }

        public void Drop(IDropInfo dropInfo, ProjectExplorerTool explorer)
        {
            if (!(dropInfo.TargetItem is Analysis3DNodeViewModel nodeTarget))
            {
                return;
            }

            // Scans are added before tracks, and EnsurePrimaryTrack runs only after both loops, so
            // it sees every newly linked track; expanding last shows the new children.
            foreach (var scanNode in ScanNodes)
            {
                var linkedScansNode = new LinkedScanNodeViewModel(nodeTarget.Header, scanNode);
                nodeTarget.AddScan(linkedScansNode);
            }

            foreach (var trackNode in TrackNodes)
            {
                var linkedTrackNode = new LinkedTrackNodeViewModel(nodeTarget.Header, trackNode.Header);
                nodeTarget.AddTrack(linkedTrackNode);
            }

            nodeTarget.EnsurePrimaryTrack();
            nodeTarget.IsExpanded = true;
        }

        /// <summary>
        /// Joins each node's own string form, e.g. "tracks=[] scans=[a, b]" for two scans and no
        /// tracks.
        /// </summary>
        public override string ToString()
        {
            return $"tracks=[{string.Join(", ", TrackNodes)}] scans=[{string.Join(", ", ScanNodes)}]";
        }
    }
}
