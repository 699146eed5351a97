/*
 * Loads reference (fix) points from a CSV file into dictionaries keyed by point ID, one for
 * coordinates and one for codes. It also defines a lightweight node that links a set of local
 * points to a fix point node and a measurement by their names.
 */
using System.IO;
using System.Windows.Input;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.FixPoints;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.LocalPoint;
using Brimeto.Rw.IO.CsvFiles.ReferencePoints;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.FixPoints
{
    /// <summary>
    /// Interaction logic for FixPointsNodeView.xaml
    /// </summary>
    public partial class FixPointsNodeView
    {
        public FixPointsNodeView()
        {
            InitializeComponent();
        }
    }

    public class FixPointsNodeViewModel : ObservableFileLoaderTreeViewItemViewModel, IReferencePointDictionary
    {
        /// <summary>
        /// This stays null until LoadContent has run, so ReferencePoints can return null before the
        /// file is loaded.
        /// </summary>
        private Dictionary<string, Point3D> _referencePoints;
        private CommandBase _deleteSelfCommand;

        public FixPointsNodeViewModel(string fileName, string fullPath)
            : base(fileName, fullPath)
        {
            CanBeSelected = true;
        }

        #region IReferencePointDictionary Implementation

        public Dictionary<string, Point3D> ReferencePoints => _referencePoints;

        public Dictionary<string, string> Codes { get; private set; }

        #endregion

        /// <summary>
        /// Reads every CSV item into a list before the reader is disposed. It then builds both
        /// dictionaries from the same list, so they share one key set.
        /// </summary>
        protected override void LoadContent(FileStream stream)
        {
            List<ReferencePoint> referencePoints;

            using (var rpReader = new ReferencePointsReader(stream))
            {
                referencePoints = rpReader
                    .ReadCsvItems()
                    .ToList();
            }

            // ToDictionary throws ArgumentException on a repeated point ID. Because this runs
            // before Codes is assigned, a duplicate leaves both the old points and the old codes
            // in place.
            this._referencePoints = referencePoints.ToDictionary(r => r.Id, r => r.Point);
            this.Codes = referencePoints.ToDictionary(r => r.Id, r => r.Code);
        }

        /// <summary>
        /// Returns the header, so the node shows its file name wherever it is turned into a string.
        /// </summary>
        public override string ToString()
        {
            return this.Header;
        }

        public ICommand DeleteSelfCommand => _deleteSelfCommand ??= new DeleteFixPointsCommand(this);
    }

    /// <summary>
    /// Refers to the fix point node and the measurement only by header and name strings, not by
    /// object references, so lookups must resolve them by name.
    /// </summary>
    public class LinkedFixPointSelection : TreeViewNodeViewModel, IMeasurement
    {
        public LinkedFixPointSelection(string header, Dictionary<string, LocalPointWithTarget> localCoordinates, string fixPointNode, string measurementNodeName)
            : base(header)
        {
            LocalCoordinates = localCoordinates;
            FixPointNodeHeader = fixPointNode;
            MeasurementNodeName = measurementNodeName;
        }

        public Dictionary<string, LocalPointWithTarget> LocalCoordinates { get; }
        public string FixPointNodeHeader { get; }
        public string MeasurementNodeName { get; }

        #region IMeasurement Implementation

        /// <summary>
        /// Both statuses are constant: the selection always reports content and an existing file,
        /// whatever its dictionary holds.
        /// </summary>
        public MeasurementContentStatus ContentStatus => MeasurementContentStatus.HasContent;
        public FileContentStatus FileContentStatus => FileContentStatus.FileExists;

        #endregion
    }
}
