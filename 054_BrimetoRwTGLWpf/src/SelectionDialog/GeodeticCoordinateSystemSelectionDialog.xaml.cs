/*
 * Modal window that creates its own selection view model as data context and exposes the chosen
 * coordinate system to the caller.
 */
using System.Windows;
using Microsoft.Extensions.Logging;

namespace Brimeto.Rw.TGL.Wpf.SelectionDialog;

public partial class GeodeticCoordinateSystemSelectionDialog : Window
{
    public GeodeticCoordinateSystemSelectionDialog(ILogger<GeodeticCoordinateSystemSelectionViewModel> logger)
    {
        this.InitializeComponent();
        DataContext = new GeodeticCoordinateSystemSelectionViewModel(logger);
    }

    /// <summary>
    /// Yields null if nothing is selected or if DataContext holds another type.
    /// </summary>
    public GeodeticCoordinateSystemViewModel? SelectedCoordinateSystem => (DataContext as GeodeticCoordinateSystemSelectionViewModel)?.SelectedCoordinateSystem;
}
