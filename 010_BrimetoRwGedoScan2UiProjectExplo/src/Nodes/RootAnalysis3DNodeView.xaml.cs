/*
 * Code-behind for the view of the root 3D analysis node. Its constructor only loads the XAML
 * layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes
{
    /// <summary>
    /// Interaction logic for RootAnalysis3DNodeView.xaml
    /// </summary>
    public partial class RootAnalysis3DNodeView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RootAnalysis3DNodeView"/> class.
        /// </summary>
        public RootAnalysis3DNodeView()
        {
            InitializeComponent();
        }
    }
}
