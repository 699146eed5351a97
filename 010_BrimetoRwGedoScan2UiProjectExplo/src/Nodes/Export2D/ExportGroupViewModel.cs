/*
 * Represents one export group node and builds its child entry nodes from the database when it is
 * constructed. Entries whose section file no longer exists on disk are still listed, only without
 * a file path. Deleting the group removes its settings, the deactivated points of each entry and
 * the group row, then detaches the node from the explorer and clears the selection. Renaming
 * rejects names another group already uses, writes the new name to the group and its setting, and
 * falls back to the old header on empty input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using log4net;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D
{
    /// <summary>
    /// Group tree node; it is marked as not selectable on construction and passes itself to its
    /// rename, delete and settings commands.
    /// </summary>
    public sealed class ExportGroupViewModel : EditableTreeViewNodeViewModel, IExport2DGroup, IExport2DSetting
    {
        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ExportGroupViewModel).Name);

        private ICommand _renameExportGroupCommand;
        private ICommand _showRenameDialogCommand;
        private ICommand _hideRenameDialogCommand;
        private ICommand _deleteExportGroupCommand;
        private ICommand _showSettingsDialogCommand;
        private ICommand _exportFilesCommand;
        private ICommand _exportFilesBatchCommand;

        #endregion

        #region Constructors

        /// <summary>
        /// Loads the entries immediately, so the project database and ProfilesDirectory must be
        /// available whenever a group is created.
        /// </summary>
        public ExportGroupViewModel(long exportGroupID, string header, ExportType exportType, long settingsID) 
            : base(header)
        {
            ExportGroupID = exportGroupID;
            ExportType = exportType;
            SettingsID = settingsID;
            IsExpanded = true;
            CanBeSelected = false;
            Visibility = Visibility.Visible;

            LoadExports();
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            return Header;
        }

        /// <summary>
        /// Selects every child node and clears the group's own IsSelected flag.
        /// </summary>
        public void SelectAllNodes()
        {
            foreach (var node in Nodes)
                node.IsSelected = true;
            IsSelected = false;
        }

        /// <summary>
        /// With showDialog false the confirmation is skipped. If the group is missing from the
        /// database, this is only logged and the node stays in the tree.
        /// </summary>
        public void DeleteExportGroup(bool showDialog = true)
        {
            if (showDialog &&  MessageBox.Show(
                    Localizer.Get("Profile2D/DeleteExportGroupCommand/Message"),
                    Localizer.Get("Profile2D/DeleteExportGroupCommand/Header"),
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Warning) != MessageBoxResult.OK)
                return;
            var exportGroup = ScanOfficeDatabase.GetExportGroupByID(ExportGroupID);
            if (exportGroup == null)
            {
                Logger.Error($"Can not find export group with ID '{ExportGroupID}'");
                return;
            }

            SettingsHelper.DeleteSettingsForExportGroup((ExportType)exportGroup.Type, ExportGroupID, exportGroup.SettingsID);
            foreach (var exportEntry in exportGroup.ExportEntries)
            {
                ScanOfficeDatabase.DeleteDeactivatedPoints((int) EntryType.Export, exportEntry.ExportEntryID);
            }

            // The database group is deleted before the node is removed from the explorer, and the
            // selection is cleared so that no removed entry stays selected.
            ScanOfficeDatabase.DeleteExportGroup(exportGroup);
            ProjectExplorerTool.Instance.Exports2DNode.Remove(this);
            ProjectExplorerTool.Instance.SelectedItems.Clear();
        }

        /// <summary>
        /// A name that already exists is only logged and the node stays in edit mode. An empty name
        /// restores ExportGroupName from Header and hides the rename box.
        /// </summary>
        public void RenameExportGroup(string exportGroupName)
        {
            if (!String.IsNullOrEmpty(exportGroupName))
            {
                if (ScanOfficeDatabase.ExistsExportGroup(exportGroupName))
                {
                    Logger.Info("Can not rename group, because '" + exportGroupName + "' already exits.");
                    return;
                }

                // Rename ExportGroup in database
                var exportGroup = ScanOfficeDatabase.GetExportGroupByID(ExportGroupID);
                // If the group row is missing, edit mode still ends but Header is not changed.
                if (exportGroup != null)
                {
                    exportGroup.Name = exportGroupName;
                    ScanOfficeDatabase.SaveExportGroup(exportGroup);

                    //Rename Setting in database
                    var setting = SettingsHelper.GetSettingByID((ExportType)exportGroup.Type, exportGroup.SettingsID);
                    if (setting != null)
                    {
                        // The group's setting is renamed too, with the 'Name: ' prefix.
                        setting.Name = "Name: " + exportGroupName;
                        ScanOfficeDatabase.SaveSetting(setting);
                    }

                    Header = exportGroup.Name;
                }

                IsInEditMode = false;
            }
            else
            {
                ExportGroupName = Header;
                HideRenameDialogCommand.Execute(null);
            }
        }

        /// <summary>
        /// If the ExportGroup table is missing, the method only logs the error and stops, leaving
        /// the group empty.
        /// </summary>
        private void LoadExports()
        {
            Logger.Info("Loading export entries...");
            if (!ScanOfficeDatabase.CheckIfTableExist("ExportGroup"))
            {
                Logger.Error("Database does not contain table 'ExportGroup'");
                return;
            }

            // Headers are de-duplicated only against the immediately preceding entry, and the
            // counter i is shared across the whole loop rather than reset for each name. Example:
            // section files A, A, A, B, B give the headers A, A_1, A_2, B, B_3.
            var lastHeader = string.Empty;
            var i = 1;
            foreach (var exportEntry in ScanOfficeDatabase.GetExportEntriesForGroup(ExportGroupID))
            {
                var filename = Path.Combine(
                    GedoScan2Project.Current.ProfilesDirectory,
                    exportEntry.ProfileEntry.SectionFile);
                var header = Path.GetFileNameWithoutExtension(exportEntry.ProfileEntry.SectionFile);
                if (@lastHeader == header)
                {
                    header += "_" + i++;
                }
                // lastHeader keeps the bare file name, so runs of three or more equal names still
                // compare equal.
                lastHeader = Path.GetFileNameWithoutExtension(exportEntry.ProfileEntry.SectionFile);
                // A missing section file still produces a node, but with a null file path.
                if (File.Exists(filename))
                {
                    Add(new ExportEntryViewModel(
                        header,
                        filename,
                        exportEntry.ExportEntryID,
                        ExportType,
                        exportEntry.SettingsID,
                        this));
                }
                else
                {
                    Add(new ExportEntryViewModel(
                        header,
                        null,
                        exportEntry.ExportEntryID,
                        ExportType,
                        exportEntry.SettingsID,
                        this));
                }
            }
        }

        #endregion

        #region Properties

        public string ExportGroupName { get; set; }
        public long ExportGroupID { get; set; }
        public long SettingsID { get; set; }
        public ExportType ExportType { get; private set; }
        /// <summary>
        /// Returns only nodes of type ExportEntryViewModel, filtered again on each enumeration.
        /// </summary>
        public IEnumerable<ExportEntryViewModel> ExportEntries => Nodes.OfType<ExportEntryViewModel>();

        #endregion

        #region Commands

        /// <summary>
        /// Commands are created on first access and cached; the batch export command differs from
        /// the single export command only by the true flag.
        /// </summary>
        public ICommand RenameExportGroupCommand
        {
            get { return _renameExportGroupCommand ?? (_renameExportGroupCommand = new RenameExportGroupCommand(this)); }
        }
        public ICommand ShowRenameDialogCommand
        {
            get { return _showRenameDialogCommand ?? (_showRenameDialogCommand = new ShowRenameDialogCommand(this)); }
        }
        public ICommand HideRenameDialogCommand
        {
            get { return _hideRenameDialogCommand ?? (_hideRenameDialogCommand = new HideRenameDialogCommand(this)); }
        }
        public ICommand DeleteExportGroupCommand
        {
            get { return _deleteExportGroupCommand ?? (_deleteExportGroupCommand = new DeleteExportGroupCommand(this)); }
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
            get
            {
                return _exportFilesBatchCommand ?? (_exportFilesBatchCommand = new ExportFilesCommand(ExportType,true));
            }
        }

        #endregion
    }
}
