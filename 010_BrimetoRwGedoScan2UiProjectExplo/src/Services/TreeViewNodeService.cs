/*
 * Each overload returns the analysis 3D node whose Header equals the item's Analysis3DHeader,
 * searching only direct children of Analysis3DRootNode. The explorer instance is read directly on
 * each call.
 */
using System.Linq;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services
{
    internal static class TreeViewNodeService
    {
        /// <summary>
        /// Gets parent node (analysis node) for linked track
        /// </summary>
        internal static Analysis3DNodeViewModel GetParent(ILinkedTrack linkedTrack)
        {
            // SingleOrDefault returns null when no header matches and throws
            // InvalidOperationException when two analysis nodes share the header. The comparison
            // is ordinal and case-sensitive. The argument is dereferenced only inside the
            // predicate, so a null argument raises no error when the root has no children.
            return ProjectExplorerTool.Instance.Analysis3DRootNode.Nodes
                .SingleOrDefault(s => s.Header == linkedTrack.Analysis3DHeader);
        }

        /// <summary>
        /// Gets parent node (analysis node) for linked scan
        /// </summary>
        internal static Analysis3DNodeViewModel GetParent(ILinkedScan linkedScan)
        {
            return ProjectExplorerTool.Instance.Analysis3DRootNode.Nodes
                .SingleOrDefault(s => s.Header == linkedScan.Analysis3DHeader);
        }

        /// <summary>
        /// Gets parent node (analysis node) for cloud
        /// </summary>
        internal static Analysis3DNodeViewModel GetParent(IAnalysis3DCloud cloud)
        {
            return ProjectExplorerTool.Instance.Analysis3DRootNode.Nodes
                .SingleOrDefault(s => s.Header == cloud.Analysis3DHeader);
        }

        /// <summary>
        /// Gets parent node (analysis node) for registered point list
        /// </summary>
        internal static Analysis3DNodeViewModel GetParent(IRegisteredPointList registeredPointList)
        {
            return ProjectExplorerTool.Instance.Analysis3DRootNode.Nodes
                .SingleOrDefault(s => s.Header == registeredPointList.Analysis3DHeader);
        }

        /// <summary>
        /// Gets parent node (analysis node) for registered lines list
        /// </summary>
        internal static Analysis3DNodeViewModel GetParent(IRegisteredLinesList registeredlineList)
        {
            return ProjectExplorerTool.Instance.Analysis3DRootNode.Nodes
                .SingleOrDefault(s => s.Header == registeredlineList.Analysis3DHeader);
        }

        /// <summary>
        /// Same lookup for an overhead line, with the same null and duplicate-header behaviour as
        /// the overloads above.
        /// </summary>
        internal static Analysis3DNodeViewModel GetParent(IOverheadLine overheadLine)
        {
            return ProjectExplorerTool.Instance.Analysis3DRootNode.Nodes
                .SingleOrDefault(s => s.Header == overheadLine.Analysis3DHeader);
        }
    }
}
