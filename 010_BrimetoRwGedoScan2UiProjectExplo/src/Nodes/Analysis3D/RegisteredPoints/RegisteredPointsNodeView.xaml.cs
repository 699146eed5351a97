/*
 * Code-behind for the registered points tree node view; the constructor only loads its
 * XAML-defined content.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.RegisteredPoints
{
    /// <summary>
    /// Interaction logic for RegisteredPointsNodeView.xaml
    /// </summary>
    public partial class RegisteredPointsNodeView
    {
        public RegisteredPointsNodeView()
        {
            InitializeComponent();
        }
    }
}
