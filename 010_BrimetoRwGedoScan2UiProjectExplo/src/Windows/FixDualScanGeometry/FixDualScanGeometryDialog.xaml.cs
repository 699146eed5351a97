/*
 * Hosts the shared 3D point-cloud view in a modal dialog where the user corrects the dual-scanner
 * geometry; the view model does the calculation. On load, the dialog takes the primary view
 * instance, binds it to the view model's PointCloud3DViewModel and starts the view model's
 * asynchronous loading. The wait cursor stays until the view itself has loaded. If another 3D view
 * is about to open, the dialog gives up the view and closes with a negative result. The caller
 * reads the result through GetModifiedGeometry after the dialog closes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using log4net;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.FixDualScanGeometry;

public sealed partial class FixDualScanGeometryDialog : IDisposable
{
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("FixDualScanGeometryDialog");

    private readonly FixDualScanGeometryViewModel _vm;
    private PointCloud3DView _pointCloud3DView;

    internal PointCloud3DView PointCloud3DView
    {
        get => _pointCloud3DView;
        // Swapping detaches and disposes the previous view before hosting the new one, so
        // assigning null both removes the view from the container and releases it.
        private set
        {
            if (_pointCloud3DView is not null)
            {
                Logger.Info("Disposing SDE 3D View...");
                SdeViewContainer.Child = null;
                _pointCloud3DView.Dispose();
                Logger.Info("SDE 3D View has been disposed.");
            }

            _pointCloud3DView = value;

            if (value is not null)
            {
                value.Loaded += PointCloud3DView_OnLoaded;

                SdeViewContainer.Child = value;
                // The path resolves against the dialog's data context, which is the view model set
                // in the constructor.
                value.SetBinding(DataContextProperty, new System.Windows.Data.Binding("PointCloud3DViewModel"));
            }
        }
    }

    [Obsolete("Designer only")]
    public FixDualScanGeometryDialog()
    {
        InitializeComponent();
    }

    public FixDualScanGeometryDialog(ScanGeometry scanGeo, BSplineTrack track, IReadOnlyDictionary<int, ScanNodeViewModel[]> scans, Window owner = null)
    {
        InitializeComponent();
        Owner = owner ?? Application.Current.MainWindow;

        _vm = new FixDualScanGeometryViewModel(scanGeo, track, scans);
        DataContext = _vm;

        Loaded += OnLoaded;
        Closing += OnClosing;
    }

    public ScanGeometry GetModifiedGeometry()
    {
        return _vm?.GetModifiedGeometry();
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Unsubscribed first so the setup runs only once, even if Loaded fires again.
        Loaded -= OnLoaded;

        Logger.Info("Initializing SDE 3D View...");

        Cursor = Cursors.Wait;
        PointCloud3DView = PointCloud3DView.GetPrimaryInstance(true);
        MessageBus.Sde3DViewOpening += OnSde3DViewOpening;

        await _vm.OnLoadedAsync();
    }

    private void PointCloud3DView_OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        ((PointCloud3DView)sender).Loaded -= PointCloud3DView_OnLoaded;
        Cursor = null;
        Logger.Info("SDE 3D View initialized");
    }

    private void OnSde3DViewOpening(object sender, CancelEventArgs e)
    {
        // Setting DialogResult closes the dialog, which also raises Closing; releasing the view
        // here as well means it is gone before the other 3D view takes over.
        DialogResult = false;
        PointCloud3DView = null;
    }

    private void OnClosing(object sender, CancelEventArgs e)
    {
        PointCloud3DView = null;
        MessageBus.Sde3DViewOpening -= OnSde3DViewOpening;
    }

    public void Dispose()
    {
        _vm?.Dispose();
        _pointCloud3DView?.Dispose();
    }

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
