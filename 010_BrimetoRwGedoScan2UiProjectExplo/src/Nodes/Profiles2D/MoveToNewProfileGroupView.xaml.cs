/*
 * Dialog view whose data context is a new MoveToProfileGroupViewModel, always given true first and
 * the caller's onlyCreateProfileGroup flag second.
 */
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Profiles2D
{
    /// <summary>
    /// Interaction logic for MoveToNewProfileGroup.xaml
    /// </summary>
    public partial class MoveToNewProfileGroupView
    {
        public MoveToNewProfileGroupView(bool onlyCreateProfileGroup)
        {
            InitializeComponent();
            DataContext = new MoveToProfileGroupViewModel(true, onlyCreateProfileGroup);
        }
    }
}
