/*
 * Code-behind for the local synchronization settings view; it only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.Local
{
    /// <summary>
    /// Interaction logic for LocalSyncSettingsView.xaml
    /// </summary>
    public partial class LocalSyncSettingsView : System.Windows.Controls.UserControl
    {
        public LocalSyncSettingsView()
        {
            InitializeComponent();
        }
    }
}
