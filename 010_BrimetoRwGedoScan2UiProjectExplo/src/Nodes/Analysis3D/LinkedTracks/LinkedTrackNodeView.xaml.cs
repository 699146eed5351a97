/*
 * Code-behind for the linked track node view. When the context menu opens, it tells the
 * height/position reference command, and does nothing when the DataContext is not a linked track
 * node view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedTracks
{
    public partial class LinkedTrackNodeView : UserControl
    {
        public LinkedTrackNodeView()
        {
            InitializeComponent();
        }

        private void ContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is LinkedTrackNodeViewModel viewModel))
            {
                return;
            }

            viewModel.LoadHeightPosReferencesCommand.OnContextMenuOpened();
        }
    }
}
