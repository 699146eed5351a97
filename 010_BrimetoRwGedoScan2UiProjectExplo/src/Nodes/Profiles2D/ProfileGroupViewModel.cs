/*
 * Shows one group of cross-section profile files as a tree node and keeps the group's membership
 * in the project database in step with the node's children. When the node is built, it scans the
 * project's profiles directory, registers files the database does not know yet under this group,
 * and shows only the entries already assigned to it. CreateProfileEntry adds single files later,
 * taking an existing entry away from its previous group node. RenameProfileGroup writes the new
 * name to the database before it updates the header, and the context-action commands are created
 * on first use and cached.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Profiles2D;

#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using log4net;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.DB.ComplexTypes;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Profiles2D;
using Brimeto.Rw.Wpf.Core.ViewModels;

#endregion

public sealed class ProfileGroupViewModel : EditableTreeViewNodeViewModel, IProfile2DGroup
{
    private static readonly ILog Logger = LogManager.GetLogger(nameof(ProfileGroupViewModel));

    #region Constructors

    /// <summary>
    /// Header is copied into ProfileGroupName, which holds the text being edited during a rename;
    /// RenameProfileGroup resets it from Header when the new name is empty. With a null project no
    /// files are scanned and the group starts with no entries.
    /// </summary>
    public ProfileGroupViewModel(long profileGroupID, string header, GedoScan2Project project, bool isStandardGroup = false)
        : base(header)
    {
        ProfileGroupID = profileGroupID;
        IsStandardGroup = isStandardGroup;

        IsExpanded = true;
        CanBeSelected = true;
        Visibility = Visibility.Visible;
        ProfileGroupName = Header;

        if (project != null)
        {
            LoadProfiles(project);
        }
    }
    #endregion

    #region Fields

    private ICommand _renameProfileGroupCommand;
    private ICommand _showRenameDialogCommand;
    private ICommand _showMoveToProfileGroupDialogCommand;
    private ICommand _showMoveToNewProfileGroupDialogCommand;
    private ICommand _showCopyToExportDialogCommand;
    private ICommand _showCopyToNewExportDialogCommand;
    private ICommand _deleteProfileGroupCommand;
    private ICommand _hideRenameDialogCommand;

    #endregion

    #region Properties

    public string ProfileGroupName { get; set; }

    public bool IsStandardGroup { get; set; }

    public long ProfileGroupID { get; set; }

    /// <summary>
    /// Filters Nodes by type, so children that are not profile entries are left out; the sequence
    /// is evaluated again on each enumeration and so reflects later Add and Remove calls.
    /// </summary>
    public IEnumerable<ProfileEntryViewModel> ProfileEntries
    {
        get
        {
            return Nodes.OfType<ProfileEntryViewModel>();
        }
    }

    public void CreateProfileEntry(string filePath,
                               Station station,
                               string track,
                               DateTime measurementDate)
    {
        string directoryName = System.IO.Path.GetDirectoryName(filePath);

        // Only files lying directly in the current project's profiles directory are accepted; any
        // other path, or one without a directory part, is ignored without notice. The comparison
        // is an exact, case-sensitive string match.
        if ((directoryName == null) || !directoryName.Equals(GedoScan2Project.Current.ProfilesDirectory))
        {
            return;
        }

        string fileName = System.IO.Path.GetFileName(filePath);

        var profileEntry = ScanOfficeDatabase.GetProfileEntryFromSectionFile(fileName);

        // A file the database already knows is moved rather than duplicated: its stored group ID
        // is replaced and its node is removed from the old group. The station, track and date
        // arguments are not used in this case, so the stored metadata stays as it was.
        if (profileEntry != null)
        {
            long oldProfileGroupID = profileEntry.ProfileGroupID;
            profileEntry.ProfileGroupID = ProfileGroupID;
            ScanOfficeDatabase.SaveProfileEntry(profileEntry);

            // First throws if no group node or entry node carries the old IDs; when the old group
            // is this one, the entry is removed here and added again below.
            ProfileGroupViewModel oldProfileGroup =
                ProjectExplorerTool.Instance.Profiles2DNode.ProfileGroups.First(p => p.ProfileGroupID.Equals(oldProfileGroupID));
            ProfileEntryViewModel oldProfileEntry = oldProfileGroup.ProfileEntries.First(e => e.ProfileEntryID.Equals(profileEntry.ProfileEntryID));

            oldProfileGroup.Remove(oldProfileEntry);

            Add(GetProfileEntryViewModel(profileEntry.SectionFile, profileEntry.ProfileEntryID));
        }
        else
        {
            //Profile file was not created in project directory before. Create a new entry now
            var sectionMetaData = new SectionMetaData
            {
                    DbStation = new DBStation(station.Value, station.IsOverlength),
                    Track = track,
                    MeasurementDate = measurementDate
            };
            var newProfileEntry = new ProfileEntry
            {
                    SectionFile = fileName,
                    ProfileGroupID = ProfileGroupID,
                    SectionMetaData = sectionMetaData
            };

            ScanOfficeDatabase.SaveProfileEntry(newProfileEntry);
            Add(GetProfileEntryViewModel(fileName, newProfileEntry.ProfileEntryID));
        }
    }

    public void SelectAllNodes()
    {
        foreach (var node in Nodes)
        {
            node.IsSelected = true;
        }
        
        // Clears the group's own selection after marking its children, so only the profile entries
        // end up selected.
        IsSelected = false;
    }

    public override string ToString()
    {
        return Header;
    }

    public void RenameProfileGroup(string profileGroupName)
    {
        // An empty or null name cancels the rename: the edit text is reset to the current header
        // and the dialog is hidden.
        if (!string.IsNullOrEmpty(profileGroupName))
        {
            // A name already used by any group stops the rename with only a log message; edit mode
            // stays on so the user can enter another name.
            if (ScanOfficeDatabase.ExistsProfileGroup(profileGroupName))
            {
                Logger.Info($"Can not rename group, because '{profileGroupName}' already exits.");
                return;
            }

            ProfileGroup profileGroup = ScanOfficeDatabase.GetProfileGroupByID(ProfileGroupID);
            // If the group row is missing, the header keeps its old text, although edit mode is
            // still left below.
            if (profileGroup != null)
            {
                profileGroup.Name = profileGroupName;
                ScanOfficeDatabase.SaveProfileGroup(profileGroup);
                Header = profileGroup.Name;
            }

            IsInEditMode = false;
        }
        else
        {
            ProfileGroupName = Header;
            HideRenameDialogCommand.Execute(null);
        }
    }

    private void LoadProfiles(GedoScan2Project project)
    {
        Logger.Info("Loading profile entries...");

        string extension = "*.sect";

        // EnumerateFiles searches only the top level of this directory, not its subfolders.
        var d = new DirectoryInfo(project.ProfilesDirectory);

        IEnumerable<FileInfo> profileFiles = d.EnumerateFiles(extension);
        List<ProfileEntryViewModel> profileEntriesNew = new List<ProfileEntryViewModel>();

        foreach (var profileFile in profileFiles)
        {
            // A file with no database entry is claimed by this group, so an unknown file lands in
            // whichever group loads first.
            if (!ScanOfficeDatabase.ExistsProfileEntry(profileFile.Name))
            {
                Logger.Info($"Add new profile '{profileFile.Name}'");
                //Profile file was not created in project directory before.

                var profileEntry = new ProfileEntry
                {
                        SectionFile = profileFile.Name,
                        ProfileGroupID = ProfileGroupID
                };

                ScanOfficeDatabase.SaveProfileEntry(profileEntry);
                profileEntriesNew.Add(GetProfileEntryViewModel(profileFile.Name, profileEntry.ProfileEntryID));

            }
            else
            {
                //Profile entry already in DB.
                var profileEntry =
                    ScanOfficeDatabase.GetProfileEntryFromSectionFile(profileFile.Name);

                //Check if entry is in the right group. If not then it was moved and is found under different group in dictlist!
                if (profileEntry.ProfileGroupID == ProfileGroupID)
                {
                    profileEntriesNew.Add(GetProfileEntryViewModel(profileFile.Name, profileEntry.ProfileEntryID));
                }
            }
        }

        // Entries are added in ascending ProfileEntryID order rather than directory order; for
        // example, b.sect with ID 7 and a.sect with ID 3 appear as a, then b.
        foreach (var profileEntryNew in profileEntriesNew.OrderBy(e => e.ProfileEntryID))
        {
            Add(profileEntryNew);
        }
    }

    /// <summary>
    /// Builds the path from the current project rather than the one passed to the constructor, and
    /// drops the extension from the name, so km12.sect is listed as km12. The new node gets this
    /// group as its parent and carries this group's ID.
    /// </summary>
    private ProfileEntryViewModel GetProfileEntryViewModel(string fileName, long profileEntryID)
    {
        string filePath = System.IO.Path.Combine(GedoScan2Project.Current.ProfilesDirectory, fileName);
        string entryName = System.IO.Path.GetFileNameWithoutExtension(fileName);
        string profilePath = filePath;
        long profileGroupID = ProfileGroupID;

        var profileEntryViewModel =
            new ProfileEntryViewModel(profileEntryID, entryName, profilePath, true, profileGroupID, this);
        return profileEntryViewModel;
    }


    #endregion

    #region ICommands

    /// <summary>
    /// Each command is created on first access and reused afterwards; commands built with this
    /// group act on it, while the move and copy commands get no group reference.
    /// </summary>
    public ICommand RenameProfileGroupCommand
    {
        get
        {
            return _renameProfileGroupCommand ?? (_renameProfileGroupCommand = new RenameProfileGroupCommand(this));
        }
    }

    public ICommand ShowRenameDialogCommand
    {
        get
        {
            return _showRenameDialogCommand ?? (_showRenameDialogCommand = new ShowRenameDialogCommand(this));
        }
    }

    public ICommand HideRenameDialogCommand
    {
        get
        {
            return _hideRenameDialogCommand ?? (_hideRenameDialogCommand = new HideRenameDialogCommand(this));
        }
    }

    public ICommand DeleteProfileGroupCommand
    {
        get
        {
            return _deleteProfileGroupCommand ?? (_deleteProfileGroupCommand = new DeleteProfileGroupCommand(this));
        }
    }

    public ICommand ShowMoveToProfileGroupDialogCommand
    {
        get
        {
            return _showMoveToProfileGroupDialogCommand ?? (_showMoveToProfileGroupDialogCommand = new ShowMoveToProfileGroupDialogCommand());
        }
    }

    public ICommand ShowMoveToNewProfileGroupDialogCommand
    {
        get
        {
            return _showMoveToNewProfileGroupDialogCommand ?? (_showMoveToNewProfileGroupDialogCommand = new ShowMoveToNewProfileGroupDialogCommand(false));
        }
    }

    public ICommand ShowCopyToExportDialogCommand
    {
        get
        {
            return _showCopyToExportDialogCommand ?? (_showCopyToExportDialogCommand = new ShowCopyToExportDialogCommand());
        }
    }

    public ICommand ShowCopyToNewExportDialogCommand
    {
        get
        {
            return _showCopyToNewExportDialogCommand ?? (_showCopyToNewExportDialogCommand = new ShowCopyToNewExportDialogCommand(false));
        }
    }

    #endregion
}
