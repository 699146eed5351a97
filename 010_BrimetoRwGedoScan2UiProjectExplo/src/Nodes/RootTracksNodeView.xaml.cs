/*
 * Code-behind for the tracks root node's view; it only loads the XAML content, all behaviour lives
 * in the bound view model.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes
{
    /// <summary>
    /// Interaction logic for RootTracksNodeView.xaml
    /// </summary>
    public partial class RootTracksNodeView : UserControl
    {
        public RootTracksNodeView()
        {
            InitializeComponent();
        }
    }
}
