/*
 * Deletes one 2D profile entry; the entry's own view model does the deletion and the command
 * parameter is ignored. The command is available only while the 2D profile licence feature is
 * active.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Profiles2D;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Profiles2D;

public class DeleteProfileEntryCommand : CommandBase
{
  private readonly ProfileEntryViewModel _profileEntryViewModel;

  public DeleteProfileEntryCommand(ProfileEntryViewModel profileEntryViewModel)
  {
    _profileEntryViewModel = profileEntryViewModel;
  }

  /// <inheritdoc />
  public override bool CanExecute(object parameter)
  {
    // The licence is checked each time the command's state is queried.
    return AppArmor.Check(AppArmor.FEATURE_2D_PROFILE);
  }

  /// <inheritdoc />
  protected override void DoExecute(object parameter)
  {
    _profileEntryViewModel.DeleteProfileEntry();
  }
}
