/*
 * Ends rename mode on the tree node it was built with by clearing IsInEditMode.
 */
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands;

public class HideRenameDialogCommand : CommandBase
{
    private readonly EditableTreeViewNodeViewModel _treeViewNodeViewModel;

    public HideRenameDialogCommand(EditableTreeViewNodeViewModel treeViewNodeViewModel)
    {
        _treeViewNodeViewModel = treeViewNodeViewModel;
    }

    public override bool CanExecute(object parameter)
    {
        // Returns true regardless of the parameter, so the command is always executable.
        return true;
    }

    protected override void DoExecute(object parameter)
    {
        _treeViewNodeViewModel.IsInEditMode = false;
    }
}
