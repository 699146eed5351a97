/*
 * Code-behind of the scale-point mode's view: hands the grid's selected rows to the mode, which
 * the delete command reads.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.ManualScalePoints;

public partial class ManualScalePointsView : UserControl
{
    public ManualScalePointsView()
    {
        InitializeComponent();
    }

    private void DataGridOnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (DataContext is not ManualScalePointsMode vm || sender is not DataGrid dataGrid)
            return;

        vm.SelectedScalePoints = dataGrid.SelectedItems.OfType<ManualScalePointViewModel>().ToArray();
    }
}
