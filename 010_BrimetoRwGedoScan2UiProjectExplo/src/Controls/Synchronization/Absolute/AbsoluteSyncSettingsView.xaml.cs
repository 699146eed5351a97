/*
 * Code-behind for the absolute synchronization settings view; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.Absolute
{
    /// <summary>
    /// Interaction logic for AbsoluteSyncSettingsView.xaml
    /// </summary>
    public partial class AbsoluteSyncSettingsView : UserControl
    {
        public AbsoluteSyncSettingsView()
        {
            InitializeComponent();
        }
    }
}
