/*
 * Code-behind for the move dialog: it binds a new view model with default arguments, which loads
 * the existing profile groups and preselects the first.
 */
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Profiles2D
{
    public partial class MoveToProfileGroupView
    {
        public MoveToProfileGroupView()
        {
            InitializeComponent();
            DataContext = new MoveToProfileGroupViewModel();
        }
    }
}
