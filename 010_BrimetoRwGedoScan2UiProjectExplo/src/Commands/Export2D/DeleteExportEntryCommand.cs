/*
 * Deletes one 2D export entry through its view model. The command is enabled only when the 3D
 * model generation license flag is set. WinLue, Elronor and ClearRoute entries also need the
 * license flag for that export format.
 */
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D;

public class DeleteExportEntryCommand : CommandBase
{
    private readonly ExportEntryViewModel _exportEntryViewModel;

    public DeleteExportEntryCommand(ExportEntryViewModel exportEntryViewModel)
    {
        _exportEntryViewModel = exportEntryViewModel;
    }

    public override bool CanExecute(object parameter)
    {
        // Same license mapping as the group delete and export commands: any other export type,
        // such as DXF, needs only the generation flag.
        return _exportEntryViewModel.ExportType switch
        {
            ExportType.WinLue => AppArmor.Check((uint)AppArmorFlags.GENERATE_MODEL_3D) &&
                                 AppArmor.Check((uint)AppArmorFlags.EXPORT_WINLUE),
            ExportType.DanishElronor => AppArmor.Check((uint)AppArmorFlags.GENERATE_MODEL_3D) &&
                                            AppArmor.Check((uint)AppArmorFlags.EXPORT_ELRONOR),
            ExportType.DanishClearRoute => AppArmor.Check((uint)AppArmorFlags.GENERATE_MODEL_3D) &&
                                           AppArmor.Check((uint)AppArmorFlags.EXPORT_CLEARANCE_GAUGING_RESULTS),
            _ => AppArmor.Check((uint)AppArmorFlags.GENERATE_MODEL_3D)
        };
    }

    protected override void DoExecute(object parameter)
    {
        // No confirmation is asked and the command parameter is ignored; removal is left entirely
        // to the view model.
        _exportEntryViewModel.DeleteExportEntry();
    }
}
