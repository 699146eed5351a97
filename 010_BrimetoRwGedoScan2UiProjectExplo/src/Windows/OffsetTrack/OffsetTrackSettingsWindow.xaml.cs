/*
 * Code-behind for the offset track settings window; it only loads the XAML.
 */
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.OffsetTrack
{
    public partial class OffsetTrackSettingsWindow : Window
    {
        public OffsetTrackSettingsWindow()
        {
            InitializeComponent();
        }
    }
}
