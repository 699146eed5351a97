/*
 * Shows a group's header and an inline rename box. When the box becomes visible it gets keyboard
 * focus, and when it loses focus it is reset to the view model's current Header and the rename
 * editor is hidden through the view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Profiles2D
{
    public partial class ProfileGroupView : UserControl
    {

        public ProfileGroupView()
        {
            InitializeComponent();
        }

        private void TxtRename_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Deferred to Render priority so that focus is set after the box has been laid
                // out.
                Dispatcher.BeginInvoke(new System.Action(() => { Keyboard.Focus(txtRename); }),
                    System.Windows.Threading.DispatcherPriority.Render);
            }
        }
        private void TxtRename_OnLostFocus(object sender, RoutedEventArgs e)
        {
            txtRename.Text = (DataContext as ProfileGroupViewModel)?.Header;
            (DataContext as ProfileGroupViewModel)?.HideRenameDialogCommand.Execute(null);
        }
    }
}
