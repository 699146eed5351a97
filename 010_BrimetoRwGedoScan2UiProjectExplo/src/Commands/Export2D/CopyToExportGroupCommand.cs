/*
 * Copies into an export group through CopyToExportGroupViewModel.CopyToExportGroupAsync. One
 * constructor binds a dialog view model and registers it with ListenOnValidationErrors. The other
 * stores only a target group ID and builds a fresh view model when the command runs.
 */
using System;
using System.Windows;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D;

public class CopyToExportGroupCommand : CommandBase
{
    private readonly CopyToExportGroupViewModel _copyToExportGroupViewModel;
    private readonly long _exportGroupID;
    private readonly bool _isNew;


    public CopyToExportGroupCommand(CopyToExportGroupViewModel copyToExportGroupViewModel, bool isNew)
    {
        _isNew = isNew;
        _copyToExportGroupViewModel = copyToExportGroupViewModel;
        ListenOnValidationErrors(copyToExportGroupViewModel);
    }

    public CopyToExportGroupCommand(long exportGroupID)
    {
        _exportGroupID = exportGroupID;
    }

    public override bool CanExecute(object parameter)
    {
        if (!AppArmor.Check((uint)AppArmorFlags.GENERATE_MODEL_3D)) return false;

        // With the ID constructor the view model is null, so this compares null to true and only
        // the license flag decides.
        return _copyToExportGroupViewModel?.HasErrors != true;
    }

    protected override async void DoExecute(object parameter)
    {
        // For a new group every field is validated first, and any error stops the command before
        // the window closes.
        if (_isNew)
        {
            _copyToExportGroupViewModel.ValidateAll();

            if (_copyToExportGroupViewModel.HasErrors) return;
        }

        // Fallback used by the ID constructor; the bound view model replaces it when present, and
        // in that case _exportGroupID stays 0.
        var copyToGroupViewModel = new CopyToExportGroupViewModel(false, false);

        if (_copyToExportGroupViewModel is not null) copyToGroupViewModel = _copyToExportGroupViewModel;

        (parameter as Window)?.Close();
        // Runs after the window passed as the parameter, if any, has been closed.
        await copyToGroupViewModel.CopyToExportGroupAsync(_exportGroupID);
    }
}
