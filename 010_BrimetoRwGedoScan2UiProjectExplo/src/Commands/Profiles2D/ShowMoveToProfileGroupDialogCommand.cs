using System.Linq;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Profiles2D;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Profiles2D;

public class ShowMoveToProfileGroupDialogCommand : CommandBase
{
  public ShowMoveToProfileGroupDialogCommand()
  {
    RootNode = ProjectExplorerTool.Instance.Profiles2DNode
               ?? throw new System.ApplicationException();

    ListenOn(RootNode.Nodes, vm => vm.Count);
  }

  /// <inheritdoc />
  public override bool CanExecute(object parameter)
  {
    if (!AppArmor.Check(AppArmor.FEATURE_2D_PROFILE))
      return false;

    return RootNode.ProfileGroups.Count() > 1;
  }

  public RootProfiles2DNodeViewModel RootNode { get; }

  /// <inheritdoc />
  protected override void DoExecute(object parameter)
  {
    var view = new MoveToProfileGroupView()
    {
#if !DEBUG
        Owner = System.Windows.Application.Current.MainWindow
#endif
    };
    view.ShowDialog();
  }
}
