/*
 * Code-behind of the scanner configuration dialog. It wraps the given ScanGeometry in the editor
 * view model and closes with a true DialogResult on OK only when that view model exists and has no
 * validation errors.
 */
using System;
using System.Linq;
using System.Windows;
using Brimeto.Rw.Core.Devices.Scanners;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.TowerEditor;

public partial class Gx50ConfigurationEditorDialog
{
    [Obsolete("designer only")]
    public Gx50ConfigurationEditorDialog()
    {
        InitializeComponent();
    }

    public Gx50ConfigurationEditorDialog(ScanGeometry geometry)
    {
        InitializeComponent();
        // Falls back to the first open window when no main window is set.
        Owner = Application.Current.MainWindow ?? Application.Current.Windows.OfType<Window>().FirstOrDefault();

        DataContext = new Gx50ConfigurationEditorViewModel(geometry);
    }

    public Gx50ConfigurationEditorViewModel ViewModel => DataContext as Gx50ConfigurationEditorViewModel;

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
        if (ViewModel is not { HasErrors: false })
        {
            return;
        }

        DialogResult = true;
    }
}
