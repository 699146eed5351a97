/*
 * Adds a new 3D analysis node under the given root. The command is enabled when either of two
 * AppArmor checks passes. It asks for a name in a validated text input dialog and adds an
 * Analysis3DNodeViewModel with that header.
 */
using System;
using System.Linq;
using System.Windows;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Windows.TextInputDialog;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands;

public class CreateNewAnalysisCommand : CommandBase
{
    private readonly RootAnalysis3DNodeViewModel _rootAnalysis3D;

    public CreateNewAnalysisCommand(RootAnalysis3DNodeViewModel rootAnalysis3D)
    {
        _rootAnalysis3D = rootAnalysis3D;
    }

    public override bool CanExecute(object parameter)
    {
        return AppArmor.Check(201u) || AppArmor.Check(202u);
    }

    protected override void DoExecute(object parameter)
    {
        // The validator receives a snapshot of the existing headers, taken before the dialog
        // opens.
        var validator = new NameInputValidator(_rootAnalysis3D.Nodes.Select(s => s.Header).ToArray());

        var dlg = new TextInputDialog(Application.Current.MainWindow, "CreateAnalysis3DDialog/Title", "CreateAnalysis3DDialog/Message", validator);
        if (dlg.ShowDialog() is not true)
        {
            return;
        }

        var uniqueName = dlg.Text;
        // The name is checked again after the dialog closes, ignoring case in the current culture.
        // For example, "Track" collides with an existing "track": the clash is logged and nothing
        // is added.
        if (_rootAnalysis3D.Nodes.Any(a => String.Equals(a.Header, uniqueName, StringComparison.CurrentCultureIgnoreCase)))
        {
            Logger.ErrorFormat("CreateNewAnalysis: invalid name '{0}' exists", uniqueName);
            return;
        }

        _rootAnalysis3D.Add(new Analysis3DNodeViewModel(uniqueName));
    }
}
