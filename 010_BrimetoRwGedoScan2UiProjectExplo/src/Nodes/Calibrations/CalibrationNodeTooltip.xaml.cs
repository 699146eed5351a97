/*
 * Code-behind for the calibration node tooltip, which only loads its XAML.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Calibrations
{
    public partial class CalibrationNodeTooltip : UserControl
    {
        public CalibrationNodeTooltip()
        {
            InitializeComponent();
        }
    }
}
