/*
 * Shows the open project's 2D profile groups as child nodes of one tree root and keeps them in
 * step with the database. When a project loads, the database is migrated and the ProfileGroup
 * table is checked. The standard group is added first, then every other group; closing the project
 * clears the nodes. Any child-collection change that touches profile groups is published on the
 * message bus with the full current list. Deleting a group needs confirmation and is refused while
 * exports depend on its entries; otherwise section files, deactivated points and the database row
 * go before the node is removed.
 */
using Brimeto.Rw.GedoScan2.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using log4net;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Profiles2D;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Windows.Exceptions;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public sealed class RootProfiles2DNodeViewModel : TreeViewNodeViewModel<ITreeViewItemViewModel>
	{
		private static readonly ILog Logger = LogManager.GetLogger("RootProfiles2DNodeViewModel");

        private bool _isInEditMode;
        private ICommand _addProfileGroupCommand;

        #region Public

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, so repeated sets with the
        /// same value stay silent.
        /// </summary>
        public bool IsInEditMode
        {
            get => _isInEditMode;
            set
            {
                if (_isInEditMode == value) return;
                _isInEditMode = value;
                OnPropertyChanged("IsInEditMode");
            }
        }

        /// <summary>
        /// Both views filter Nodes by type on every enumeration, so they always reflect the current
        /// children without keeping a copy.
        /// </summary>
        public IEnumerable<ProfileGroupViewModel> ProfileGroups => Nodes.OfType<ProfileGroupViewModel>();
        public IEnumerable<ExportGroupViewModel> ExportGroups => Nodes.OfType<ExportGroupViewModel>();

        #endregion

        #region Implementation/Event-Handler

        /// <summary>
        /// The subscription made here means every later Add, Remove or Clear on this node runs
        /// through OnNodesCollectionChanged.
        /// </summary>
        public RootProfiles2DNodeViewModel()
            : base("RootProfiles2DNodeViewModel")
        {
            CanBeSelected = false;
            IsExpanded = true;
            Nodes.CollectionChanged += OnNodesCollectionChanged;
        }

        /// <summary>
        /// Only an Add or Remove with no profile group among its items is skipped. Every other
        /// change publishes a snapshot: Reset from Clear, Replace, Move, or an Add/Remove that
        /// carries a group. For example, adding one ProfileGroupViewModel sends the bus all groups
        /// now present, not just the new one.
        /// </summary>
        private void OnNodesCollectionChanged(object o, NotifyCollectionChangedEventArgs args)
        {
            IList newItems = args.NewItems;
            // A null item list, as with a Reset, counts as containing no profile groups.
            var newItemsContainProfileGroups = newItems?.OfType<IProfile2DGroup>().Any() ?? false;
            IList oldItems = args.OldItems;
            var oldItemsContainProfileGroups = oldItems?.OfType<IProfile2DGroup>().Any() ?? false;
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add when !newItemsContainProfileGroups:
                case NotifyCollectionChangedAction.Remove when !oldItemsContainProfileGroups:
                    break;
                default:
                    // ToArray fixes the list at this moment, so receivers get a stable array
                    // rather than a lazy query over Nodes.
                    var profileGroups = Nodes.OfType<IProfile2DGroup>().ToArray();
                    MessageBus.RaiseProfileGroupsCollectionChanged(this, profileGroups);
                    break;
            }
        }

        public void OnProjectClosing()
        {
            Clear();
        }

        /// <summary>
        /// A null argument or project is ignored. Any exception from migration or loading is logged
        /// and shown in a dialog, and nodes added before the failure stay in the tree.
        /// </summary>
        public void OnProjectLoaded(ProjectChangedEventArgs ea)
        {
            var project = ea?.Project;
            if (project == null) { return; }

            try
            {
                // Migration runs before the table check so the check sees the migrated schema.
                ScanOfficeDatabase.MigrateDatabase();

                // Without the table the tree is left empty and only a log entry records why.
                if (!ScanOfficeDatabase.CheckIfTableExist("ProfileGroup"))
                {
                    Logger.Error("Database does not contain table 'ProfileGroup'");
                    return;
                }

                InitializeTreeNodes(project);
            }
            catch (Exception e)
            {
                Logger.Error("Database migration/initialization failed", e);
                ExceptionDialog.ShowDialog(e, "support@vendor.example", Appdata.LogFile?.FullName);
            }
        }

        /// <summary>
        /// Non-standard groups are filtered out of the full list because the standard group was
        /// already added first, which keeps it at the top and prevents a duplicate.
        /// </summary>
        private void InitializeTreeNodes(IO.Project.GedoScan2Project project)
        {
            var standardGroup = ScanOfficeDatabase.GetStandardGroup();
            Add(new ProfileGroupViewModel(standardGroup.ProfileGroupID, standardGroup.Name, project, standardGroup.IsStandard));
            var profileGroups = ScanOfficeDatabase.GetProfileGroups().Where(node => !node.IsStandard);
            foreach (var group in profileGroups)
            {
                Add(new ProfileGroupViewModel(group.ProfileGroupID, group.Name, project, group.IsStandard));
            }
        }

        public void DeleteProfileGroup(ProfileGroupViewModel profileGroupViewModel)
        {
            var messageBoxResult = MessageBox.Show(
                Localizer.Get("Profile2D/DeleteProfileGroupCommand/Message"), 
                Localizer.Get("Profile2D/DeleteProfileGroupCommand/Header"), 
                MessageBoxButton.OKCancel, 
                MessageBoxImage.Warning);
            if (messageBoxResult != MessageBoxResult.OK) { return; }

            var canBeDeleted = true;
            var profileEntryNames = new List<string>();
            var exportEntryIds = new List<long>();
            // Export entry IDs from all profile entries of the group are gathered, so the warning
            // can cover every blocking export at once; an ID may appear more than once.
            foreach (var profileEntry in ScanOfficeDatabase.GetProfileEntriesForGroup(profileGroupViewModel.ProfileGroupID))
            {
                var dependentExportEntries = ScanOfficeDatabase.DependentExportEntries(profileEntry.ProfileEntryID);
                if (dependentExportEntries.Length != 0)
                {
                    foreach (var exportEntryId in dependentExportEntries.Select(e => e.ExportEntryID))
                    {
                        exportEntryIds.Add(exportEntryId);
                    }
                    canBeDeleted = false;
                }
            }
            if (!canBeDeleted)
            {
                // Names come from the export nodes currently in the Exports2D tree. An ID with no
                // matching node adds no name, so the list can be shorter than the ID list.
                foreach (var exportEntry in ProjectExplorerTool.Instance.Exports2DNode.ExportGroups.Select(e => e.ExportEntries))
                {
                    foreach (var exportEntryViewModel in exportEntry)
                    {
                        if (exportEntryIds.Contains(exportEntryViewModel.ExportEntryID))
                        {
                            profileEntryNames.Add(exportEntryViewModel.Header);
                        }
                    }
                }
                // The localized message is followed by one export name per line.
                var caption = Localizer.Get("Profile2D/CanNotDeleteProfileGroup/Message") + "\n" + string.Join("\n", profileEntryNames);
                var header = Localizer.Get("Profile2D/CanNotDeleteProfileGroup/Header");
                MessageBox.Show(caption, header, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The entries are queried again here and their files and deactivated points removed
            // before the group row, so the row is deleted last. File.Delete does not throw when
            // the file is already gone.
            foreach (var profileEntry in ScanOfficeDatabase.GetProfileEntriesForGroup(profileGroupViewModel.ProfileGroupID))
            {
                File.Delete(Path.Combine(IO.Project.GedoScan2Project.Current.ProfilesDirectory, profileEntry.SectionFile));
                ScanOfficeDatabase.DeleteDeactivatedPoints((int)EntryType.Profile, profileEntry.ProfileEntryID);
            }

            // The node is removed only when the database reports the group was deleted; that
            // removal also triggers the bus message through OnNodesCollectionChanged.
            if (ScanOfficeDatabase.DeleteProfileGroup(profileGroupViewModel.ProfileGroupID))
            {
                Remove(profileGroupViewModel);
            }
            else
            {
                Logger.Error($"Could not find profile group with id '{profileGroupViewModel.ProfileGroupID}'");
            }
        }

        #endregion Implementation/Event-Handler

        #region command methods

        /// <summary>
        /// Created once on first access and reused afterwards.
        /// </summary>
        public ICommand AddProfileGroupCommand => _addProfileGroupCommand ?? (_addProfileGroupCommand = new ShowMoveToNewProfileGroupDialogCommand(true));

        #endregion
    }
}
