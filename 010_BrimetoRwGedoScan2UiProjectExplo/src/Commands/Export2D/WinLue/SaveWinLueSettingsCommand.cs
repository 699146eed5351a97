/*
 * Saves a dialog's WinLue export settings through SettingsCommand; the command is enabled only
 * while both AppArmor.Check(202u) and AppArmor.Check(203u) pass and the view model reports no
 * validation errors.
 */
using System.IO;
using System.Windows;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Export2D;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D.WinLue
{
    public class SaveWinLueSettingsCommand : SettingsCommand
    {
        private readonly WinLueSettingsViewModel _winLueSettingsViewModel;

        public SaveWinLueSettingsCommand(WinLueSettingsViewModel winLueSettingsViewModel, IExport2DSetting export2DSetting, long exportEntryID, int templateID) : base (export2DSetting, exportEntryID, templateID)
        {
            _winLueSettingsViewModel = winLueSettingsViewModel;
            ExportType = ExportType.WinLue;
            ListenOnValidationErrors(winLueSettingsViewModel);
        }

        public override bool CanExecute(object parameter)
        {
            if (!AppArmor.Check(202u) || !AppArmor.Check(203u))
                return false;

            return !_winLueSettingsViewModel.HasErrors;
        }

        protected override void DoExecute(object parameter)
        {
            // Every field is validated again before saving, because CanExecute sees only errors
            // that were already raised; if any errors appear now, the method returns and the
            // window stays open.
            _winLueSettingsViewModel.ValidateAll();
            if (_winLueSettingsViewModel.HasErrors)
                return;

            if (_winLueSettingsViewModel != null)
            {
                WinLueSetting winLueSetting = _winLueSettingsViewModel.WinLueSetting;
                // A path that does not exist on disk is blanked rather than saved, and an empty
                // path stays empty because File.Exists returns false for it.
                if (!File.Exists(winLueSetting.ClearanceFile))
                    winLueSetting.ClearanceFile = string.Empty;

                if (!File.Exists(winLueSetting.Track))
                    winLueSetting.Track = string.Empty;
                
                // A failed save keeps the dialog open with the user's values.
                if (!SaveSettings(winLueSetting))
                    return;
            }

            (parameter as Window)?.Close();
        }
    }
}
