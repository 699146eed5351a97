/*
 * Carries selected profile entries during a copy drag into profile groups or export groups.
 * TryDrag accepts any selection that contains at least one profile entry and keeps only the
 * ProfileEntryViewModel items. DragOver accepts a profile group, or an export group whose AppArmor
 * check passes for the DXF, StanGeo and PDF types. Drop runs a command built from the target
 * group's ID: a move for profile groups and a copy for export groups, each executed with a null
 * parameter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Profiles2D;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.DragDrop.Payload
{
    internal class DragProfileEntryPayload : IDragDropPayload
    {
        /// <summary>
        /// Other node types may be mixed into the selection; they are filtered out, so the payload
        /// list holds only profile entries and may still be non-empty alongside them.
        /// </summary>
        public static bool TryDrag(DataTreeSelection selection, out IDragDropPayload payload)
        {
            if (!selection.Contains(DataTreeNodes.ProfileEntry))
            {
                payload = null;
                return false;
            }

            List<ProfileEntryViewModel> profileEntryViewModels = selection.SelectedItems
                .OfType<ProfileEntryViewModel>().ToList();

            payload = new DragProfileEntryPayload(profileEntryViewModels);
            return true;
        }

        private DragProfileEntryPayload(List<ProfileEntryViewModel> profileEntryViewModels)
        {
            ProfileEntryViewModels = profileEntryViewModels;
        }

        public DragDropEffects AllowedEffects => DragDropEffects.Copy;

        public List<ProfileEntryViewModel> ProfileEntryViewModels { get; }

        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.TargetItem is not ProfileGroupViewModel
                && dropInfo.TargetItem is not ExportGroupViewModel)
            {
                return;
            }

            // Export types not listed in the switch need no check and go straight to the
            // highlight. A failed check returns before any effect is set, so the target is not
            // offered as a drop target.
            if (dropInfo.TargetItem is ExportGroupViewModel exportGroupViewModel)
            {
                switch (exportGroupViewModel.ExportType)
                {
                    case ExportType.Dxf:
                        if (!AppArmor.Check(203u)) return;
                        break;
                    case ExportType.StanGeo:
                        if (!AppArmor.Check(206u)) return;
                        break;
                    case ExportType.Pdf:
                        if (!AppArmor.Check(204u)) return;
                        break;
                }
            }

            dropInfo.Effects = AllowedEffects;
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
        }

        public void Drop(IDropInfo dropInfo, ProjectExplorerTool explorer)
        {
            // A target that is neither group type is ignored, matching the targets DragOver
            // accepts; the AppArmor checks are not run again at drop time.
            switch (dropInfo.TargetItem)
            {
                case ProfileGroupViewModel profileGroupViewModel:
                    DropOnProfileGroup(profileGroupViewModel);
                    break;
                case ExportGroupViewModel exportGroupViewModel:
                    DropOnExportGroup(exportGroupViewModel);
                    break;
                default:
                    return;
            }
        }

        private void DropOnProfileGroup(ProfileGroupViewModel profileGroupViewModel)
        {
            MoveToProfileGroupCommand command = new MoveToProfileGroupCommand(profileGroupViewModel.ProfileGroupID);
            command.Execute(null);
        }

        private void DropOnExportGroup(ExportGroupViewModel exportGroupViewModel)
        {
            CopyToExportGroupCommand command = new CopyToExportGroupCommand(exportGroupViewModel.ExportGroupID);
            command.Execute(null);
        }
    }
}
