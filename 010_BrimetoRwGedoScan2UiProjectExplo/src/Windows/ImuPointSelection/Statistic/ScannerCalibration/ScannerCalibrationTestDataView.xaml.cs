/*
 * Code-behind for a WPF user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.ScannerCalibration;

public partial class ScannerCalibrationTestDataView : UserControl {
    public ScannerCalibrationTestDataView () {
        InitializeComponent ();
    }
}
