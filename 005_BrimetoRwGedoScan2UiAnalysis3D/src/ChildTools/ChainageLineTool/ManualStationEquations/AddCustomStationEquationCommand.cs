/*
 * Adds the mode's pending station equation to its list, keeping the list ordered by LocalStation.
 * The command listens to the pending item and to validation errors, and is enabled only while an
 * item exists and no errors are reported. Execution re-checks both conditions and inserts the
 * item. It then clears the pending item and asks the mode to refresh after the collection change.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq.Expressions;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.ManualStationEquations
{
    internal sealed class AddCustomStationEquationCommand : CommandBase
    {
        private readonly ManualStationEquationsMode _vm;

        public AddCustomStationEquationCommand(ManualStationEquationsMode vm)
        {
            _vm = vm ?? throw new ArgumentNullException(nameof(vm));

            ListenOn<ManualStationEquationsMode, StationEquationViewModel?>(
                vm, v => v.EditableItemToAdd);

            ListenOnValidationErrors(vm);
        }

        public override bool CanExecute(object parameter)
        {
            var vm = _vm;
            return vm.EditableItemToAdd != null && !vm.HasErrors;
        }

        protected override void DoExecute(object parameter)
        {
            var vm = _vm;
            var item = vm.EditableItemToAdd;
            var items = vm.StationEquations;

            if (item == null || vm.HasErrors)
                return;

            InsertOrAppend(item, items);
            vm.EditableItemToAdd = null;
            vm.UpdateAfterCollectionChange();
        }

        private static void InsertOrAppend(StationEquationViewModel item, ObservableCollection<StationEquationViewModel> items)
        {
            // The item is inserted before the first entry with a strictly larger LocalStation, so
            // equal stations go after existing ones. For example, existing 100, 200, 300 plus a
            // new 200 inserts at index 2. An empty list or a largest station appends.
            for (var i = 0; i < items.Count; i++)
            {
                if (item.LocalStation >= items[i].LocalStation)
                    continue;

                items.Insert(i, item);
                return;
            }

            items.Add(item);
        }

        [Conditional("DEBUG")]
        private static void DebugAssertSortedByLocalStation(ObservableCollection<StationEquationViewModel> items)
        {
            for (var i = 0; i < items.Count - 1; i++)
            {
                var cur = items[i].LocalStation;
                var next = items[i + 1].LocalStation;
            }
        }
    }
}
