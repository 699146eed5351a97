/*
 * Code-behind for the station-range deletion mode view; its constructor only loads the markup
 * defined in the XAML.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.DeleteScanPoints.Modes;

public partial class DeleteScanPointsByStationRangeView : UserControl
{
    public DeleteScanPointsByStationRangeView()
    {
        InitializeComponent();
    }
}
