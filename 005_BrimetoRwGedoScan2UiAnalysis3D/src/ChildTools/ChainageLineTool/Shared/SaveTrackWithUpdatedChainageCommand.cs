/*
 * Saves the track built by the active chainage tool mode. The command is enabled only when the
 * license check passes, a linked track is set and the mode reports unsaved changes. The
 * constructor listens to license changes and to the two mode properties that CanExecute reads. On
 * execution, a measurement trajectory is saved as a new track and added to its analysis as the
 * primary track. Any other track is replaced by name. The mode is then relinked to the analysis's
 * primary track.
 */
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.Shared
{
    public sealed class SaveTrackWithUpdatedChainageCommand : AsyncCommandBase
    {
        private readonly IChainageLineToolMode _modeVm;

        public SaveTrackWithUpdatedChainageCommand(IChainageLineToolMode modeVm)
        {
            _modeVm = modeVm;

            ListenToAppArmorChanges();
            ListenOn<IChainageLineToolMode, ILinkedTrack?>(modeVm, vm => vm.LinkedTrack);
            ListenOn<IChainageLineToolMode, bool>(modeVm, vm => vm.HasUnsavedChanges);
        }

        public override bool CanExecute(object? parameter)
        {
            // All three conditions must hold, so the command stays disabled until the mode has
            // produced something to write.
            return AppArmor.Check(202u) &&
                   _modeVm.LinkedTrack != null &&
                   _modeVm.HasUnsavedChanges;
        }

        protected override async Task ExecuteAsync(object? parameter, CancellationToken ct)
        {
            // The null-forgiving operator relies on CanExecute having required LinkedTrack. The
            // analysis is captured up front because LinkedTrack is reassigned at the end.
            var linkedTrack = _modeVm.LinkedTrack!;
            var analysis = linkedTrack.Parent;
            var modified = _modeVm.CreateNewTrackWithUpdatedChainage();

            if (linkedTrack.IsMeasurementTrajectory)
            {
                // HINT: A measurement track requires availability as "new track.
                // Saving it as new track also assignes it as primary track of the analysis.
                var newTrack = await Mediator.SaveNewTrackAsync(new SaveNewTrackRequest(
                    modified, linkedTrack.Name, new[] { linkedTrack.Name }));

                // A null result means no new track was saved, so nothing is added and LinkedTrack
                // is left unchanged.
                if (newTrack == null)
                    return;

                await Mediator.AddTrackToAnalysisAsync(new AddTrackToAnalysisRequest(modified, newTrack.Name, analysis)
                {
                    SelectAsPrimaryTrack = true
                });
            }
            else
            {
                await Mediator.ReplaceTrackAsync(new ReplaceTrackRequest(linkedTrack.Name, modified));
            }

            // In the measurement case the added track was selected as primary, so the mode follows
            // it. After a replacement it relinks to whatever the analysis reports as primary.
            _modeVm.LinkedTrack = analysis.PrimaryTrack;
        }
    }
}
