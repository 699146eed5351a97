/*
 * Runs preprocessing for an IMU series by delegating to its first child's PreprocessingCommand,
 * after refusing if any child measurement has a scan in use.
 */
using System.Linq;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.ImuMeasurements;

public class ImuPreprocessCommand : CommandBase
{
    private readonly ParentMeasurementNodeViewModel _imuNode;

    public ImuPreprocessCommand(ParentMeasurementNodeViewModel imuNode)
    {
        _imuNode = imuNode;
        ListenToAppArmorChanges();
        ListenOn<ParentMeasurementNodeViewModel, bool>(_imuNode, vm => vm.HasBusyChildren);
    }

    /// <summary>
    /// Either license check is enough, and the command is disabled while any child is busy.
    /// </summary>
    public override bool CanExecute(object? parameter) =>
        (AppArmor.Check(201) || AppArmor.Check(202)) && !_imuNode.HasBusyChildren;

    protected override void DoExecute(object? parameter)
    {
        // The first child with a scan in use shows the in-use dialog and stops the whole command,
        // so no preprocessing starts.
        foreach (MeasurementNodeViewModel node in _imuNode.Nodes)
        {
            var scanNode = node.EnumerateScansInUse().FirstOrDefault();
            if (scanNode != null)
            {
                DeleteMeasurementCommand.ShowScanInUseDialog(scanNode);
                return;
            }
        }

        // this should be always a sub-node of type 'local'
        _imuNode.Nodes.First().PreprocessingCommand.Execute(parameter);
    }
}
