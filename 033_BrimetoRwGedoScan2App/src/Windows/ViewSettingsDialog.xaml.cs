/*
 * Keeps the view-settings window open while its view model reports validation errors, validating
 * every value each time the window tries to close.
 */
using System.ComponentModel;
using System.Windows;

namespace Brimeto.Rw.GedoScan2.App.Windows
{
    /// <summary>
    /// Interaction logic for ViewSettingsDialog.xaml
    /// </summary>
    public partial class ViewSettingsDialog : Window
    {
        public ViewSettingsDialog()
        {
            InitializeComponent();
            DataContext = new ViewSettingsViewModel();
            // Handling Closing means every way of closing the window, including the title-bar
            // button, passes through OnClosing.
            Closing += OnClosing;
        }

        private void OnClosing(object? sender, CancelEventArgs e)
        {
            // If DataContext holds anything other than this view model, closing is never blocked.
            if (DataContext is not ViewSettingsViewModel vm) return;

            vm.ValidateAll();

            if (!vm.HasErrors) return;

            // cancel closing if there are validation errors
            e.Cancel = true;

            // reset DialogResult in case we want to close it
            // by hitting the ok button despite validation errors.
            if (DialogResult.HasValue)
            {
                DialogResult = null;
            }
        }
    }
}
