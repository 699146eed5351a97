/*
 * Code-behind for the profile panel. Pressing Enter in the file-name box runs the create-profiles
 * command bound to the create button, using that button's command parameter.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator
{
    /// <summary>
    /// Interaction logic for ProfileCreationToolView.xaml
    /// </summary>
    public partial class ProfileCreationToolView : UserControl
    {
        public ProfileCreationToolView()
        {
            InitializeComponent();
        }

        private void UIElement_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                btnCreateProfile.Command.Execute(btnCreateProfile.CommandParameter);
        }
    }
}
