/*
 * Opens the orthophoto settings dialog modally for the tool's shared settings view model. The
 * command is disabled while those settings report validation errors. ListenOnValidationErrors
 * keeps CanExecute refreshed as the errors change, and the dialog's result is ignored.
 */
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto.Settings;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto.Commands;

internal class OrthoPhotoSettingsCommand : CommandBase
{
    private readonly OrthoPhotoTool _tool;

    public OrthoPhotoSettingsCommand(OrthoPhotoTool orthoPhotoTool)
    {
        this._tool = orthoPhotoTool ?? throw new System.ArgumentNullException(nameof(orthoPhotoTool));

        ListenOnValidationErrors(orthoPhotoTool.Settings);
    }

    public OrthoPhotoSettingsViewModel Settings => _tool.Settings;

    public override bool CanExecute(object parameter)
    {
        return !Settings.HasErrors;
    }

    protected override void DoExecute(object parameter)
    {
        OrthoPhotoSettingsDialog dialog = new(Settings);
        dialog.ShowDialog();
    }
}
