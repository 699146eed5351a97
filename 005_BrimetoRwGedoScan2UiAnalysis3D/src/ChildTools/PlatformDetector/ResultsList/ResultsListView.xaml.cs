/*
 * Results list view that hands its DataGrid to the view model's column settings and copies the
 * grid selection into the view model.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector.ResultsList;

public partial class ResultsListView
{
    public ResultsListView()
    {
        this.InitializeComponent();
        this.DataContextChanged += this.OnDataContextChanged;
    }

    /// <summary>
    /// Detaching from the old view model before attaching to the new one keeps the grid registered
    /// with only one column settings object.
    /// </summary>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is ResultsListViewModel viewModelOld)
            viewModelOld.ColumnsSettings.Detach(this.DataGrid);

        if (e.NewValue is ResultsListViewModel viewModelNew)
            viewModelNew.ColumnsSettings.Attach(this.DataGrid);
    }

    private void DataGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!(sender is DataGrid dataGrid) || !(this.DataContext is ResultsListViewModel dataContext))
            return;
        // Every selection change replaces SelectedItems with a fresh array of the selected
        // containers.
        dataContext.SelectedItems = dataGrid.SelectedItems.Cast<DetectionResultContainer>().ToArray();


    }
}
