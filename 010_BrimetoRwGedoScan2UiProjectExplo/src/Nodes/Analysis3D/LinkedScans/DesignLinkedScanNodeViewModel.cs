/*
 * Design-time linked scan node filled with placeholder values: an empty scan id, a fixed point
 * count, named measurement metadata and a scan geometry built from a default device. This lets the
 * view show sample data.
 */
using System;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.GedoScan2.IO.Project.Measurement;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedScans
{
    public class DesignLinkedScanNodeViewModel : LinkedScanNodeViewModel
    {
        internal DesignLinkedScanNodeViewModel() : base("Analysis Parent",
                                                        Guid.Empty,
                                                        "This Name",
                                                        987654321L,
                                                        new MeasurementMetadata("Measurement Parent"),
                                                        new ScanGeometryViewModel(new ScanGeometry(new ScanGeometryDevice())))
        {
        }
    }
}
