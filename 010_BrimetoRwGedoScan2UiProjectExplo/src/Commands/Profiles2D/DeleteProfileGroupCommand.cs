/*
 * Removes a 2D profile group by handing it to the root 2D profiles node of the project explorer.
 * The command is enabled only with the 2D profile licence feature. The group is fixed at
 * construction and the command parameter is ignored.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Profiles2D;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Profiles2D;

public class DeleteProfileGroupCommand : CommandBase
{
  private readonly ProfileGroupViewModel _profileGroupViewModel;

  public DeleteProfileGroupCommand(ProfileGroupViewModel profileGroupViewModel)
  {
    _profileGroupViewModel = profileGroupViewModel;
  }

  /// <inheritdoc />
  public override bool CanExecute(object parameter)
  {
    return AppArmor.Check(AppArmor.FEATURE_2D_PROFILE);
  }

  /// <inheritdoc />
  protected override void DoExecute(object parameter)
  {
    // Removal goes through the root profiles node of the explorer singleton, not through the group
    // itself.
    ProjectExplorerTool.Instance.Profiles2DNode.DeleteProfileGroup(_profileGroupViewModel);
  }
}
