/*
 * Code-behind for the ScannerNotCalibratedWarning control; it only loads the layout defined in
 * XAML.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.Scanner45Warning
{
    /// <summary>
    /// Interaction logic for ScannerNotCalibratedWarning.xaml
    /// </summary>
    public partial class ScannerNotCalibratedWarning : UserControl
    {
        public ScannerNotCalibratedWarning()
        {
            InitializeComponent();
        }
    }
}
