/*
 * Renames a 2D profile group to the text given as command parameter. The group is fixed at
 * construction and its view model does the renaming. The command is enabled only with the 2D
 * profile licence feature.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Profiles2D;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Profiles2D;

public class RenameProfileGroupCommand : CommandBase
{
  private readonly ProfileGroupViewModel _profileGroupViewModel;

  public RenameProfileGroupCommand(ProfileGroupViewModel profileGroupViewModel)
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
    // The new name is the parameter's ToString result, so a string parameter is used unchanged.
    _profileGroupViewModel.RenameProfileGroup(parameter.ToString());
  }
}
