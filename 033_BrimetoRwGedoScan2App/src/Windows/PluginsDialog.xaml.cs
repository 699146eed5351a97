/*
 * Forwards the window's Loaded event to a PluginsViewModel DataContext set by the caller; any
 * other DataContext is ignored.
 */
using System.Windows;

namespace Brimeto.Rw.GedoScan2.App.Windows;

public partial class PluginsDialog
{
    public PluginsDialog()
    {
        InitializeComponent();

        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        if (DataContext is PluginsViewModel viewModel)
            viewModel.OnLoaded(sender);
    }
}
