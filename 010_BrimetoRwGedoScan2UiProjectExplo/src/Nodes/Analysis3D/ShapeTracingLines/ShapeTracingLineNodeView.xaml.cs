/*
 * Code-behind for the shape tracing line tree node view; its constructor only loads the
 * XAML-defined content.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.ShapeTracingLines
{
    /// <summary>
    /// Interaction logic for ShapeTracingLineNodeView.xaml
    /// </summary>
    public partial class ShapeTracingLineNodeView
    {
        public ShapeTracingLineNodeView()
        {
            InitializeComponent();
        }
    }
}
