/*
 * Code-behind for the track plot with sync points; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.Track
{
    /// <summary>
    /// Interaction logic for TrackWithSyncPointsPlotView.xaml
    /// </summary>
    public partial class TrackWithSyncPointsPlotView : UserControl
    {
        public TrackWithSyncPointsPlotView()
        {
            InitializeComponent();
        }
    }
}
