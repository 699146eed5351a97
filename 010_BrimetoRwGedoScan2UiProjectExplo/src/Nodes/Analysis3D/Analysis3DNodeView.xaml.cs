/*
 * Code-behind for the 3D analysis node view, which only loads its XAML.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D
{
    public partial class Analysis3DNodeView : UserControl
    {
        public Analysis3DNodeView()
        {
            InitializeComponent();
        }
    }
}
