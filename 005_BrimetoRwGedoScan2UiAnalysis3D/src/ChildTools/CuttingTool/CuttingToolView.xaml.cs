/*
 * Mirrors the SelectOrigin flag of the CuttingTool set as DataContext onto the main window's
 * cursor. When DataContext changes, the handler moves from the old view model to the new one, so
 * only the current one drives the cursor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.CuttingTool;

/// <summary>
/// Interaction logic for CuttingToolView.xaml
/// </summary>
public partial class CuttingToolView
{
    private CuttingTool _viewModel;
    public CuttingToolView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (_viewModel != null)
        {
            // Detach from the previous view model so its later changes no longer alter the cursor.
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        // The cast throws if DataContext is anything other than a CuttingTool or null.
        _viewModel = (CuttingTool)e.NewValue;
        if (_viewModel != null)
        {
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }
    }

    private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(_viewModel.SelectOrigin))
        {
            var window = Application.Current.MainWindow;
            if (window is null) return;

            window.Cursor = _viewModel.SelectOrigin ? Cursors.Cross : Cursors.Arrow;
        }
    }
}
