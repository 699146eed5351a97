/*
 * Code-behind for a modal window that shows the bound export options with OK and Cancel.
 */
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Options {
    public partial class ExportScansOptionsDialog : Window {
        public ExportScansOptionsDialog() {
            InitializeComponent();
        }
    }
}
