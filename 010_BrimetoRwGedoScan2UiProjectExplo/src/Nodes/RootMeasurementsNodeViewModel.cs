/*
 * Builds the measurements branch of the project tree and writes it back to the project. When a
 * project loads, OnProjectLoaded walks the project's scan metadata sorted by measurement name. It
 * creates top-level measurement nodes or nodes under parent groups, and adds scan nodes and linked
 * fix point selections to them. LoadMeasurements then adds measurements that exist only as folders
 * in the scan data and preprocessed directories. A shared set of loaded names keeps this folder
 * pass from duplicating nodes already made from scans. On closing, Synchronize rewrites the
 * current project's metadata lists from the tree, and then Clear empties the tree.
 */
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.Measurement;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.FixPoints;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.LocalPoint;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes
{
    public class RootMeasurementsNodeViewModel : TreeViewNodeViewModel<ITreeViewItemViewModel>
    {
        private ICommand _importRawDataCommand;
        private ICommand _importExternalMeasurementCommand;
        private CommandBase _importCalibrationCommand;

        /// <summary>
        /// Each command is created on first access and then reused.
        /// </summary>
        public ICommand ImportRawDataCommand => _importRawDataCommand ??= new ImportRawDataCommand();

        public ICommand ImportExternalMeasurementCommand => _importExternalMeasurementCommand ??= new ImportExternalMeasurementCommand(this);

        public CommandBase ImportCalibrationCommand => _importCalibrationCommand ??= new ImportCalibrationCommand();

        public RootMeasurementsNodeViewModel() : base("RootMeasurementsNodeViewModel")
        {
            CanBeSelected = false;
            IsExpanded = true;
        }

        /// <summary>
        /// Goes only one level deep: top-level measurements first, then the children of each parent
        /// group; nodes of other types are ignored.
        /// </summary>
        public IEnumerable<MeasurementNodeViewModel> GetMeasurementNodes()
        {
            return this.Nodes.OfType<MeasurementNodeViewModel>().Concat(this.Nodes.OfType<ParentMeasurementNodeViewModel>().SelectMany(m => m.Nodes));
        }

        /// <summary>
        /// Order matters: Synchronize reads the current nodes, so calling Clear first would write
        /// empty metadata lists to the project.
        /// </summary>
        public void OnProjectClosing()
        {
            Synchronize();
            Clear();
        }

        public void Synchronize()
        {
            var measurements = GedoScan2Project.Current?.MeasurementsMetadata;
            var parents = GedoScan2Project.Current?.MeasurementParentMetaData;
            // Without a current project, or if either list is null, the project's metadata is left
            // untouched.
            if (measurements == null || parents == null)
            {
                return;
            }
            // Both lists are rebuilt from scratch, so the tree alone decides what is saved. A
            // parent group is saved with its header as its name and its children's metadata in
            // tree order.
            parents.Clear();
            measurements.Clear();
            foreach (var node in this.Nodes)
            {
                if (node is MeasurementNodeViewModel m)
                    measurements.Add(m.Metadata);
                else
                {
                    if (node is ParentMeasurementNodeViewModel parent)
                        parents.Add(new MeasurementParentMetaData(parent.Nodes.Select(n => n.Metadata).ToList(), parent.Header));
                }
            }
        }

        public void OnProjectLoaded(ProjectChangedEventArgs e)
        {
            var arg = e.Project;
            var db = arg.Database;
            var metadata = arg.MeasurementsMetadata;
            // Holds names already shown so that the folder pass skips them; matching ignores case,
            // so a folder "a" counts as loaded when "A" was.
            var loadedMeasurements = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            MeasurementNodeViewModel measurementNode = null;
            MeasurementMetadata meta = null;
            var parentNodes = new List<ParentMeasurementNodeViewModel>();
            // A parent node is prepared for every parent group not already in the tree, but it
            // joins the tree only once it receives a child measurement.
            foreach (var parentMetaData in arg.MeasurementParentMetaData)
            {
                if (this.Nodes.OfType<ParentMeasurementNodeViewModel>().FirstOrDefault(n => n.Header == parentMetaData.Name) == null)
                    parentNodes.Add(new ParentMeasurementNodeViewModel(parentMetaData.Name));
            }
            // Sorting keeps all scans of one measurement together, so measurementNode and meta
            // carry over from the previous scan and a node is looked up only when the name
            // changes.
            foreach (var scan in arg.SdeMetaDataDictionary.Values.OrderBy(m => m.Measurement))
            {
                var measurementName = scan.Measurement;
                // For a child measurement the header is its short name rather than the scan's
                // combined name, so this branch runs again for each of its scans and finds the
                // node already under the parent.
                if (measurementNode == null || measurementNode.Header != measurementName)
                {
                    meta = metadata.FirstOrDefault(f => f != null && f.Name == measurementName);
                    MeasurementParentMetaData parentNode = null;
                    if (meta == null)
                    {
                        // Scans of a child measurement carry the combined name "parent-child"; for
                        // example, parent "North" with child "M1" matches the scan measurement
                        // "North-M1".
                        parentNode = arg.MeasurementParentMetaData.FirstOrDefault(n => n.MeasurementMetadata
                            .Select(m => n.Name + "-" + m.Name).Contains(measurementName));
                        if (parentNode != null)
                        {
                            var parent = parentNodes.FirstOrDefault(n => n.Header == parentNode?.Name);
                            meta = parentNode.MeasurementMetadata.FirstOrDefault(n => parentNode.Name + "-" + n.Name == measurementName);
                            if (meta == null)
                                continue;
                            measurementNode = parent?.Nodes.FirstOrDefault(n => n.Header == meta.Name);
                            if (measurementNode == null)
                            {
                                measurementNode = new MeasurementNodeViewModel(db, meta.Name, meta);
                                if (parent != null)
                                {
                                    parent.Add(measurementNode);
                                    if (!Contains(parent))
                                        Add(parent);
                                }
                                // MotherNode is set even when no prepared parent was found; it is
                                // then null, and the node is not added to the tree.
                                measurementNode.MotherNode = parent;
                            }
                            // Both the group name and the combined name are recorded, so neither
                            // is loaded again as a top-level folder.
                            loadedMeasurements.Add(parentNode.Name);
                            loadedMeasurements.Add(measurementName);
                        }
                        else
                        {
                            // A measurement with scans but no saved metadata still gets a node,
                            // with new metadata under its own name.
                            meta = new MeasurementMetadata(measurementName);
                        }
                    }
                    if (parentNode == null)
                    {
                        measurementNode = new MeasurementNodeViewModel(db, measurementName, meta);
                        loadedMeasurements.Add(measurementName);
                        Add(measurementNode);
                    }
                    // Rebuilds the linked fix point node from the saved point selection by pairing
                    // each local coordinate with the offset stored under the same key; the node is
                    // added only if the measurement has none yet.
                    if (meta.PointSelection != null)
                    {
                        var localPoints = meta.PointSelection.LocalCoordinates
                            .ToDictionary(p => p.Key, p => new LocalPointWithTarget(p.Value, meta.PointSelection.LocalOffsets[p.Key]));
                        var linkedfixPoints = new LinkedFixPointSelection(meta.PointSelection.FixPointNodeHeader,
                            localPoints, meta.PointSelection.FixPointNodeHeader, measurementNode.UniqueName);
                        if (!measurementNode.Nodes.OfType<LinkedFixPointSelection>().Any())
                            measurementNode.Nodes.Add(linkedfixPoints);
                    }
                }
                // Point count and bounding box come from the scan stored in the database, so each
                // scan id in the metadata must exist there.
                var scanId = db.GetScan(scan.ScanId);
                var pointCount = scanId.PointCount;
                var bb = scanId.BoundingBox;
                var scanNode = new ScanNodeViewModel(meta, scan, pointCount, bb);
                measurementNode.Add(scanNode);
            }

            // The folder pass runs after the scan pass so that measurements without scans still
            // appear; the preprocessed directory is read second and skips names already loaded
            // from scan data.
            LoadMeasurements(arg.ScanDataDirectory, loadedMeasurements, db, metadata);
            LoadMeasurements(arg.PreprocessedDirectory, loadedMeasurements, db, metadata);
        }

        private void LoadMeasurements(string directory, HashSet<string> loadedMeasurements, Database db, List<MeasurementMetadata> metadata)
        {
            var measurementRoot = new DirectoryInfo(directory);
            // A missing directory adds nothing.
            if (!measurementRoot.Exists)
                return;
            // Each subdirectory name is treated as a measurement name.
            foreach (var di in measurementRoot.EnumerateDirectories())
            {
                var measurementName = di.Name;
                if (!loadedMeasurements.Contains(measurementName))
                {
                    var meta = metadata.FirstOrDefault(f => f != null && f.Name == measurementName);
                    if (meta == null)
                    {
                        var parent = GedoScan2Project.Current.MeasurementParentMetaData
                            .FirstOrDefault(n => n.MeasurementMetadata
                                .Select(m => n.Name + "-" + m.Name).Contains(measurementName));
                        // A folder with a combined parent and child name goes under its parent
                        // group; the group joins the tree here if the scan pass did not add it.
                        if (parent != null)
                        {
                            meta = parent.MeasurementMetadata.First(m => parent.Name + "-" + m.Name == measurementName);
                            var parentNode = Nodes.OfType<ParentMeasurementNodeViewModel>()
                                .SingleOrDefault(p => p.Header == parent.Name);
                            if (parentNode == null)
                            {
                                parentNode = new ParentMeasurementNodeViewModel(parent.Name);
                                Add(parentNode);
                            }
                            var nodeNew = new MeasurementNodeViewModel(db, meta.Name, meta)
                            {
                                MotherNode = parentNode
                            };
                            parentNode.Add(nodeNew);
                            // The node's UniqueName, not the folder name, is recorded here as
                            // loaded.
                            loadedMeasurements.Add(nodeNew.UniqueName);
                            continue;
                        }
                    }

                    // Reached for folders with saved metadata and for folders matching no parent
                    // group; in the second case meta stays null.
                    var node = new MeasurementNodeViewModel(db, measurementName, meta);
                    Add(node);
                    loadedMeasurements.Add(measurementName);
                }
            }
        }
    }
}
