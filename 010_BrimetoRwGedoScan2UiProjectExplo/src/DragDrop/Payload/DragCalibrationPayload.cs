/*
 * Carries the scan geometry of one finished calibration node to a measurement node, where it is
 * loaded through that measurement's LoadCalibrationCommand. TryDrag builds a payload only for a
 * single selected calibration that has a result, so the constructor's throw guards against a node
 * whose result is null. Moving is the only allowed effect.
 */
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Calibrations;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.DragDrop.Payload;

class DragCalibrationPayload : IDragDropPayload {
    public static bool TryDrag(DataTreeSelection selection, out IDragDropPayload? payload) {
        // Requires exactly one item, with Calibration as the selected type.
        if (selection.Count == 1 && selection.SelectedTypes == DataTreeNodes.Calibration) {
            CalibrationNodeViewModel? calibrationNode
                = selection.SelectedItems
                           .OfType<CalibrationNodeViewModel>()
                           .FirstOrDefault();
            if (calibrationNode != null && calibrationNode.HasCalibrationResult) {
                payload = new DragCalibrationPayload(calibrationNode);
                return true;
            }
        }

        payload = null;
        return false;
    }

    private DragCalibrationPayload(CalibrationNodeViewModel calibrationNode) {
        ScanGeometry = calibrationNode.CalibrationResult
                       ?? throw new NotSupportedException(
                           "cannot drag incomplete calibration");
    }

    public DragDropEffects AllowedEffects => DragDropEffects.Move;
    public ScanGeometry ScanGeometry { get; }

    public void DragOver(IDropInfo dropInfo) {
        // A measurement target is highlighted only when its command accepts this geometry; any
        // other target leaves the drop info untouched.
        if (dropInfo.TargetItem is MeasurementNodeViewModel trackNodeViewModel
            && trackNodeViewModel.LoadCalibrationCommand
                                 .CanExecute(ScanGeometry)) {
            dropInfo.Effects = DragDropEffects.Move;
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
        }
    }

    public void Drop(IDropInfo dropInfo, ProjectExplorerTool explorer) {
        if (dropInfo.TargetItem is MeasurementNodeViewModel trackNodeViewModel) {
            trackNodeViewModel.LoadCalibrationCommand.Execute(ScanGeometry);
        }
    }

    /// <summary>
    /// Gives the text that StartDrag writes to its log.
    /// </summary>
    public override string? ToString() {
        return ScanGeometry.ToString();
    }
}
