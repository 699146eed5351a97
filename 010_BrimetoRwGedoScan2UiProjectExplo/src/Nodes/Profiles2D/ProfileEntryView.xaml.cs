/*
 * Code-behind for the profile node template, which shows only the entry's Header.
 */
using System.Windows.Controls;


namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Profiles2D
{
    public partial class ProfileEntryView : UserControl
    {

        public ProfileEntryView()
        {
            InitializeComponent();
        }


    }
}
