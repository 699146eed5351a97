/*
 * Finds, creates, lists, removes and names measurement entries in the project explorer tree. Every
 * method reads the tree through GetProjectExplorer, so each call fails with
 * InvalidOperationException when no explorer instance exists. The methods work on the measurements
 * root and on the parent measurement nodes that group child measurements. Lookups by name ignore
 * case under the current culture, while the track lookup compares exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.Wpf.Core.ViewModels;


namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services
{
    public static class MeasurementsService
    {
        /// <summary>
        /// Only direct children of the measurements root are checked, so a measurement nested under
        /// a parent measurement node is not found here.
        /// </summary>
        public static bool Contains(string uniqueMeasurementName)
        {
            var projectExplorer = GetProjectExplorer();

            return projectExplorer.MeasurementsRootNode.Nodes.Any(
                a => string.Equals(
                    a.Header,
                    uniqueMeasurementName,
                    StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// A null track or a null track name gives false with a null out value. Only root-level
        /// MeasurementNodeViewModel children are searched, the names must match exactly, and the
        /// first match wins.
        /// </summary>
        public static bool TryGetMeasurementFromTrack(ILinkedTrack track, out MeasurementNodeViewModel measurement)
        {
            var trackName = track?.Name;

            if (trackName == null)
            {
                measurement = null;
                return false;
            }

            var projectExplorer = GetProjectExplorer();

            measurement = projectExplorer.MeasurementsRootNode.Nodes.OfType<MeasurementNodeViewModel>()
                .FirstOrDefault(
                    f => f.TrackNode?.Name == trackName);

            return measurement != null;
        }

        /// <summary>
        /// The search runs in three steps: root measurement nodes via GetMeasurementNodes, then
        /// children of every parent measurement node, and last a new node. The new node is appended
        /// to the root, so a second call with the same name returns it instead of adding a
        /// duplicate.
        /// </summary>
        public static MeasurementNodeViewModel GetOrAdd(string uniqueMeasurementName)
        {
            var projectExplorer = GetProjectExplorer();

            var measurementNode = projectExplorer.MeasurementsRootNode.GetMeasurementNodes().FirstOrDefault(
                a => string.Equals(
                    a.Header,
                    uniqueMeasurementName,
                    StringComparison.CurrentCultureIgnoreCase));

            if (measurementNode != null)
            {
                return measurementNode;
            }

            // This second pass reaches measurements nested one level under parent measurement
            // nodes, using the same case-insensitive comparison.
            measurementNode = projectExplorer.MeasurementsRootNode.Nodes.OfType<ParentMeasurementNodeViewModel>()
                .SelectMany(p => p.Nodes)
                .FirstOrDefault(
                    a => string.Equals(
                        a.Header,
                        uniqueMeasurementName,
                        StringComparison.CurrentCultureIgnoreCase));

            if (measurementNode != null)
            {
                return measurementNode;
            }

            // The new node always goes to the root level, never under a parent node, and uses the
            // current project's database.
            measurementNode =
                new MeasurementNodeViewModel(GedoScan2Project.Current.Database, uniqueMeasurementName, null);

            projectExplorer.MeasurementsRootNode.Add(measurementNode);
            return measurementNode;
        }

        /// <summary>
        /// Headers of root children only, in tree order and including parent nodes' headers; nested
        /// measurements are not listed.
        /// </summary>
        public static string[] GetExistingNames()
        {
            return GetProjectExplorer().MeasurementsRootNode.Nodes.Select(measurementNode => measurementNode.Header)
                .ToArray();
        }

        /// <summary>
        /// A node is removed only when its ContentStatus is None; any other status leaves the tree
        /// unchanged.
        /// </summary>
        public static void RemoveIfEmpty(MeasurementNodeViewModel measurementNode)
        {
            if (measurementNode.ContentStatus != MeasurementContentStatus.None)
            {
                return;
            }

            // remove empty measurement
            if (measurementNode.MotherNode == null)
            {
                GetProjectExplorer().MeasurementsRootNode.Nodes.Remove(measurementNode);
                return;
            }

            measurementNode.MotherNode?.Nodes.Remove(measurementNode);
        }

        /// <summary>
        /// Each child's preprocessed-data status is refreshed before IsLocalImuNode is read. The
        /// loop stops at the first local node, so later children are not refreshed. When no child
        /// is local, the result falls back to imuNode.FirstOrDefault().
        /// </summary>
        public static MeasurementNodeViewModel GetLocalMeasurementNode(ParentMeasurementNodeViewModel imuNode)
        {
            // use already existing
            foreach (var measurementNode in imuNode.Nodes)
            {
                measurementNode.UpdatePreprocessedDataContentStatus();

                if (measurementNode.IsLocalImuNode)
                {
                    return measurementNode;
                }
            }

            return imuNode.FirstOrDefault();
        }

        /// <summary>
        /// Returns the tag plus one more than the highest numeric suffix after the last underscore
        /// among the children's headers; the header prefix is ignored. For example, children "a_0",
        /// "b_3" and "x" give max 3 and therefore "tag_4". A null node, or one with no numbered
        /// child, gives "tag_0" because maxNode starts at -1.
        /// </summary>
        public static string GenerateNextNodeName(string tag, ParentMeasurementNodeViewModel? node)
        {
            if (node == null)
            {
                return tag + "_0";
            }

            var maxNode = -1;

            foreach (var measNode in node.Nodes)
            {
                var index = measNode.Header.LastIndexOf('_') + 1;

                // LastIndexOf returns -1 when there is no underscore, so index 0 is skipped. Index
                // 1 means a leading underscore such as "_5". Index equal to Length means a
                // trailing underscore, which leaves an empty suffix.
                if (index <= 1 || index >= measNode.Header.Length)
                {
                    continue;
                }

                var count = measNode.Header.Length - index;
                // Non-numeric suffixes, and suffixes too large for an int, fail to parse and are
                // skipped.
                if (!int.TryParse(measNode.Header.Substring(index, count), out var n))
                {
                    continue;
                }

                maxNode = Math.Max(maxNode, n);
            }

            return $"{tag}_{maxNode + 1}";
        }

        private static ProjectExplorerTool GetProjectExplorer()
        {
            return ProjectExplorerTool.Instance ??
                   throw new System.InvalidOperationException("ProjectExplorerTool.Instance is null");
        }
    }
}
