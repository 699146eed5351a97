/*
 * Code-behind that keeps three data grids and the point statistics view model in step. It
 * subscribes to the view model's events whenever the data context changes, scrolls a newly added
 * point into view, and pushes the selection from any grid into the view model. When the view
 * model's selection becomes empty, it clears all three grids.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.SettingsAndInfoPanel;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic
{
    /// <summary>
    /// Interaction logic for PointStatisticsList.xaml
    /// </summary>
    public partial class PointStatisticsList : UserControl
    {
        public PointStatisticsList()
        {
            InitializeComponent();

            // Handles the view model being replaced: the handler detaches from the old one so that
            // it stops calling into this control.
            DataContextChanged += OnDataContextChanged;
        }

        public static string UnitSymbolLargeDist =>
            UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.LongDistance).Unit.Symbol();

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is PointStatisticsListViewModel oldVm)
            {
                oldVm.NewPointAdded -= OnNewPointAdded;
                oldVm.SelectionChanged -= OnViewModelSelectionChanged;
            }

            if (e.NewValue is PointStatisticsListViewModel newVm)
            {
                newVm.NewPointAdded += OnNewPointAdded;
                newVm.SelectionChanged += OnViewModelSelectionChanged;
            }
        }

        private void OnNewPointAdded(object sender, ImuPointChangedEventArgs e)
        {
            // Returns early if the new point is not yet among the grid's items.
            var added = PointsList.Items
                .OfType<PointStatistics>()
                .FirstOrDefault(f => f.PointId == e.PointId);

            if (added is null) { return; }

            // Deferred to Loaded priority, so the scroll runs only after the grid has done its
            // pending layout.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                PointsList.ScrollIntoView(added);
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void OnDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(sender is DataGrid source && DataContext is PointStatisticsListViewModel vm)) { return; }

            // All three grids share this handler, and the grid that changed last overwrites the
            // view model selection. When both that grid and the view model selection are empty,
            // nothing is assigned, which also ends the loop when the grids are cleared below.
            var hasEmptyVmSelection = vm.SelectedPoints == null || vm.SelectedPoints.Length == 0;

            if (source.SelectedItem == null && hasEmptyVmSelection) { return; }

            vm.SelectedPoints = source.SelectedItems.Cast<PointStatistics>().ToArray();
        }

        private void OnViewModelSelectionChanged(object sender, EventArgs e)
        {
            if (!(sender is PointStatisticsListViewModel vm))
            {
                throw new InvalidOperationException();
            }
            var vmSelection = vm.SelectedPoints;

            // Only an empty view model selection is mirrored back to the grids; a non-empty one
            // leaves them as they are.
            if (vmSelection != null && vmSelection.Length > 0)
            {
                return;
            }

            PointsList.SelectedItem = null;
            RefPointCheckList.SelectedItem = null;
            StatisticsList.SelectedItem = null;
        }

    }
}
