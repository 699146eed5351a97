/*
 * Code-behind for the per-device calibration result view; it only loads the layout defined in XAML
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Calibration
{
    /// <summary>
    /// Interaction logic for ScanDeviceCalibrationResultView.xaml
    /// </summary>
    public partial class ScanDeviceCalibrationResultView : UserControl
    {
        public ScanDeviceCalibrationResultView()
        {
            InitializeComponent();
        }
    }
}
