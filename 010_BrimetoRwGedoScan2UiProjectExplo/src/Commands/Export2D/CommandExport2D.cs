/*
 * Two commands open modal copy dialogs owned by the application's main window. The first copies
 * into an existing export group and is enabled only when AppArmor.Check(202u) passes and at least
 * one export group exists. The second opens the copy-to-new-group dialog and passes its
 * constructor flag through to that dialog.
 */
using System;
using System.Linq;
using System.Windows;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D
{
    public class ShowCopyToExportDialogCommand : CommandBase
    {
        public RootExport2DNodeViewModel RootNode { get; }

        public ShowCopyToExportDialogCommand()
        {
            // The explorer's 2D exports node is read once here, and construction throws
            // ApplicationException while that node is still null, so the command must be created
            // after the node exists.
            RootNode = ProjectExplorerTool.Instance.Exports2DNode ?? throw new ApplicationException();
            ListenOn(RootNode.Nodes, vm => vm.Count);
        }

        public override bool CanExecute(object parameter)
        {
            return AppArmor.Check(202u) && RootNode.ExportGroups.Any();
        }

        protected override void DoExecute(object parameter)
        {
            CopyToExportGroupView dialog = new CopyToExportGroupView { Owner = Application.Current.MainWindow };
            dialog.ShowDialog();
        }
    }

    public class ShowCopyToNewExportDialogCommand : CommandBase
    {
        private readonly bool _onlyCreateExportGroup;

        public ShowCopyToNewExportDialogCommand(bool onlyCreateExportGroup = false)
        {
            _onlyCreateExportGroup = onlyCreateExportGroup;
        }

        public override bool CanExecute(object parameter)
        {
            return AppArmor.Check(202u);
        }

        protected override void DoExecute(object parameter)
        {
            CopyToNewExportGroupView dialog = new CopyToNewExportGroupView(_onlyCreateExportGroup) { Owner = Application.Current.MainWindow };
            dialog.ShowDialog();
        }
    }
}
