/*
 * Removes the selected station equations from the mode's list, then lets the mode refresh. The
 * command listens to the selection and is enabled only when at least one equation is selected.
 * Execution still returns early on a null selection.
 */
using System;
using System.Linq.Expressions;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.ManualStationEquations
{
    internal sealed class DeleteCustomStationEquationsCommand : CommandBase
    {
        private readonly ManualStationEquationsMode _vm;

        public DeleteCustomStationEquationsCommand(ManualStationEquationsMode vm)
        {
            _vm = vm ?? throw new ArgumentNullException(nameof(vm));

            ListenOn<ManualStationEquationsMode, StationEquationViewModel[]?>(
                vm, v => v.SelectedStationEquations);
        }

        public override bool CanExecute(object parameter)
        {
            var selected = _vm.SelectedStationEquations;
            return selected is { Length: > 0 };
        }

        protected override void DoExecute(object parameter)
        {
            var vm = _vm;
            var items = vm.StationEquations;
            var selected = vm.SelectedStationEquations;
            if (selected is null)
                return;

            // The loop runs over the selection array, not the collection, so removals do not
            // disturb it. An item not in the list is simply not removed.
            foreach (var item in selected)
                items.Remove(item);

            vm.UpdateAfterCollectionChange();
        }
    }
}
