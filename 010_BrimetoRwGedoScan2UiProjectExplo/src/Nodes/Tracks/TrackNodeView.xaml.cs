/*
 * Code-behind for a track node's view; when its context menu opens it notifies the bound
 * TrackNodeViewModel's height/position reference command, and does nothing for other data
 * contexts.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Tracks
{
    /// <summary>
    /// Interaction logic for TrackNodeView.xaml
    /// </summary>
    public partial class TrackNodeView : UserControl
    {
        public TrackNodeView()
        {
            InitializeComponent();
        }

        private void ContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            if (DataContext is not TrackNodeViewModel trackNodeViewModel)
                return;

            trackNodeViewModel.LoadHeightPosReferencesCommand.OnContextMenuOpened();
        }
    }
}
