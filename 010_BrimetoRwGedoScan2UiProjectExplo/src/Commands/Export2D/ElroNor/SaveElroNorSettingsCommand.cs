/*
 * Saves the ElroNor export settings from the settings dialog and, once the save succeeded, closes
 * the window passed as the parameter. It works like the clear route command, but passes the view
 * model's setting through unchanged and has no per-track handling.
 */
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Export2D;
using Brimeto.Rw.Wpf.Core.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D.ElroNor
{
    /// <summary>
    /// Worker command for saving settings
    /// </summary>
    public  class SaveElroNorSettingsCommand : SettingsCommand
     {
        private readonly ElroNorSettingsViewModel _elroNorSettingsViewModel;

        public SaveElroNorSettingsCommand(ElroNorSettingsViewModel elroNorSettingsViewModel, IExport2DSetting export2DSetting, long exportEntryID, int templateID)

            : base(export2DSetting, exportEntryID, templateID)
        {
            _elroNorSettingsViewModel = elroNorSettingsViewModel;
            // Marks these settings as ElroNor exports for the base class's save.
            ExportType = ExportType.ElroNor;
            ListenOnValidationErrors(elroNorSettingsViewModel);
        }

        public override bool CanExecute(object parameter)
        {
            // Both AppArmor checks, 202u and 206u, must pass before validation is even considered.
            if (!AppArmor.Check(202u) || !AppArmor.Check(206u))
                return false;
            return !_elroNorSettingsViewModel.HasErrors;
        }

        protected override void DoExecute(object parameter)
        {
            // Validation runs again before saving; an error keeps the dialog open and saves
            // nothing.
            _elroNorSettingsViewModel.ValidateAll();
            if (_elroNorSettingsViewModel.HasErrors)
                return;
            if (_elroNorSettingsViewModel != null)
            {
                var elroNorSetting = _elroNorSettingsViewModel.ElroNorSetting;
                // The setting object is saved exactly as the dialog's bindings left it; a failed
                // save keeps the dialog open with the user's values.
                if (!SaveSettings(elroNorSetting))
                    return;
            }
            
            (parameter as System.Windows.Window)?.Close();
        }

    }
}
