/*
 * Puts a project explorer tree node into inline edit mode so it can be renamed, gated by licence
 * modules. Export groups of some export types need an extra module, while every other node needs
 * only the data editing module.
 */
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands
{
    public class ShowRenameDialogCommand : CommandBase
    {
        private readonly EditableTreeViewNodeViewModel _treeViewNodeViewModel;

        public ShowRenameDialogCommand(EditableTreeViewNodeViewModel treeViewNodeViewModel)
        {
            _treeViewNodeViewModel = treeViewNodeViewModel;
        }

        public override bool CanExecute(object parameter)
        {
            // For WinLUE, Bd and CRoute export groups the editing module and a type-specific
            // module must both be present; other export types fall back to the plain editing
            // check.
            if (_treeViewNodeViewModel is ExportGroupViewModel exportGroupViewModel)
            {
                switch (exportGroupViewModel.ExportType)
                {
                    case ExportType.WinLUE:
                        return AppArmor.Check(AppModule.GedoDataEditingModule) && AppArmor.Check(203u);
                    case ExportType.Bd:
                        return AppArmor.Check(AppModule.GedoDataEditingModule) && AppArmor.Check(AppModule.Export2DElroNor);
                    case ExportType.CRoute:
                        return AppArmor.Check(AppModule.GedoDataEditingModule) && AppArmor.Check(AppModule.Export2DClearRoute);
                    default:
                        return AppArmor.Check(AppModule.GedoDataEditingModule);
                }
            }
            return AppArmor.Check(AppModule.GedoDataEditingModule);
        }

        protected override void DoExecute(object parameter)
        {
            // Setting the flag is the command's whole effect; the rename itself goes through the
            // node's edit mode.
            _treeViewNodeViewModel.IsInEditMode = true;
        }
    }
}
