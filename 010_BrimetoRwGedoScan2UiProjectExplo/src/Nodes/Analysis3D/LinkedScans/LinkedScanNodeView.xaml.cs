/*
 * Code-behind for the linked scan node view; it only loads the content defined in XAML.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedScans
{
    public partial class LinkedScanNodeView : UserControl
    {
        public LinkedScanNodeView()
        {
            InitializeComponent();
        }
    }
}
