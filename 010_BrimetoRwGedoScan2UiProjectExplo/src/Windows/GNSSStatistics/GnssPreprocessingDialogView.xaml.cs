/*
 * Hosts the preprocessing settings and the GNSS statistics view (the view model's two pages, with
 * Continue and Back) as a modal dialog owned by the main window. It closes when the
 * statistics view model requests it, with DialogResult true only for a Yes answer. Its
 * subscription follows the DataContext, and any running fit is cancelled on closing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.GNSSStatistics
{
    /// <summary>
    /// Interaction logic for GnssPreprocessingDialogView.xaml
    /// </summary>
    public partial class GnssPreprocessingDialogView : Window
    {
        private GnssPreprocessingDialogViewModel _viewModel;

        public GnssPreprocessingDialogView()
        {
            InitializeComponent();
            this.Closing += OnClosing;

            this.DataContextChanged += OnDatacontextChanged;

            Owner = Application.Current.MainWindow;
        }

        private void OnDatacontextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing from the previous view model first keeps an old one from closing this
            // window.
            if (_viewModel != null)
            {
                _viewModel.GnssStatistics.CloseDialogRequested -= OnCloseRequested;
            }

            if (DataContext is GnssPreprocessingDialogViewModel vm)
            {
                _viewModel = vm;
                _viewModel.GnssStatistics.CloseDialogRequested += OnCloseRequested;
            }
        }

        private void OnCloseRequested(object sender, System.EventArgs e)
        {
            // The sender carries the answer as a boxed MessageBoxResult, and anything else counts
            // as not confirmed.
            DialogResult = sender is MessageBoxResult result && result == MessageBoxResult.Yes;
            this.Close();
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _viewModel.GnssStatistics.FitProcess?.CancelAsync();
        }

        private void OkButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it.
            DialogResult = true;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.K && Keyboard.Modifiers == ModifierKeys.Control && this.DataContext is GnssPreprocessingDialogViewModel vm)
            {
                TabItem gnssPointsTabItem = this.GnssStatistics?.GnssPointsTabItem;
                // The Ctrl+K toggle works only while the GNSS points tab is selected. Otherwise
                // the key passes on unhandled.
                if (gnssPointsTabItem == null || !gnssPointsTabItem.IsSelected)
                {
                    return;
                }
                
                vm.GnssStatistics?.SecretKeyKalmanToggle();
                e.Handled = true;
            }
        }
    }
}
