/*
 * Lets a user merge two overhead lines by dragging one onto the other. TryDrag builds a payload
 * only for a selection of exactly two overhead line nodes, and DragOver highlights overhead line
 * nodes as targets. Drop passes the dragged line and the target's line to
 * OverheadLine.TryMergeLines. A failed merge shows a localized error dialog, and a successful one
 * is written through LinesService under the target's parent analysis header and the target's own
 * header.
 */
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.OverheadLines;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.DragDrop.Payload
{
    internal class DragOverheadLinePayLoad : IDragDropPayload
    {
        public OverheadLineNodeViewModel OverheadLineNode { get; }

        private OverheadLineNodeViewModel otherOverheadLineNode;

        /// <summary>
        /// Returns false with a null payload unless the selection holds only overhead lines and
        /// exactly two items. The payload keeps the first overhead line node found and the other
        /// selected one for a drop onto that first node; otherwise the drop target supplies the
        /// other line.
        /// </summary>
        public static bool TryDrag(DataTreeSelection selection, out IDragDropPayload payload)
        {
            payload = null;

            if (selection.SelectedTypes != DataTreeNodes.OverheadLine ||
                selection.Count != 2)
            {
                return false;
            }

            var overheadLineNodeViewModel = selection.SelectedItems
                .OfType<OverheadLineNodeViewModel>().FirstOrDefault();
            if (overheadLineNodeViewModel == null)
            {
                return false;
            }

            payload = new DragOverheadLinePayLoad(overheadLineNodeViewModel)
            {
                otherOverheadLineNode = selection.SelectedItems
                    .OfType<OverheadLineNodeViewModel>().LastOrDefault()
            };

            return true;
        }

        private DragOverheadLinePayLoad(OverheadLineNodeViewModel overheadLineNode)
        {
            OverheadLineNode = overheadLineNode;
        }

        public DragDropEffects AllowedEffects => DragDropEffects.Move;

        /// <summary>
        /// Only overhead line nodes get the Move effect and a highlight; any other target leaves
        /// the effects the drop info already had.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.TargetItem is OverheadLineNodeViewModel)
            {
                dropInfo.Effects = DragDropEffects.Move;

                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            }
        }

        public void Drop(IDropInfo dropInfo, ProjectExplorerTool explorer)
        {
            if (dropInfo.TargetItem is OverheadLineNodeViewModel nodeTarget)
            {
                DropOntoOverheadLineNode(nodeTarget);
            }
        }

        private void DropOntoOverheadLineNode(OverheadLineNodeViewModel nodeTarget)
        {
            var sourceNode = nodeTarget == OverheadLineNode ? otherOverheadLineNode : OverheadLineNode;
            if (!OverheadLine.TryMergeLines(sourceNode.OverheadLine, nodeTarget.OverheadLine, out OverheadLine mergedLine))
            {
                Dialogs.Show(Localizer.Get("OverheadLineTool/MergeFailed"),
                    Localizer.Get("OverheadLineTool/MergeFailedHeader"),
                    System.Windows.MessageBoxImage.Error);
                return;
            }

            // The merged line is written only when the target sits directly under an analysis
            // node, whose header and the target's header name where it is stored. Under any other
            // parent, the merge result is dropped without a message.
            var analysisParent = nodeTarget.Parent as Analysis3DNodeViewModel;
            if (analysisParent != null)
            {
                LinesService.WriteOverheadLine(mergedLine, analysisParent.Header, nodeTarget.Header);
            }
        }
    }
}
