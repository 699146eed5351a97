/*
 * Code-behind for the checkerboard settings view; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.CheckerBoard
{
    /// <summary>
    /// Interaction logic for CheckerBoardSettingsView.xaml
    /// </summary>
    public partial class CheckerBoardSettingsView : UserControl
    {
        public CheckerBoardSettingsView()
        {
            InitializeComponent();
        }
    }
}
