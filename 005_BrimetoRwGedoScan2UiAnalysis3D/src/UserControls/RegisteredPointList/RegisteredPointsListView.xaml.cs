/*
 * Keeps a tri-state select-all checkbox in step with the DataGrid selection and handles bulk
 * selection changes from that checkbox and from the Invert button. Every bulk change is wrapped in
 * a pause and resume pair that detaches the checkbox updater and tells the view model to pause its
 * own selection handling. After the change the checkbox state is recomputed once. When the
 * DataContext changes, the DataGrid is handed from the old view model to the new one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.RegisteredPointList
{
    public partial class RegisteredPointsListView
    {
        private readonly CheckBox _selectAllCheckbox;

        public RegisteredPointsListView()
        {
            InitializeComponent();

            // The checkbox is a resource rather than part of the visual tree, so it is found by
            // scanning the resource entries; Single throws unless exactly one CheckBox resource
            // exists.
            var selectAll = Resources.OfType<DictionaryEntry>().Single(s => s.Value is CheckBox);
            _selectAllCheckbox = (CheckBox)selectAll.Value;

            DataContextChanged += OnDataContextChanged;
            DataGrid.SelectionChanged += UpdateTriStateCheckboxOnSelectionChange;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is RegisteredPointsListViewModel vmOld)
            {
                vmOld.OnDataGridChanged(DataGrid, false);
            }

            if (DataContext is RegisteredPointsListViewModel vm)
            {
                vm.OnDataGridChanged(DataGrid, true);
            }
        }

        private void InvertButton_OnClick(object sender, RoutedEventArgs e)
        {
            var selectedItems = DataGrid.SelectedItems;
            // A copy is needed because the live SelectedItems collection is cleared below.
            var prevSelectedItems = new List<object>(selectedItems.Count);
            prevSelectedItems.AddRange(selectedItems.Cast<object>());

            var vm = PauseSelectionChangeEventsForBulkUpdate();
            selectedItems.Clear();

            foreach (var item in DataGrid.Items)
            {
                // Items are matched by reference. For example, with A, B and C listed and only A
                // selected, B and C end up selected.
                var itemNotPreviouslySelected = !prevSelectedItems.Any(a => a == item);
                if (itemNotPreviouslySelected)
                {
                    selectedItems.Add(item);
                }
            }

            ResumeSelectionChangeEventsAfterBulkUpdate(vm);
        }

        private void SelectAllCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            // An indeterminate click state changes nothing; checked selects every item, unchecked
            // leaves the selection empty.
            if (sender is not CheckBox checkbox || checkbox.IsChecked == null)
            {
                return;
            }

            var vm = PauseSelectionChangeEventsForBulkUpdate();
            DataGrid.SelectedItems.Clear();

            if (checkbox.IsChecked == true)
            {
                foreach (var obj in DataGrid.Items)
                {
                    DataGrid.SelectedItems.Add(obj);
                }
            }

            ResumeSelectionChangeEventsAfterBulkUpdate(vm);
        }

        /// <summary>
        /// Pause code that reacts to selection changes to avoid unnecessary interactions while updating the selection in bulk.<br></br>
        /// Do not forget to invoke <see cref="ResumeSelectionChangeEventsAfterBulkUpdate"/> after.
        /// </summary>
        private RegisteredPointsListViewModel PauseSelectionChangeEventsForBulkUpdate()
        {
            // The handler is detached before the DataContext check, so it stays detached even
            // without a view model; Resume always attaches it again, which keeps the pair
            // balanced.
            DataGrid.SelectionChanged -= UpdateTriStateCheckboxOnSelectionChange;

            if (DataContext is not RegisteredPointsListViewModel vm)
            {
                return null;
            }

            vm.PauseSelectionChangeEventsForBulkUpdate(DataGrid);
            return vm;
        }

        private void ResumeSelectionChangeEventsAfterBulkUpdate(RegisteredPointsListViewModel vm)
        {
            DataGrid.SelectionChanged += UpdateTriStateCheckboxOnSelectionChange;
            // One recompute replaces the per-item updates that were skipped during the bulk
            // change.
            UpdateTriStateCheckboxOnSelectionChange(null, null);
            vm?.ResumeSelectionChangeEventsAfterBulkUpdate(DataGrid);
        }

        private void UpdateTriStateCheckboxOnSelectionChange(object _, SelectionChangedEventArgs __)
        {
            var dg = DataGrid;
            var allItemsCount = dg.Items.Count;
            var selectedItemsCount = dg.SelectedItems.Count;
            // An empty grid has zero selected items and so shows unchecked; all selected shows
            // checked, and a partial selection shows the indeterminate state.
            if (selectedItemsCount == 0)
            {
                _selectAllCheckbox.IsChecked = false;
            }
            else if (selectedItemsCount == allItemsCount)
            {
                _selectAllCheckbox.IsChecked = true;
            }
            else
            {
                _selectAllCheckbox.IsChecked = null;
            }
        }
    }
}
