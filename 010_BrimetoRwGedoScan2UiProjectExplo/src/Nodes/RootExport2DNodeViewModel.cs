/*
 * Root node for 2D exports that holds export groups loaded from the scan database alongside other
 * node types, such as profile groups. The two typed properties filter these out of the shared
 * Nodes collection. Whenever the set of IExport2DGroup nodes may have changed, the node publishes
 * the full current list on the message bus. OnProjectLoaded fills it from the ExportGroup table
 * and OnProjectClosing clears it. The node cannot be selected and carries an edit-mode flag for
 * renaming.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using log4net;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Profiles2D;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes
{
    /// <summary>
    /// Represents a tree view node for export 2d
    /// </summary>
    public sealed class RootExport2DNodeViewModel : TreeViewNodeViewModel<ITreeViewItemViewModel>
    {
        private static readonly ILog Logger = LogManager.GetLogger("RootExport2DNodeViewModel");        
        private bool _isInEditMode;
        private ICommand _addExportGroupCommand;

        /// <summary>
        ///     Indicates if the tree view item is in "edit mode" for renaming of the root.
        /// </summary>
        public bool IsInEditMode
        {
            get => _isInEditMode;

            set
            {
                // Raises PropertyChanged only on a real change, so setting the same value twice
                // notifies only once.
                if (_isInEditMode == value)
                {
                    return;
                }

                _isInEditMode = value;
                OnPropertyChanged(nameof(IsInEditMode));
            }
        }

        /// <summary>
        /// Gets all system profile groups (if any).
        /// </summary>
        /// <value>
        /// The system profile groups.
        /// </value>
        public IEnumerable<ProfileGroupViewModel> ProfileGroups => Nodes.OfType<ProfileGroupViewModel>();

        /// <summary>
        /// Gets all export (global) profile groups (if any).
        /// </summary>
        /// <value>
        /// The export profile groups.
        /// </value>
        public IEnumerable<ExportGroupViewModel> ExportGroups => Nodes.OfType<ExportGroupViewModel>();

        /// <summary>
        /// Initializes a new instance of the <see cref="RootExport2DNodeViewModel" /> class.
        /// </summary>
        public RootExport2DNodeViewModel()
            :
            base(nameof(RootExport2DNodeViewModel))
        {

            CanBeSelected = false;
            IsExpanded = true;

            Nodes.CollectionChanged += OnNodesCollectionChanged;
        }

        private void OnNodesCollectionChanged(object o, NotifyCollectionChangedEventArgs args)
        {
            // Add and Remove events whose items contain no IExport2DGroup are ignored, while every
            // other action, such as Reset, Replace or Move, always republishes. For example,
            // adding a node that is not an IExport2DGroup sends nothing, whereas removing one
            // export group sends the remaining groups.
            var addActionContainsExportGroup = args.NewItems?.OfType<IExport2DGroup>().Any() ?? false;
            var removeActionContainsExportGroup = args.OldItems?.OfType<IExport2DGroup>().Any() ?? false;

            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add when !addActionContainsExportGroup:
                case NotifyCollectionChangedAction.Remove when !removeActionContainsExportGroup:
                    return;
            }

            // Subscribers receive the complete current list, not just the added or removed items.
            var groups = Nodes.OfType<IExport2DGroup>().ToArray();
            MessageBus.RaiseExportGroupsCollectionChanged(this, groups);
        }

        /// <summary>
        /// Called when project is closing.
        /// </summary>
        public void OnProjectClosing()
        {
            Clear();
        }

        /// <summary>
        /// Called when project is loaded.
        /// </summary>
        /// <param name="e">The <see cref="ProjectChangedEventArgs"/> instance containing the event data.</param>
        public void OnProjectLoaded(ProjectChangedEventArgs e)
        {
            // A null event or a missing project leaves the node unchanged.
            if (e?.Project == null)
            {
                return;
            }


            // Groups are read from DB.ScanOfficeDatabase, not through the event's project. If the
            // ExportGroup table is missing, the error is logged and no groups are added.
            var exportGroupTable = DB.ScanOfficeDatabase.CheckIfTableExist("ExportGroup");
            if (!exportGroupTable)
            {
                Logger.Error("Database does not contain table 'ExportGroup'");
                return;
            }

            foreach (var exportGroupFromDatabase in DB.ScanOfficeDatabase.GetExportGroups())
            {
                var exportName = exportGroupFromDatabase.Name;
                // The stored numeric type is cast straight to ExportType, and each row becomes one
                // ExportGroupViewModel carrying its id, name and settings id.
                var exportType = (ExportType)exportGroupFromDatabase.Type;
                long exportSettingsId = exportGroupFromDatabase.SettingsID;
                Add(new ExportGroupViewModel(exportGroupFromDatabase.ExportGroupID, exportName, exportType, exportSettingsId));
            }
        }

        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        public ICommand AddExportGroupDialogCommand => _addExportGroupCommand ?? (_addExportGroupCommand = new ShowCopyToNewExportDialogCommand(true));
    }
}
