/*
 * Code-behind for the explorer view; its constructor only calls InitializeComponent to build the
 * tree declared in the XAML.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer
{
    /// <summary>
    /// Interaktionslogik für ProjectExplorerToolView.xaml
    /// </summary>
    public partial class ProjectExplorerToolView : UserControl
    {
        public ProjectExplorerToolView()
        {
            InitializeComponent();
        }
    }
}
