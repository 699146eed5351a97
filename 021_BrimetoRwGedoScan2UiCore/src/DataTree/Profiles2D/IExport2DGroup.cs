/*
 * Parent group of 2D exports, offering a header, selection of all its nodes and a rename-dialog
 * command.
 */
using System.Windows.Input;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;

/// <summary>
/// Common behavior for the parent group of 2D exports.
/// </summary>
public interface IExport2DGroup
{
    string Header { get; }

    void SelectAllNodes();

    ICommand ShowRenameDialogCommand { get; }
}
