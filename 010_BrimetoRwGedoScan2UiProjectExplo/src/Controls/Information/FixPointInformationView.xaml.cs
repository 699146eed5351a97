/*
 * Code-behind for the fix point information panel; the constructor only loads the XAML markup.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Information
{
    /// <summary>
    /// Interaction logic for FixPointInformationView.xaml
    /// </summary>
    public partial class FixPointInformationView : UserControl
    {
        public FixPointInformationView()
        {
            InitializeComponent();
        }
    }
}
