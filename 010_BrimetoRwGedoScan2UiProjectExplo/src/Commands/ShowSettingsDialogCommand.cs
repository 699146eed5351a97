/*
 * Opens the settings dialog that matches an export type for a 2D export entry. The setting is
 * loaded by the export's stored settings ID. When no ID is stored, the group's fallback setting is
 * used instead, with its ID set to 0 and a name built from the entry header. For DXF the command
 * also handles the dialog closing and copies the chosen clearance file's name back onto the entry
 * view model. The entry view model is kept in a field between execution and that handler.
 */
using System;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Export2D;
using Brimeto.Rw.Wpf.Core.Commands;
using System.IO;
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands
{
    public class ShowSettingsDialogCommand : CommandBase
    {
        private readonly ExportType _exportType;
        private readonly IExport2DSetting _export2D;
        /// <summary>
        /// Set from the parameter on each execution and read by DialogOnClosed, so it always
        /// reflects the latest execution.
        /// </summary>
        private ExportEntryViewModel _viewModel;

        public ShowSettingsDialogCommand(IExport2DSetting export2D, ExportType exportType)
        {
            _exportType = exportType;
            _export2D = export2D;
        }

        public override bool CanExecute(object parameter)
        {
            return AppArmor.Check(AppModule.GedoDataEditingModule);
        }

        protected override void DoExecute(object parameter)
        {
            // The menu passes no parameter, so an entry's own command falls back to its entry.
            _viewModel = (ExportEntryViewModel)parameter ?? _export2D as ExportEntryViewModel;

            Window dialog;

            Setting oSetting;
            // A settings ID of zero or less means no stored setting.
            if (_export2D.SettingsID > 0)
            {
                oSetting = SettingsHelper.GetSettingByID(_exportType, _export2D.SettingsID);
            }
            else
            {
                oSetting = SettingsHelper.GetFallBackSettingFromGroup(_exportType, _viewModel?.ExportEntryID ?? 0);
                // The fallback's ID is overwritten with 0 and its name replaced; an entry headed
                // 'Track A' gets the name 'Name: Track A'.
                oSetting.SettingID = 0;
                oSetting.Name = "Name: " + _viewModel?.Header;
            }

            // Each case casts the setting to the type its dialog expects, so the setting's type
            // must match the export type; other export types open no dialog.
            switch (_exportType)
            {
                case ExportType.Dxf:
                    dialog = new DxfSettingsView(_export2D, (DxfSetting)oSetting, _viewModel?.ExportEntryID ?? 0) { Owner = Application.Current.MainWindow };
                    // Only the DXF dialog gets the close handler.
                    dialog.Closed += DialogOnClosed;
                    break;
                case ExportType.WinLUE:
                    dialog = new WinLueSettingsView(_export2D, (WinLueSetting)oSetting, _viewModel?.ExportEntryID ?? 0) { Owner = Application.Current.MainWindow };
                    break;
                case ExportType.Bd:
                    dialog = new ElroNorSettingsView(_export2D, (ElroNorSetting)oSetting, _viewModel?.ExportEntryID ?? 0) { Owner = Application.Current.MainWindow };
                    break;
                case ExportType.CRoute:
                    dialog = new ClearRouteSettingsView(_export2D, (ClearRouteSetting)oSetting, _viewModel?.ExportEntryID ?? 0) { Owner = Application.Current.MainWindow };
                    break;
                default:
                    return;
            }

            // ShowDialog blocks until the window closes, so the DXF close handler has already run
            // when this call returns.
            dialog.ShowDialog();
        }

        /// <summary>
        /// Ignores senders that are not DXF views, and does nothing when no entry view model was
        /// passed.
        /// </summary>
        private void DialogOnClosed(object sender, EventArgs e)
        {
            if (!(sender is DxfSettingsView view))
            {
                return;
            }

            if (_viewModel == null)
            {
                return;
            }

            DxfSettingsViewModel vm = ((DxfSettingsViewModel)view.DataContext);
            // Only the bare file name is kept: a clearance file profiles/GC.dxf shows as 'GC' on
            // the entry.
            _viewModel.ClearanceProfile = Path.GetFileNameWithoutExtension(vm.DxfSetting.ClearanceFile);
        }
    }
}
