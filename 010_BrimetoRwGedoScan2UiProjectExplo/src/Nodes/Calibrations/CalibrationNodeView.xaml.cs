/*
 * Code-behind for the calibration node view, which only loads its XAML.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Calibrations
{
    public partial class CalibrationNodeView : UserControl
    {
        public CalibrationNodeView()
        {
            InitializeComponent();
        }
    }
}
