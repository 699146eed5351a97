/*
 * Code-behind for the second stage view that only loads its XAML layout and has no logic of its
 * own.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.FixDualScanGeometry
{
    /// <summary>
    /// Interaction logic for FixDualScanStage2View.xaml
    /// </summary>
    public partial class FixDualScanStage2View : UserControl
    {
        public FixDualScanStage2View()
        {
            InitializeComponent();
        }
    }
}
