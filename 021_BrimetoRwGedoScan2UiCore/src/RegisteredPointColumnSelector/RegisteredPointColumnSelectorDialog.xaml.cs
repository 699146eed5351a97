/*
 * Lets the user map CSV columns to point name, easting, northing, elevation and an optional code.
 * It scans the file once for its widest row, fills each combo box with 1-based column numbers up
 * to that width, and preselects a default layout in the view model. Confirming closes the dialog
 * with a true result; the caller then uses ViewModel to import.
 */
using System.Windows;
using System.Windows.Controls;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.IO.CsvFiles;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Core.RegisteredPointColumnSelector;

public partial class RegisteredPointColumnSelectorDialog
{
    public RegisteredPointColumnSelectorViewModel? ViewModel => DataContext as RegisteredPointColumnSelectorViewModel;

    public RegisteredPointColumnSelectorDialog(string filename)
    {
        InitializeComponent();

        // The view model must be set before InitComboBoxes, which writes the defaults through
        // ViewModel.
        DataContext = new RegisteredPointColumnSelectorViewModel(filename);

        var maxIndex = GetMaxIndex(filename);

        InitComboBoxes(maxIndex);
    }

    private void OkClick(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult also closes a window shown with ShowDialog.
        DialogResult = true;
    }

    private int GetMaxIndex(string filename)
    {
        using var reader = new CsvStreamReader(filename);
        reader.GuessFieldSeparatorAndNumberFormat();
        // Starts at 1, so an empty file still offers column 1.
        var maxIndex = 1;
        foreach (var items in reader.ReadCsvItems())
        {
            if (items.Length > maxIndex)
            {
                maxIndex = items.Length;
            }
        }

        return maxIndex;
    }

    private void InitComboBoxes(int maxIndex)
    {
        // -1 is placed only in the code box and means no code column.
        cbCode.Items.Add(-1);
        for (var i = 1; i <= maxIndex; i++)
        {
            cbName.Items.Add(i);
            cbEasting.Items.Add(i);
            cbNorthing.Items.Add(i);
            cbElevation.Items.Add(i);
            cbCode.Items.Add(i);
        }

        // With at least four columns, the layout defaults to name, easting, northing, elevation; a
        // fifth column, if present, becomes the code.
        if (maxIndex >= 4)
        {
            ViewModel!.NameIndex = 1;
            ViewModel.EastingIndex = 2;
            ViewModel.NorthingIndex = 3;
            ViewModel.ElevationIndex = 4;
            ViewModel.CodeIndex = -1;
            if (maxIndex > 4)
            {
                ViewModel.CodeIndex = 5;
            }
        }
        else
        {
            // With fewer columns, every box selects its first item: column 1 for the four values
            // and -1 for the code.
            cbName.SelectedIndex = 0;
            cbEasting.SelectedIndex = 0;
            cbNorthing.SelectedIndex = 0;
            cbElevation.SelectedIndex = 0;
            cbCode.SelectedIndex = 0;
        }
    }
}
