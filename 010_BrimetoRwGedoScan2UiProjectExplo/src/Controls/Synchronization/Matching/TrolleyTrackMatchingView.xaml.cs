/*
 * Code-behind for the trolley-to-track matching view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.Matching
{
    public partial class TrolleyTrackMatchingView : UserControl
    {
        public TrolleyTrackMatchingView()
        {
            InitializeComponent();
        }
    }
}
