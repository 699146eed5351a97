/*
 * Computes a dynamic clearance profile from a wagon composition that the user picks in a modal
 * dialog. The context runs the calculation against the current track and the selected static
 * profile. Start and completed notifications are raised on the view model around the calculation,
 * and the result is stored in SelectedDynamicClearanceProfile unless the run was cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection.Dynamic;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection.Commands
{
    public class SelectWagonCompositionsCommand : AsyncCommandBase
    {
        private readonly ClearanceProfileSelectionViewModel _tool;

        public SelectWagonCompositionsCommand(ClearanceProfileSelectionViewModel tool)
        {
            _tool = tool ?? throw new ArgumentNullException(nameof(tool));

            ListenOn<ClearanceProfileSelectionViewModel, BSplineTrack>(tool, vm => vm.CurrentTrack);
            ListenOn<ClearanceProfileSelectionViewModel, IClearanceProfile>(tool, vm => vm.SelectedClearanceProfile);
        }

        public IClearanceProfileSelectionContext Context => _tool.Context;

        /// <summary>
        /// Requires the 202u check, a track, and a selected static profile that is not the empty
        /// placeholder.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return AppArmor.Check(202u) &&
                   _tool.CurrentTrack != null &&
                   _tool.SelectedClearanceProfile != null &&
                   !(_tool.SelectedClearanceProfile is EmptyClearanceProfile);
        }

        protected override async Task ExecuteAsync(object parameter, CancellationToken ct)
        {
            var wagonsManager = new WagonsManagerDialog(Application.Current.MainWindow);
            // Any result other than true, including closing the window, ends the command before
            // any state is read.
            if(wagonsManager.ShowDialog() != true)
                return;

            var composition = wagonsManager.ViewModel.SelectedComposition;

            // Track and profile are read after the dialog closes and checked again, because either
            // can change while the dialog is open.
            var track = _tool.CurrentTrack;
            var clearanceProfile = _tool.SelectedClearanceProfile;

            if (composition == null || track == null || clearanceProfile == null || clearanceProfile is EmptyClearanceProfile)
            {
                return;
            }

            // The finally block pairs every started notification with a completed one, whether the
            // run succeeds, is cancelled or throws.
            _tool.RaiseDynamicClearanceCalculationStarted(this);
            try
            {
                var dynamicProfile = await Context.CreateWagonCompositionAsync(composition, clearanceProfile, track, ct);
                // If cancellation arrives after the calculation has returned, the result is
                // dropped rather than assigned. A thrown OperationCanceledException is swallowed,
                // while other exceptions propagate after the completed notification.
                if (ct.IsCancellationRequested)
                {
                    return;
                }

                _tool.SelectedDynamicClearanceProfile = dynamicProfile;
            }
            catch (OperationCanceledException)
            {
                // ignore
            }
            finally
            {
                _tool.RaiseDynamicClearanceCalculationCompleted(this);
            }
        }
    }
}
