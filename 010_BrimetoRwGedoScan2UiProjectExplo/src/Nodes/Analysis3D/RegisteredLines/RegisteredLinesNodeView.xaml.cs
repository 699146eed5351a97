/*
 * Code-behind for the registered lines tree node view, which only loads its XAML-defined content.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.RegisteredLines
{
    /// <summary>
    /// Interaction logic for RegisteredLinesNodeView.xaml
    /// </summary>
    public partial class RegisteredLinesNodeView
    {
        public RegisteredLinesNodeView()
        {
            InitializeComponent();
        }
    }
}
