using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Profiles2D;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Profiles2D;

public class ShowMoveToNewProfileGroupDialogCommand : CommandBase
{
  private readonly bool _onlyCreateProfileGroup;

  public ShowMoveToNewProfileGroupDialogCommand(bool onlyCreateProfileGroup = false)
  {
    _onlyCreateProfileGroup = onlyCreateProfileGroup;
  }

  /// <inheritdoc />
  public override bool CanExecute(object parameter)
  {
    return AppArmor.Check(AppArmor.FEATURE_2D_PROFILE);
  }

  /// <inheritdoc />
  protected override void DoExecute(object parameter)
  {
    var view = new MoveToNewProfileGroupView(_onlyCreateProfileGroup)
    {
#if !DEBUG
        Owner = System.Windows.Application.Current.MainWindow
#endif
    };

    view.ShowDialog();
  }
}
