/*
 * Tree node for one 2D profile file inside a profile group, with commands to delete it, copy it to
 * exports and move it to profile groups. Deletion acts on every profile entry selected across all
 * groups, not only on this node. It first asks the database which export entries depend on each
 * profile; if any do, it lists their export names and deletes nothing. Otherwise it asks for
 * confirmation and then, for each entry, removes the deactivated points, the database row, the
 * file on disk and the tree node, in that order. Section metadata is loaded from the database when
 * the node is constructed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using log4net;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Profiles2D;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Profiles2D
{
    /// <summary>
    ///     ViewModel for profile tree children.
    /// </summary>
    public class ProfileEntryViewModel : OxyPlotExport2DBaseViewModel, IProfile2DEntry, IOxyPlotModel
    {
        private static readonly ILog Logger = LogManager.GetLogger(nameof(ProfileEntryViewModel));
        private ICommand _deleteProfileEntryCommand;
        private ICommand _showCopyToExportDialogCommand;
        private ICommand _showCopyToNewExportDialogCommand;
        private ICommand _showMoveToProfileGroupDialogCommand;
        private ICommand _showMoveToNewProfileGroupDialogCommand;
        private bool _isNodeActivated;

        /// <summary>
        /// Gets the profile group ID.
        /// </summary>
        public long ProfileGroupID { get; set; }

        /// <summary>
        ///     Gets a flag which indicates whether the node is activated.
        /// </summary>
        public bool IsNodeActivated
        {
            get => _isNodeActivated;
            set
            {
                // Raises PropertyChanged on every assignment, even when the value is unchanged.
                _isNodeActivated = value;
                OnPropertyChanged(nameof(IsNodeActivated));
            }
        }

        public string ClearanceProfile
        {
            // Comes from the global CollisionShape setting, so every entry reports the same value.
            get => AppSettings.Default.CollisionShape;
            set => throw new System.NotImplementedException();
        }

        /// <summary>
        ///     Constructor.
        /// </summary>
        public ProfileEntryViewModel(long profileEntryID, string fileName, string fullPath, bool isNodeActivated, long profileGroupID,
            ProfileGroupViewModel profileGroupViewModel)
            : base(fileName, fullPath)
        {
            _isNodeActivated = isNodeActivated;
            _profileGroupViewModel = profileGroupViewModel;
            // ProfileEntryID must be set before SetToolTip, which looks up the metadata by this
            // id.
            ProfileEntryID = profileEntryID;
            ProfileGroupID = profileGroupID;
            SetToolTip();
        }
        private void SetToolTip()
        {
            var sectionMetaData = ScanOfficeDatabase.GetSectionMetaData(ProfileEntryID);
            // When the database has no metadata for the id, SectionMetaData is left as it was.
            if (sectionMetaData != null)
            {
                SectionMetaData = Core.Utilities.SectionMetaDataWrapper.ConvertStationObjectToSectionMetaDataObject(sectionMetaData);
            }
        }
        public override string ToString()
        {
            return $"Profile {Header} ({FileContentStatus} {FullPath})";
        }
        #region Commands

        /// <summary>
        ///     Gets the command to delete the profile portion file.
        /// </summary>
        public ICommand DeleteProfileEntryCommand
        {
            get
            {
                // Each command is created on first access and cached in its field, so bindings get
                // the same instance every time.
                return _deleteProfileEntryCommand ??
                       (_deleteProfileEntryCommand =
                           new DeleteProfileEntryCommand(this));
            }
        }

        /// <summary>
        ///     Gets the command to show the copy to export dialog.
        /// </summary>
        public ICommand ShowCopyToExportDialogCommand
        {
            get
            {
                return _showCopyToExportDialogCommand ??
                       (_showCopyToExportDialogCommand = new ShowCopyToExportDialogCommand());
            }
        }

        /// <summary>
        ///     Gets the command to show the create new export and to copy view dialog.
        /// </summary>
        public ICommand ShowCopyToNewExportDialogCommand
        {
            get
            {
                return _showCopyToNewExportDialogCommand ??
                       (_showCopyToNewExportDialogCommand = new ShowCopyToNewExportDialogCommand(false));
            }
        }

        /// <summary>
        ///     Gets the command to show the move to export group dialog.
        /// </summary>
        public ICommand ShowMoveToProfileGroupDialogCommand
        {
            get
            {
                return _showMoveToProfileGroupDialogCommand ??
                       (_showMoveToProfileGroupDialogCommand = new ShowMoveToProfileGroupDialogCommand());
            }
        }

        /// <summary>
        ///     Gets the command to show the create new export and to move view dialog.
        /// </summary>
        public ICommand ShowMoveToNewProfileGroupDialogCommand
        {
            get
            {
                return _showMoveToNewProfileGroupDialogCommand ??
                       (_showMoveToNewProfileGroupDialogCommand = new ShowMoveToNewProfileGroupDialogCommand(false));
            }
        }

        #endregion

        /// <summary>
        ///     Deletes the profile entry portion file.
        /// </summary>
        public void DeleteProfileEntry()
        {

            // Takes only individually selected entries from all groups; unlike the move dialog, a
            // selected group node adds nothing here.
            var selectedProfileEntryViewModels = GetSelectedProfileNodes();

            // Default dialog txt for delete
            var text = Localizer.Get("Profile2D/DeleteProfileEntryCommand/Message");
            var caption = Localizer.Get("Profile2D/DeleteProfileEntryCommand/Header");


            // Check if the files can be deleted.
            bool canDeleteProfileEntry = true;
            // The flag starts true and is cleared when any selected profile has dependent exports;
            // the list then holds the names of those exports.
            var entriesToDelete = GetEntriesToDelete(selectedProfileEntryViewModels, ref canDeleteProfileEntry);
            if (!canDeleteProfileEntry)
            {
                text = Localizer.Get("Profile2D/CanNotDeleteProfileEntries/Message");
                caption = Localizer.Get("Profile2D/CanNotDeleteProfileEntries/Header");
                // Each blocking export name goes on its own line under the message, and nothing is
                // deleted.
                text += "\n" + string.Join("\n", entriesToDelete);
                MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                // Adjust dialog text for multiple files
                if (selectedProfileEntryViewModels.Length > 1)
                {
                    // With zero or one entry the singular text stays; with none selected the
                    // prompt still appears and the loop below does nothing.
                    text = Localizer.Get("Profile2D/DeleteProfileEntriesCommand/Message");
                    caption = Localizer.Get("Profile2D/DeleteProfileEntriesCommand/Header");
                }

                // Show dialog
                if (MessageBox.Show(text, caption, MessageBoxButton.OKCancel,
                        MessageBoxImage.Exclamation) !=
                    MessageBoxResult.OK)
                {
                    // Any answer other than OK, including closing the box, cancels the whole
                    // batch.
                    return;
                }

                // Delete the profile entries
                foreach (var profileEntryViewModel in selectedProfileEntryViewModels)
                {
                    // Entries are deleted one at a time; a database failure for one entry is
                    // logged and the remaining entries are still processed.
                    DeleteProfileEntry(profileEntryViewModel);
                }
            }

        }

        /// <summary>
        /// Once canDeleteProfileEntry turns false it stays false, and from then on every profile
        /// with dependents adds its export entry ids. Profiles checked earlier had none, so every
        /// blocking export is gathered. The ids are then mapped to the headers of export nodes in
        /// the Exports2D tree.
        /// </summary>
        private List<string> GetEntriesToDelete(ProfileEntryViewModel[] selectedProfileEntryViewModels, ref bool canDeleteProfileEntry)
        {
            var returnList = new List<string>();
            var entriesToDeleteIDList = new List<long>();

            // Get depending exports
            foreach (var item in selectedProfileEntryViewModels)
            {
                var exportEntries = ScanOfficeDatabase.DependentExportEntries(item.ProfileEntryID);
                if (canDeleteProfileEntry)
                {
                    canDeleteProfileEntry = exportEntries.Length == 0;
                }

                if (!canDeleteProfileEntry && exportEntries.Length != 0)
                {
                    foreach (var exportEntry in exportEntries.Select(e => e.ExportEntryID))
                    {
                        entriesToDeleteIDList.Add(exportEntry);
                    }                    
                }

            }

            if (canDeleteProfileEntry)
                return new List<string>();
            
            foreach (var exportGroupViewModel in ProjectExplorerTool.Instance.Exports2DNode.ExportGroups.Select(e => e.ExportEntries))
            {
                foreach (var exportEntryViewModel in exportGroupViewModel)
                {
                    // The lookup runs over tree nodes, so repeated ids still give one header per
                    // node, and ids without a node give none. Example: profiles A and B both used
                    // by export entry 12 give the ids [12, 12] but only one header.
                    if (entriesToDeleteIDList.Contains(exportEntryViewModel.ExportEntryID))
                    {
                        returnList.Add(exportEntryViewModel.Header);
                    }
                }
            }

            return returnList;
        }

        private static ProfileEntryViewModel[] GetSelectedProfileNodes()
        {

            var projectExplorer = ProjectExplorerTool.Instance;
            if (projectExplorer == null)
            {
                return Array.Empty<ProfileEntryViewModel>();
            }

            return projectExplorer
                .Profiles2DNode
                .ProfileGroups.SelectMany(p => p.ProfileEntries)
                .Where(w => w.IsSelected)
                .ToArray();
        }

        /// <summary>
        /// File.Delete does not throw when the file is already gone. The node is removed through
        /// _profileGroupViewModel, the group passed to that entry's constructor.
        /// </summary>
        private void DeleteProfileEntry(ProfileEntryViewModel profileEntryViewModel)
        {
            // Delete the profile points first.
            ScanOfficeDatabase.DeleteDeactivatedPoints(1, profileEntryViewModel.ProfileEntryID);

            // Delete the profile from the database.
            if (!ScanOfficeDatabase.DeleteProfileEntry(profileEntryViewModel.ProfileEntryID))
            {
                // On failure the file and the tree node are kept, which matches the database row
                // that still exists.
                Logger.Error($"Can not delete profile entry with ID '{profileEntryViewModel.ProfileEntryID}'");
                return;
            }
            
            // Delete the profile file from disc.
            File.Delete(profileEntryViewModel.FullPath);

            // Remove the entry in the user interface.
            profileEntryViewModel._profileGroupViewModel.Remove(profileEntryViewModel);
        }
        
        /// <summary>
        /// Group node passed in at construction; deleted entries are removed from the tree through
        /// it.
        /// </summary>
        private readonly ProfileGroupViewModel _profileGroupViewModel;
    }
}
