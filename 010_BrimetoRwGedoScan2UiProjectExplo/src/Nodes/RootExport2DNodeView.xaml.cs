/*
 * Code-behind for the view of the root 2D export node. Its constructor only loads the XAML layout
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes
{
    /// <summary>
    /// Interaction logic for RootExport2DNodeView.xaml
    /// </summary>
    public partial class RootExport2DNodeView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RootExport2DNodeView" /> class.
        /// </summary>
        public RootExport2DNodeView()
        {
            this.InitializeComponent();
        }
    }
}
