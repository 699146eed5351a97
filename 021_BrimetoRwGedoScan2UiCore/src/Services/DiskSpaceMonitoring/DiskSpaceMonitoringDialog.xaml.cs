/*
 * Code-behind for the low-disk-space dialog: shows the monitoring service's values and opens over
 * the main window.
 */
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Services.DiskSpaceMonitoring
{
    public partial class DiskSpaceMonitoringDialog
    {
        public DiskSpaceMonitoringDialog(DiskSpaceMonitoringService viewModel = null)
        {
            InitializeComponent();
            DataContext = viewModel;
            Owner = Application.Current?.MainWindow;
        }
    }
}
