/*
 * Starts the measurement node's asynchronous loading work once the control is loaded with a
 * MeasurementNodeViewModel as its data context.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;

using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for MeasurementNodeView.xaml
/// </summary>
public partial class MeasurementNodeView : UserControl
{
    #region Constructors

    public MeasurementNodeView()
    {
        InitializeComponent();

        Loaded += OnLoaded;
    }

    #endregion

    private async void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        if (DataContext is not MeasurementNodeViewModel measurementNode)
        {
            return;
        }

        // Unsubscribing before the await keeps later Loaded events from starting the work again.
        Loaded -= OnLoaded;
        await measurementNode.OnLoadedAsync();
    }
}
