/*
 * Connects the results grid to its view model: column settings follow whichever view model is the
 * DataContext, and the grid's selection is copied into the view model each time it changes.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.ResultsList;

/// <summary>
/// The results list.
/// </summary>
public partial class ResultsListView
{
    public ResultsListView()
    {
        InitializeComponent();
        // Column settings are tied to the DataContext, so they are wired here and not in the
        // constructor body.
        DataContextChanged += OnDataContextChanged;
    }

    /// <summary>
    /// Detaching from the old view model before attaching the new one keeps the grid from being
    /// driven by two column settings objects.
    /// </summary>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is GroundCoilResultsListViewModel vmOld)
        {
            vmOld.ColumnsSettings.Detach(DataGrid);
        }

        if (e.NewValue is GroundCoilResultsListViewModel vmNew)
        {
            vmNew.ColumnsSettings.Attach(DataGrid);
        }
    }

    private void DataGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // If the DataContext is not the expected view model, the selection is ignored.
        if (sender is not DataGrid dg || DataContext is not GroundCoilResultsListViewModel vm) return;

        // A new array is made on every change, so the view model receives a snapshot and not the
        // live collection.
        vm.SelectedItems = dg.SelectedItems.Cast<GroundCoilDetectionResultContainer>().ToArray();
    }
}
