/*
 * Code-behind for the first stage view that only loads its XAML layout and has no logic of its
 * own.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.FixDualScanGeometry
{
    /// <summary>
    /// Interaction logic for FixDualScanStage1View.xaml
    /// </summary>
    public partial class FixDualScanStage1View : UserControl
    {
        public FixDualScanStage1View()
        {
            InitializeComponent();
        }
    }
}
