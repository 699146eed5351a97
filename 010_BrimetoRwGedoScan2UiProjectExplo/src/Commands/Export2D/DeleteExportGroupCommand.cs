/*
 * Deletes a whole 2D export group through its view model. It uses the same per-format license
 * rules that apply to single entries: the generation flag always, plus the format flag for WinLue,
 * Elronor and ClearRoute groups.
 */
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D;

public class DeleteExportGroupCommand : CommandBase
{
    private readonly ExportGroupViewModel _exportGroupViewModel;

    public DeleteExportGroupCommand(ExportGroupViewModel exportGroupViewModel)
    {
        _exportGroupViewModel = exportGroupViewModel;
    }

    public override bool CanExecute(object parameter)
    {
        // The group's ExportType picks the extra flag; types outside the three named formats fall
        // through to the generation flag alone.
        return _exportGroupViewModel.ExportType switch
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
        // The command parameter is ignored and true is passed unchanged to DeleteExportGroup.
        _exportGroupViewModel.DeleteExportGroup(true);
    }
}
