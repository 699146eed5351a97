/*
 * Represents one export entry node in the explorer tree. On construction it resolves the entry's
 * effective export setting, either its own or its group's, to get the clearance profile name, and
 * it loads the linked profile's section metadata. Deletion acts on every selected entry in the
 * explorer and asks once for confirmation. For each entry it removes the settings, the deactivated
 * points and the database row, detaches the node from its group and renumbers the remaining
 * entries that point at the same file. Commands are created lazily, so each property returns the
 * same cached instance every time.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using log4net;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.Core.Utilities;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D
{
    /// <summary>
    /// Tree node for one export entry; the group view model passed in supplies the fallback setting
    /// and removes the node after deletion.
    /// </summary>
    public class ExportEntryViewModel : OxyPlotExport2DBaseViewModel, IExport2DSetting, IExport2DEntry, IOxyPlotModel
    {
        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ExportEntryViewModel).Name);

        private ICommand _showSettingsDialogCommand;
        private ICommand _deleteExportEntryCommand;
        private ICommand _exportFilesCommand;
        private ICommand _exportFilesBatchCommand;

        private readonly ExportGroupViewModel _exportGroupViewModel;

        private string _clearanceProfile;

        #endregion

        #region Constructors

        public ExportEntryViewModel(string header, string filePath, long exportEntryID, ExportType exportType, long settingsID, ExportGroupViewModel exportGroupViewModel)
            : base(header,filePath)
        {
            _exportGroupViewModel = exportGroupViewModel;

            ExportEntryID = exportEntryID;
            ExportType = exportType;
            SettingsID = settingsID;

            SetToolTip();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs from the constructor, so ExportType, SettingsID and ExportEntryID must already be
        /// assigned before it is called.
        /// </summary>
        private void SetToolTip()
        {
            // The group's setting is the default; a positive SettingsID replaces it with the
            // entry's own setting.
            var setting = SettingsHelper.GetSettingByID(ExportType, _exportGroupViewModel.SettingsID);
            if (SettingsID > 0)
            {
                // Entry has own settings
                setting = SettingsHelper.GetSettingByID(ExportType, SettingsID);
            }
            var clearanceFile = String.Empty;
            // Only DXF_2D and WinLue_2D settings carry a clearance file; any other export type
            // keeps an empty path and gets the localized no-profile label.
            switch (ExportType)
            {
                case ExportType.DXF_2D:
                    clearanceFile = ((DxfSetting)setting).ClearanceFile;
                    break;
                case ExportType.WinLue_2D:
                    clearanceFile = ((WinLueSetting)setting).ClearanceFile;
                    break;
            }
            // Example: a clearance file 'Tunnel/KL4.dxf' gives 'KL4'; an empty path gives an empty
            // name, which the next check replaces.
            ClearanceProfile =Path.GetFileNameWithoutExtension(clearanceFile);
            if (String.IsNullOrEmpty(clearanceFile))
            {
                ClearanceProfile = Localizer.Get("Profile2D/WithoutClearanceProfile");
            }

            // Without a linked profile entry, ProfileEntryID and SectionMetaData are left unset
            // and only the clearance label is filled.
            var profileEntry = ScanOfficeDatabase.GetProfileEntryByExportEntryID(ExportEntryID);
            if (profileEntry == null)
                return;

            ProfileEntryID = profileEntry.ProfileEntryID;
            SectionMetaData =  SectionMetaDataWrapper.ConvertStationObjectToSectionMetaDataObject(ScanOfficeDatabase.GetSectionMetaData(ProfileEntryID));
        }

        /// <summary>
        /// Acts on all selected entries across every export group, not only on this one. The plural
        /// message is used when more than one entry is selected, and cancelling leaves everything
        /// unchanged.
        /// </summary>
        public void DeleteExportEntry()
        {
            var exportNodes = GetSelectedExportNodes();
            var messageText = Localizer.Get("Profile2D/DeleteExportEntryCommand/Message");
            var messageHeader = Localizer.Get("Profile2D/DeleteExportEntryCommand/Header");

            if (exportNodes.Length > 1)
            {
                messageText = Localizer.Get("Profile2D/DeleteExportEntriesCommand/Message");
                messageHeader = Localizer.Get("Profile2D/DeleteExportEntriesCommand/Header");
            }

            if (MessageBox.Show(
                    messageText,
                    messageHeader,
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Warning) != MessageBoxResult.OK)
                return;

            // Every selected entry is deleted through this instance, and its removal from the tree
            // goes through that entry's own group view model.
            foreach (var exportNode in exportNodes)
            {
                DeleteExportEntry(exportNode);
            }
        }

        /// <summary>
        /// Returns an empty array when there is no project explorer instance, so the caller then
        /// deletes nothing.
        /// </summary>
        private static ExportEntryViewModel[] GetSelectedExportNodes()
        {
            var projectExplorer = ProjectExplorerTool.Instance;
            if (projectExplorer == null)
                return [];
            return projectExplorer.Exports2DNode.ExportGroups.SelectMany(e => e.ExportEntries)
                .Where(w => w.IsSelected).ToArray();
        }

        /// <summary>
        /// Settings created on the entry and its deactivated points are removed before the entry
        /// row. If deleting the row fails, the error is logged and the node stays in the tree,
        /// although those settings and points are already removed.
        /// </summary>
        private void DeleteExportEntry(ExportEntryViewModel exportEntryViewModel)
        {
            var exportEntry = ScanOfficeDatabase.GetExportEntryByID(exportEntryViewModel.ExportEntryID);

            //remove setting  from db if they are created on the export entry
            SettingsHelper.RemoveSettingFromExportEntry(exportEntryViewModel.ExportType, exportEntry);
            ScanOfficeDatabase.DeleteDeactivatedPoints((int) EntryType.Export, exportEntry.ExportEntryID);

            if (!ScanOfficeDatabase.DeleteExportEntry(exportEntryViewModel.ExportEntryID))
            {
                Logger.Error($"Can not delete export entry with ID '{exportEntryViewModel.ExportEntryID}'");
                return;
            }
            exportEntryViewModel._exportGroupViewModel.Remove(exportEntryViewModel);

            // First throws if no group in the explorer has this group's ID.
            var exportGroupViewModel =
                ProjectExplorerTool.Instance.Exports2DNode.ExportGroups.First(p => p.ExportGroupID.Equals(exportEntryViewModel._exportGroupViewModel.ExportGroupID));

            string fullPath = exportEntryViewModel.FullPath;
            // Get exports with same name (different directories)
            var i = 0;
            // Renumbers the remaining entries that share the deleted entry's full path, ordered by
            // header: the first gets the bare file name and the rest get _1, _2 and so on.
            // Example: remaining headers 'S_1' and 'S_2' become 'S' and 'S_1'. Entries with a null
            // FullPath are skipped.
            foreach (var exportWithSameName in exportGroupViewModel.Nodes.OrderBy(n => n.Header).ToList()
                         .Cast<ExportEntryViewModel>().Where(entry => entry.FullPath != null && entry.FullPath.Equals(fullPath)))
            {
                if (i == 0)
                {
                    // First node keeps its basic name
                    exportWithSameName.Header = Path.GetFileNameWithoutExtension(fullPath);
                    i++;
                }
                else
                {
                    // All other nodes get "_{sebsequent index}" appended to basic name
                    exportWithSameName.Header = Path.GetFileNameWithoutExtension(fullPath) + "_" + i++;
                }
            }
        }

        #endregion
        /// <summary>
        /// Raises a change notification only when the text actually changes.
        /// </summary>
        public string ClearanceProfile
        {
            get => _clearanceProfile;
            set
            {
                if (value == _clearanceProfile) return;
                _clearanceProfile = value;
                OnPropertyChanged(nameof(ClearanceProfile));
            }
        }

        #region Properties

        public long ExportEntryID { get; set; }
        public ExportType ExportType { get; }

        #endregion

        #region Commands

        /// <summary>
        /// Each command is built on first access and cached; the batch export command differs from
        /// the single export command only by the true flag passed with the export type.
        /// </summary>
        public ICommand DeleteExportEntryCommand {
            get { return _deleteExportEntryCommand ?? (_deleteExportEntryCommand = new DeleteExportEntryCommand(this)); }
        }
        public ICommand ShowSettingsDialogCommand
        {
            get
            {
                return _showSettingsDialogCommand ?? (_showSettingsDialogCommand = new ShowSettingsDialogCommand(this, ExportType));
            }
        }

        public ICommand ExportFilesCommand
        {
            get { return _exportFilesCommand ?? (_exportFilesCommand = new ExportFilesCommand(ExportType)); }
        }

        public ICommand ExportFilesBatchCommand
        {
            get { return _exportFilesBatchCommand ?? (_exportFilesBatchCommand = new ExportFilesCommand(ExportType, true)); }
        }

        #endregion
    }
}
