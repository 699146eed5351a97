/*
 * Code-behind for the view of the root calibrations node. Its constructor only loads the XAML
 * layout through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes
{
    /// <summary>
    /// Interaction logic for RootCalibrationsNodeView.xaml
    /// </summary>
    public partial class RootCalibrationsNodeView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RootCalibrationsNodeView"/> class.
        /// </summary>
        public RootCalibrationsNodeView()
        {
            InitializeComponent();
        }
    }
}
