/*
 * Moves profiles into a 2D profile group. With the dialog constructor, it uses the dialog's view
 * model, which for a new group is validated first. With the id constructor, it uses a fresh view
 * model that targets the given group id. Enabling requires the 2D profile licence and no
 * validation errors on the dialog's view model.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Profiles2D;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Profiles2D;

public class MoveToProfileGroupCommand : CommandBase
{
  private readonly MoveToProfileGroupViewModel _moveToProfileGroupViewModel;
  /// <summary>
  /// Set only by the id constructor; with the dialog constructor it stays 0, and that value is what
  /// the move receives.
  /// </summary>
  private readonly long _profileGroupID;
  private readonly bool _isNew;

  public MoveToProfileGroupCommand(MoveToProfileGroupViewModel moveToProfileGroupViewModel, bool isNew)
  {
    _isNew = isNew;
    _moveToProfileGroupViewModel = moveToProfileGroupViewModel;
    ListenOnValidationErrors(moveToProfileGroupViewModel);
  }

  public MoveToProfileGroupCommand(long profileGroupID)
  {
    _profileGroupID = profileGroupID;
  }

  /// <inheritdoc />
  public override bool CanExecute(object parameter)
  {
    if (!AppArmor.Check(AppArmor.FEATURE_2D_PROFILE))
      return false;

    // With no dialog view model (id constructor), HasErrors gives null, which is not true, so the
    // command stays enabled.
    return _moveToProfileGroupViewModel?.HasErrors != true;
  }

  /// <inheritdoc />
  protected override void DoExecute(object parameter)
  {
    if (_isNew)
    {
      // For a new group, all fields are validated on execute, and any error stops here before the
      // window is closed.
      _moveToProfileGroupViewModel.ValidateAll();

      if (_moveToProfileGroupViewModel.HasErrors)
      {
        return;
      }
    }

    // This default view model is used only on the id path; a dialog view model replaces it when
    // present.
    var moveReferenceProfileViewModel = new MoveToProfileGroupViewModel(false, false);

    if (_moveToProfileGroupViewModel is not null)
    {
      moveReferenceProfileViewModel = _moveToProfileGroupViewModel;
    }

    (parameter as System.Windows.Window)?.Close();
    // The window passed as parameter is closed first, and then the move runs with _profileGroupID.
    moveReferenceProfileViewModel.MoveToProfileGroup(_profileGroupID);
  }
}
