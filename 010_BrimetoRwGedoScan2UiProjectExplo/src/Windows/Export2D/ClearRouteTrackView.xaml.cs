/*
 * A track panel for one column of the clear-route grid. It gives itself a fresh
 * ClearRouteTrackViewModel, which the settings window may replace.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Export2D
{
    /// <summary>
    /// Interaction logic for ClearRouteTrackView.xaml
    /// </summary>
    public partial class ClearRouteTrackView : UserControl
    {
        public ClearRouteTrackView()
        {
            InitializeComponent();
            DataContext = new ClearRouteTrackViewModel();
        }
    }
}
