/*
 * Code-behind for a modal window: the constructor loads the XAML layout, and the OK handler sets
 * DialogResult to true.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.GNSEditor
{
    /// <summary>
    /// Interaction logic for GnssEditorView.xaml
    /// </summary>
    public partial class GnssEditorView : Window
    {
        public GnssEditorView()
        {
            this.InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and makes that call
            // return true.
            this.DialogResult = true;
        }
    }
}
