/*
 * Code-behind for the track details view. Its only handler opens the settings button's context
 * menu on click.
 */
#nullable enable
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails;

public partial class TrackDetailsView
{
    public TrackDetailsView()
    {
        InitializeComponent();
    }

    private void SettingsButtonOnClick(object sender, RoutedEventArgs e)
    {
        var button = sender as Button;
        var menu = button?.ContextMenu;
        // Nothing happens when the sender is not a Button or has no menu. PlacementTarget makes
        // the menu open next to the button.
        if (menu is not null)
        {
            menu.PlacementTarget = button;
            menu.IsOpen = true;
        }
    }
}
