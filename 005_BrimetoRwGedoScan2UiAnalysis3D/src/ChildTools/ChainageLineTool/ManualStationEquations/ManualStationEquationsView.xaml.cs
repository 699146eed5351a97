/*
 * Code-behind that copies the data grid's multi-selection into the mode's
 * SelectedStationEquations.
 */
using System.Linq;
using System.Windows.Controls;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.ManualScalePoints;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.ManualStationEquations;

/// <summary>
/// Interaction logic for ManualStationEquationsView.xaml.
/// </summary>
public partial class ManualStationEquationsView : UserControl
{
    public ManualStationEquationsView()
    {
        InitializeComponent();
    }

    private void DataGridOnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (DataContext is not ManualStationEquationsMode vm || sender is not DataGrid dataGrid)
            return;

        // Selected rows that are not station-equation entries are dropped, and an empty selection
        // yields an empty array rather than null.
        vm.SelectedStationEquations = dataGrid.SelectedItems.OfType<StationEquationViewModel>().ToArray();
    }
}
