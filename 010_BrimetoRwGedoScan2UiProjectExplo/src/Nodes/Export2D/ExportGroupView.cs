/*
 * Code-behind for the group node. It moves keyboard focus into the rename text box when it becomes
 * visible. On losing focus it resets the box to the current header and hides the rename editor, so
 * unconfirmed text is discarded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D
{
    /// <summary>
    /// Interaction logic for ExportGroupView.xaml
    /// </summary>
    public partial class ExportGroupView : UserControl
    {
        public ExportGroupView()
        {
            InitializeComponent();
        }

        private void TxtRename_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Focus is deferred to Render priority so that it is set after the box has been
                // laid out and shown.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Keyboard.Focus(txtRename);
                }), DispatcherPriority.Render);
            }
        }

        private void TxtRename_OnLostFocus(object sender, RoutedEventArgs e)
        {
            txtRename.Text = (DataContext as ExportGroupViewModel)?.Header;
            (DataContext as ExportGroupViewModel)?.HideRenameDialogCommand.Execute(null);
        }
    }
}
