/*
 * Code-behind for the view of the root fixed-points node. Its constructor only loads the XAML
 * layout, and the attribute suppresses analysis rule CA1053 for this class.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes
{
    /// <summary>
    /// Interaction logic for RootFixPointsNodeView.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors")]
    public partial class RootFixPointsNodeView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RootFixPointsNodeView"/> class.
        /// </summary>
        public RootFixPointsNodeView()
        {
            InitializeComponent();
        }
    }
}
