/*
 * Removes linked scans from the 3D analysis whose header matches the clicked scan's
 * Analysis3DHeader. The set removed is every selected linked scan in that analysis plus the
 * clicked one, so clicking an unselected scan still removes it. Every cloud that references any
 * scan in the set is deleted first, one at a time, then each scan is hidden and removed from the
 * analysis. If no analysis matches, nothing happens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedScans;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Analysis3D
{
    public sealed class RemoveLinkedScansFromAnalysisCommand : AsyncCommandBase
    {
        private readonly LinkedScanNodeViewModel _linkedScan;

        public RemoveLinkedScansFromAnalysisCommand(LinkedScanNodeViewModel linkedScan)
        {
            _linkedScan = linkedScan ?? throw new ArgumentNullException(nameof(linkedScan));
        }

        public override bool CanExecute(object parameter)
        {
            return(!AppArmor.IsDemo());
        }
        
        protected override async Task ExecuteAsync(object parameter, CancellationToken ct)
        {
            var analysis3D = 
                ProjectExplorerTool.Instance?.Analysis3DRootNode?.FirstOrDefault(f => f.Header == _linkedScan.Analysis3DHeader);

            if (analysis3D != null)
            {
                var relatedScans = analysis3D.LinkedScans.Where(w => w.IsSelected).ToList();
                // Adds the clicked scan only if it is not already selected, so it is never listed
                // twice.
                if (!relatedScans.Exists(scan => scan == _linkedScan))
                {
                    relatedScans.Add(_linkedScan);
                }

                var selectedScanIds = new HashSet<Guid>(relatedScans.Select(s => s.ScanId));
                // A cloud is deleted if any of its related scans is in the set: with A and C
                // removed, a cloud built from C and D is also deleted.
                var clouds = analysis3D.Clouds.Where(w => selectedScanIds.Overlaps(w.RelatedScanIds)).ToList();

                foreach (var cloud in clouds)
                {
                    // Awaited one by one, unlike the concurrent deletion used when removing a
                    // whole analysis.
                    await cloud.HideAndDeleteSelfAsync();
                }

                foreach (var scan in relatedScans)
                {
                    // Hidden before removal, so the scan is no longer shown once it leaves the
                    // analysis.
                    scan.IsDisplayed = false;
                    analysis3D.Remove(scan);
                }
            }
        }
    }
}
