/*
 * Keeps the settings dialog open while its view model reports validation errors. A close attempt
 * with errors is refused. When a text box loses focus while errors exist, the dialog jumps to that
 * box's tab and blocks clicks on tab headers until the errors are gone.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brimeto.Rw.Wpf.Core;

namespace Brimeto.Rw.GedoScan2.App.Windows;

public partial class GeneralSettingsDialog
{
    /// <summary>
    /// Set when an invalid edit pins the user to a tab; cleared only by a later text-box focus loss
    /// with no errors.
    /// </summary>
    private bool _tabControlLocked;

    public GeneralSettingsDialog()
    {
        InitializeComponent();
        DataContext = new GeneralSettingsViewModel();
        Closing += OnClosing;
    }

    private void OnClosing(object? sender, CancelEventArgs e)
    {
        if (DataContext is not GeneralSettingsViewModel viewModel)
        {
            return;
        }

        viewModel.ValidateAll();
        if (!viewModel.HasErrors)
        {
            return;
        }

        // Any DialogResult set by this close attempt is cleared, so the refused close leaves no
        // result behind.
        e.Cancel = true;
        if (DialogResult.HasValue)
        {
            DialogResult = null;
        }
    }

    private void TextBox_OnLostFocus(object sender, RoutedEventArgs e)
    {
        if (DataContext is not GeneralSettingsViewModel viewModel || !viewModel.HasErrors)
        {
            _tabControlLocked = false;
            return;
        }

        if (_tabControlLocked)
        {
            return;
        }

        _tabControlLocked = true;

        var tabItem = (sender as FrameworkElement)?.FindAncestorTabItem();
        var tabIndex = TabControl.Items.IndexOf(tabItem);
        if (TabControl.SelectedIndex != tabIndex)
        {
            TabControl.SelectedIndex = tabIndex;
        }
    }

    private void TabControl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.Source is TabItem && _tabControlLocked)
        {
            e.Handled = true;
        }
    }
}
