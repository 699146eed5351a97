/*
 * Offers one cancel action across the collision test and the three profile-loading commands of the
 * tool's ClearanceSelection. It reads these commands from the tool on every use, so it always acts
 * on the tool's current command instances.
 */
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.CollisionTesting.Commands
{
    internal class CollisionToolCancelCommand : CommandBase
    {
        private readonly CollisionTool _tool;
        /// <inheritdoc />
        public CollisionToolCancelCommand(CollisionTool tool)
        {
            _tool = tool;
        }

        /// <summary>
        /// Enumerated afresh on each access, so commands the tool creates lazily are picked up.
        /// </summary>
        private IEnumerable<AsyncCommandBase> CancellableCommands
        {
            get
            {
                yield return _tool.RunCollisionTestCommand;
                yield return _tool.ClearanceSelection.LoadNorraviaDynamicClearanceCommand;
                yield return _tool.ClearanceSelection.LoadCustomFunctionClearanceCommand;
                yield return _tool.ClearanceSelection.SelectWagonCompositionsCommand;
            }
        }

        /// <inheritdoc />
        public override bool CanExecute(object parameter)
            => CancellableCommands.All(a => !a.IsCancellationRequested);

        /// <inheritdoc />
        protected override void DoExecute(object parameter)
        {
            // Only busy commands are cancelled; CanExecute is false while any command has a
            // pending cancellation request, and RaiseCanExecuteChanged makes the UI re-query it at
            // once.
            foreach (var cmd in CancellableCommands.Where(w => w.IsBusy))
            {
                Logger.Info("Cancel " + cmd.GetType().Name);
                cmd.Cancel();
            }
            RaiseCanExecuteChanged();
        }
    }
}
