/*
 * Starts the view model's asynchronous loading once the window has loaded, and only when the
 * DataContext is a CalibrationReportViewModel.
 */
using System;
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationReport;

/// <summary>
/// Interaction logic for CalibrationReportDialog.xaml
/// </summary>
public partial class CalibrationReportDialog
{
    public CalibrationReportDialog()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is CalibrationReportViewModel vm)
        {
            // Detaches before awaiting, so a later Loaded event cannot start loading a second
            // time.
            Loaded -= OnLoaded;
            await vm.OnLoadedAsync();
        }
    }
}
