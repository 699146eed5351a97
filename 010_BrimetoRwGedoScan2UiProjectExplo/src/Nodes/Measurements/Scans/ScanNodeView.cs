/*
 * Builds the explorer tree node for one scan of a measurement, holding its point count, 3D bounds,
 * scan geometry and ID. The constructor checks that the scan and measurement metadata belong
 * together before storing anything. The node implements IScan for other code and lazily creates
 * one export command bound to itself.
 */
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.Preprocessing;
using Brimeto.Rw.GedoScan2.IO.Project.Measurement;
using Brimeto.Rw.GedoScan2.IO.Project.SDE;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Shared;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Sde.Ext;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans
{
    /// <summary>
    /// Interaction logic for ScanNodeView.xaml
    /// </summary>
    public partial class ScanNodeView
    {
        public ScanNodeView()
        {
            InitializeComponent();
        }
    }

    public class ScanNodeViewModel : TreeViewItemViewModel, IScan
    {
        private CommandBase _exportScansCommand;

        public ScanNodeViewModel(
            MeasurementMetadata measurementMetadata, 
            SdeScanMetaData scanMetadata,
            long pointCount, Rect3D bounds)
            : base(scanMetadata?.Name)
        {
            ArgumentNullException.ThrowIfNull(scanMetadata);
            ArgumentNullException.ThrowIfNull(measurementMetadata);

            // This is a substring test, not equality: any scan whose Measurement text contains the
            // measurement name is accepted. Otherwise construction fails with ArgumentException.
            if (!scanMetadata.Measurement.Contains(measurementMetadata.Name))
                throw new ArgumentException($"measurement metadata '{measurementMetadata.Name}' does not match scan metadata '{scanMetadata.Measurement}'");

            this.MeasurementMetadata = measurementMetadata;

            var geo = measurementMetadata.GetScanGeometry();
            // When the measurement has no scan geometry, ScanGeometry stays null, so callers must
            // handle a node without geometry.
            if(geo != null)
                this.ScanGeometry = new ScanGeometryViewModel(geo);

            this.ScanId = scanMetadata.ScanId;
            this.PointCount = pointCount;
            this.Bounds = bounds;
        }

        #region IScan Implementation

        /// <summary>
        /// Header comes from scanMetadata.Name passed to the base constructor, so Name and the
        /// decoded DeviceId both follow the scan's name.
        /// </summary>
        public string Name => this.Header;

        public int DeviceId => ScansMetadata.DecodeDeviceId(this.Header);

        public MeasurementMetadata MeasurementMetadata { get; internal set; }
        public ScanGeometryViewModel ScanGeometry { get; }

        #endregion

        public string Measurement => MeasurementMetadata.Name;

        public Guid ScanId { get; }

        public long PointCount { get; }

        public Rect3D Bounds { get; }

        public CommandBase ExportScansCommand
        {
            get
            {
                // Created on first access and then cached, so every binding shares one command
                // instance.
                return _exportScansCommand ??= new ExportScansCommand(this);
            }
        }
    }
}
