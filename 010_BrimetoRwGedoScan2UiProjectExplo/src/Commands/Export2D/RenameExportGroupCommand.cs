/*
 * Renames a 2D export group to the text passed as the command parameter, when the 3D model
 * generation license flag is set.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D;

public class RenameExportGroupCommand : CommandBase
{
    private readonly ExportGroupViewModel _exportGroupViewModel;

    public RenameExportGroupCommand(ExportGroupViewModel exportGroupViewModel)
    {
        _exportGroupViewModel = exportGroupViewModel;
    }

    public override bool CanExecute(object parameter)
    {
        return AppArmor.Check((uint)AppArmorFlags.GENERATE_MODEL_3D);
    }

    protected override void DoExecute(object parameter)
    {
        // A null parameter does nothing; any other object is used through its ToString text.
        if(parameter is not null) _exportGroupViewModel.RenameExportGroup(parameter.ToString()!);
    }
}
