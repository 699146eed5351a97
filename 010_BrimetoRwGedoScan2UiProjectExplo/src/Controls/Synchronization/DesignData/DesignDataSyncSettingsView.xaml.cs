/*
 * Code-behind for the design-data synchronization settings view; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.DesignData
{
    /// <summary>
    /// Interaction logic for DesignDataSyncSettingsView.xaml
    /// </summary>
    public partial class DesignDataSyncSettingsView : UserControl
    {
        public DesignDataSyncSettingsView()
        {
            InitializeComponent();
        }
    }
}
