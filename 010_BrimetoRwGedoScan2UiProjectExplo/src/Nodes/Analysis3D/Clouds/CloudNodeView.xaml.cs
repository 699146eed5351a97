/*
 * Code-behind for the cloud node view; it only loads the content defined in XAML.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.Clouds
{
    public partial class CloudNodeView : UserControl
    {
        public CloudNodeView()
        {
            InitializeComponent();
        }
    }
}
