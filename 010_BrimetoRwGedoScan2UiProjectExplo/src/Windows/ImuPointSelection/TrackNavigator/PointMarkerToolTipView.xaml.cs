/*
 * Tooltip body that shows a point's description, ID and chainage, plus its code or pause offset
 * depending on the point's type.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.TrackNavigator;

/// <summary>
/// Interaction logic for PointMarkerToolTipView.xaml
/// </summary>
public partial class PointMarkerToolTipView
{
    public PointMarkerToolTipView()
    {
        this.InitializeComponent();
    }
}
