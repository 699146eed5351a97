/*
 * Moves the profile entries selected in the explorer tree into a profile group, or only creates a
 * group, for the move dialogs. The target is chosen in this order: an explicit group id, then the
 * group picked in the combo box, then a new group named by ProfileGroupName. Each entry is
 * reassigned in the database, and its tree node is then removed from the old group node and
 * rebuilt under the target node. Existing groups load in the constructor unless isNew is set, and
 * the dialog command is built from this instance together with that flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using FluentValidation;
using log4net;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Profiles2D;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Models = Brimeto.Rw.GedoScan2.DB.Models;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Profiles2D
{
    /// <summary>
    ///     View model for the move to profile group dialog.
    /// </summary>
    public class MoveToProfileGroupViewModel : ValidatableViewModelBase<MoveToProfileGroupViewModel>
    {
        private static readonly ILog Logger = LogManager.GetLogger(nameof(MoveToProfileGroupViewModel));
        private ICommand _moveToProfileGroupCommand;
        private string _profileGroupName;
        /// <summary>
        /// When set, existing groups are not loaded, so ProfileGroups stays empty and
        /// SelectedProfileGroup null, and a move falls through to the name in ProfileGroupName.
        /// </summary>
        private readonly bool _isNew;
        /// <summary>
        /// When set, MoveToProfileGroup creates the group by name and returns without moving any
        /// profiles.
        /// </summary>
        private readonly bool _onlyCreateProfileGroup;

        /// <summary>
        /// Plain auto-property that raises no change notification; GetProfileGroups sets it to the
        /// first group.
        /// </summary>
        public Models.ProfileGroup SelectedProfileGroup { get; set; }

        public string ProfileGroupName
        {
            get => _profileGroupName;
            set
            {
                if (_profileGroupName != value)
                {
                    _profileGroupName = value;
                    OnPropertyChanged(nameof(ProfileGroupName));
                }
            }
        }
        
        /// <summary>
        /// Filled once in the constructor and left empty for a new-group dialog.
        /// </summary>
        public List<Models.ProfileGroup> ProfileGroups { get; private set; } = new List<Models.ProfileGroup>();

        /// <summary>
        ///     Constructor.
        /// </summary>
        public MoveToProfileGroupViewModel(bool isNew = false, bool onlyCreateProfileGroup = false)
        {
            _isNew = isNew;
            _onlyCreateProfileGroup = onlyCreateProfileGroup;
            if (!isNew) GetProfileGroups();
        }

        public void MoveToProfileGroup(long profileGroupID)
        {
            // Define the move target.
            var moveToProfileGroupId = 0L;
            string newProfileGroupName = string.Empty;

            // Example: with profileGroupID 5 and group 3 picked in the list the target is 5; with
            // 0 and nothing picked, the id stays 0 and the name is used, which means find or
            // create by name.
            if (profileGroupID > 0)
            {
                // Set the id of the profile group we want to move the profile to, when we selected an existing group.
                moveToProfileGroupId = profileGroupID;
            }
            else if (SelectedProfileGroup != null)
            {
                // Set the id of the profile group we want to move the profile to, when we selected an existing group.
                moveToProfileGroupId = SelectedProfileGroup.ProfileGroupID;
            }
            else
            {
                // Set the name of the nw profile group to move the profile to, when we awant to create a new group.
                newProfileGroupName = ProfileGroupName;
            }

            // Create a group when we only want to create a new profile group.
            if (_onlyCreateProfileGroup)
            {
                // The id returned here is discarded, and a name that already exists only shows a
                // message.
                CreateProfileGroup(newProfileGroupName);
                return;
            }
            
            // Move the profiles to the target.
            foreach (var profileEntryViewModel in GetSelectedProfileNodes())
            {
                // A zero target makes the first entry find or create the group, and the id read
                // back from that entry is reused. Example: three entries and the new name "A" give
                // one group, say id 9, for the first entry, and the other two go straight to 9.
                var profileEntry = MoveToProfileGroup(profileEntryViewModel.ProfileEntryID, moveToProfileGroupId, newProfileGroupName);

                // Update the id when we changed a new group.
                if (moveToProfileGroupId == 0)
                    moveToProfileGroupId = profileEntry.ProfileGroupID;

                // The old group id is read from the existing node, which UpdateTree then replaces.
                UpdateTree(profileEntryViewModel, profileEntry, profileEntryViewModel.ProfileGroupID, moveToProfileGroupId);
            }
        }

        // Create the new profile group and return the pk.
        private static long CreateProfileGroup(string profileGroupName)
        {
            // Names are unique: an existing name only informs the user, and 0 is returned in place
            // of an id.
            if (ScanOfficeDatabase.ExistsProfileGroup(profileGroupName))
            {
                Logger.Info($"Profile group '{profileGroupName}' already exits");
                MessageBox.Show(Localizer.Get("ProfileGroupAlreadyExistsDialog/Message", profileGroupName),
                    Localizer.Get("ProfileGroupAlreadyExistsDialog/Header"), MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return 0;
            }
            var profileGroup = new Models.ProfileGroup
            {
                Name = profileGroupName,
                IsStandard = false
            };
            // ProfileGroupID is read from the object after SaveProfileGroup, and the same id keys
            // the new tree node.
            ScanOfficeDatabase.SaveProfileGroup(profileGroup);
            // The group node has to be in the tree before UpdateTree runs, because that method
            // looks the target group up by id.
            ProjectExplorerTool.Instance.Profiles2DNode.Add(new ProfileGroupViewModel(profileGroup.ProfileGroupID, profileGroupName, GedoScan2Project.Current, false));
            return profileGroup.ProfileGroupID;
        }

        private void GetProfileGroups()
        {
            // The first group becomes the default selection, so OK moves to it unless the user
            // picks another.
            this.ProfileGroups = ScanOfficeDatabase.GetProfileGroups().ToList();
            if (ProfileGroups.Count > 0) SelectedProfileGroup = ProfileGroups[0];
        }
        
        private static ProfileEntryViewModel[] GetSelectedProfileNodes()
        {
            var projectExplorer = ProjectExplorerTool.Instance;
            // Without a project explorer instance nothing counts as selected, so nothing moves.
            if (projectExplorer == null)
            {
                return Array.Empty<ProfileEntryViewModel>();
            }

            // Example: with one group node selected and some entries of another group selected,
            // only the selected group's entries move.
            ProfileEntryViewModel[] selectedProfileEntryViewModels;

            // Prüfen, ob eine ProfileGroup ausgewählt ist 
            if (projectExplorer.Profiles2DNode.ProfileGroups.FirstOrDefault(g => g.IsSelected) != null)
            {
                // Dann alle ProfileEntries aus der ausgewählten ProfileGroup rausholen
                selectedProfileEntryViewModels = projectExplorer
                    .Profiles2DNode
                    .ProfileGroups.Where(g => g.IsSelected)
                    .SelectMany(p => p.ProfileEntries)
                    .ToArray();
            }
            else
            {
                // Ansonsten die Entries holen, die ausgewählt sind
                selectedProfileEntryViewModels = projectExplorer
                    .Profiles2DNode
                    .ProfileGroups.SelectMany(p => p.ProfileEntries)
                    .Where(w => w.IsSelected)
                    .ToArray();
            }

            return selectedProfileEntryViewModels;
        }
        
        
        private static Models.ProfileEntry MoveToProfileGroup(long profileEntryID, long profileGroupID, string profileGroupName = "")
        {
            // Create a new profile group when we have not an existing profile group.
            if (profileGroupID == 0)
            {
                var pg = ScanOfficeDatabase.GetProfileGroupByName(profileGroupName);
                // Zero means there is no existing target: a group with this name is reused if the
                // database has one, otherwise it is created.
                profileGroupID = pg?.ProfileGroupID ?? CreateProfileGroup(profileGroupName);
            }

            // Update the base profile.
            var profileEntry = ScanOfficeDatabase.GetProfileEntryByID(profileEntryID);
            // Only the group reference changes; the entry is saved with its other fields as they
            // were loaded.
            profileEntry.ProfileGroupID = profileGroupID;
            ScanOfficeDatabase.SaveProfileEntry(profileEntry);
            return profileEntry;
        }
        
        private static void UpdateTree(ITreeViewItemViewModel profileEntryViewModel, Models.ProfileEntry profileEntry, long oldProfileGroupID, long newProfileGroupID)
        {
            // Remove first from old profile group.
            var items = ProjectExplorerTool.Instance.Profiles2DNode.ProfileGroups;
            // First throws InvalidOperationException when no group node has the id, so both groups
            // must already be in the tree.
            var oldProfileGroup = items.First(p => p.ProfileGroupID.Equals(oldProfileGroupID));
            var newProfileGroup = items.First(p => p.ProfileGroupID.Equals(newProfileGroupID));
            oldProfileGroup.Remove(profileEntryViewModel);
            var fileName = profileEntry.SectionFile;
            var fullPath = System.IO.Path.Combine(GedoScan2Project.Current.ProfilesDirectory, fileName);
            var profileName = System.IO.Path.GetFileNameWithoutExtension(fileName);
            // A new node is built instead of moving the old one: its header is the section file
            // name without extension (for example "km12.csv" gives "km12"), its path lies under
            // the project's profiles directory, and it starts activated.
            newProfileGroup.Add(new ProfileEntryViewModel(profileEntry.ProfileEntryID, profileName, fullPath, true, newProfileGroupID, newProfileGroup));
        }
        #region Commands

        /// <summary>
        ///     Gets the command to move to a new profile group.
        /// </summary>
        public ICommand MoveToProfileGroupCommand
        {
            get
            {
                // Created on first access and cached, so every binding gets the same command
                // instance.
                return _moveToProfileGroupCommand ??
                       (_moveToProfileGroupCommand = new MoveToProfileGroupCommand(this, _isNew));
            }
        }

        #endregion
        
        protected override IValidator<MoveToProfileGroupViewModel> Validator()
        {
            var i = new InlineValidator<MoveToProfileGroupViewModel>();
            // NotEmpty rejects a null, empty or whitespace-only name, even when an existing group
            // is selected.
            i.RuleFor(vm => vm.ProfileGroupName).NotEmpty();
            return i;
        }
    }
}
