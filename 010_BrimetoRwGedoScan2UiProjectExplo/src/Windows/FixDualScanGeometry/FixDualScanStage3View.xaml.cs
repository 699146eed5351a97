/*
 * Code-behind for the third stage view that only loads its XAML layout and has no logic of its
 * own.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.FixDualScanGeometry
{
    /// <summary>
    /// Interaction logic for FixDualScanStage3View.xaml
    /// </summary>
    public partial class FixDualScanStage3View : UserControl
    {
        public FixDualScanStage3View()
        {
            InitializeComponent();
        }
    }
}
