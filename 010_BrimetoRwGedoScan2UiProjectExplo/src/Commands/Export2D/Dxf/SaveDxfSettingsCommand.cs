/*
 * Saves a dialog's DXF export settings through SettingsCommand after replacing file paths that are
 * missing on disk with empty strings, and closes the dialog only when the save succeeded.
 */
using System.IO;
using System.Windows;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Export2D;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D.Dxf
{
    public class SaveDxfSettingsCommand : SettingsCommand
    {
        private readonly DxfSettingsViewModel _dxfSettingsViewModel;

        public SaveDxfSettingsCommand(DxfSettingsViewModel dxfSettingsViewModel, IExport2DSetting export2DSetting, long exportEntryID, int templateID) : base(export2DSetting, exportEntryID, templateID)
        {
            _dxfSettingsViewModel = dxfSettingsViewModel;
            // Both clearance paths are copied once here for the later tooltip refresh, so changes
            // made afterwards in the dialog are not reflected in them.
            ClearanceFile = dxfSettingsViewModel.DxfSetting.ClearanceFile;
            DynamicClearanceFile = dxfSettingsViewModel.DxfSetting.DynamicClearanceFile;
            ExportType = ExportType.Dxf;
        }

        public override bool CanExecute(object parameter)
        {
            return AppArmor.Check(202u);
        }

        protected override void DoExecute(object parameter)
        {
            bool result = true;
            // When there is no view model, result stays true and the window still closes.
            if (_dxfSettingsViewModel != null)
            {
                DxfSetting dxfSetting = CheckForTemplateAndClearanceFolder(_dxfSettingsViewModel.DxfSetting);
                result = SaveSettings(dxfSetting);
            }

            if (result)
                (parameter as Window)?.Close();
        }

        /// <summary>
        /// Changes the given setting in place and returns the same instance; paths that are null,
        /// empty or missing from disk all end up as empty strings.
        /// </summary>
        private static DxfSetting CheckForTemplateAndClearanceFolder(DxfSetting dxfSetting)
        {
            if (!File.Exists(dxfSetting.TemplateFile))
                dxfSetting.TemplateFile = string.Empty;

            if (!File.Exists(dxfSetting.ClearanceFile))
                dxfSetting.ClearanceFile = string.Empty;

            if (!File.Exists(dxfSetting.DynamicClearanceFile))
                dxfSetting.DynamicClearanceFile = string.Empty;

            return dxfSetting;
        }
    }
}
