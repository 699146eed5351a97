/*
 * Code-behind for the overhead line tree node view, a WPF UserControl whose constructor only loads
 * its XAML content.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.OverheadLines
{
    /// <summary>
    /// Interaction logic for OverheadLineNodeView.xaml
    /// </summary>
    public partial class OverheadLineNodeView : UserControl
    {
        public OverheadLineNodeView()
        {
            InitializeComponent();
        }
    }
}
