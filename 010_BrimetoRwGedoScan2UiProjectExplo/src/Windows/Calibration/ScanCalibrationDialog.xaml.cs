/*
 * Hosts a shared SDE point-cloud view inside a calibration dialog driven by
 * ScanCalibrationViewModel. On first load it creates the view, puts it in SdeViewContainer and
 * binds it to the view model's PointCloudViewModel, then starts the view model's async loading.
 * The view is disposed when the dialog closes or when the message bus reports that an SDE 3D view
 * is opening. The view model ends the dialog with true through its Closing event, and Result then
 * exposes its geometry.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using log4net;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Calibration
{
    /// <summary>
    /// Dialog for interactively calibrating a scan by its context with rail
    /// measurements.
    /// </summary>
    public partial class ScanCalibrationDialog : Window
    {
        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger(nameof(ScanCalibrationDialog));

        private PointCloud3DView _pointCloud3DView;

        #endregion

        #region (De)Activation, Loading & Closing (Sde3D View, Measurement, Dialog, Etc...)

        /// <summary>
        /// Leaves ViewModel null, which OnLoaded checks before doing anything.
        /// </summary>
        [Obsolete("Designer only")]
        public ScanCalibrationDialog()
            => InitializeComponent();

        public ScanCalibrationDialog(ScanCalibrationMeasurementViewModel[] measurements, Brimeto.Sde.Database db)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            ViewModel = new(measurements, db);
            DataContext = ViewModel;

            Loaded += OnLoaded;
            Closing += OnClosing;
            ViewModel.TargetSelected += ViewModelOnTargetSelected;
            // Setting DialogResult closes a window shown with ShowDialog and ends it with true.
            ViewModel.Closing += (_, _) => DialogResult = true;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
                return;

            // Unsubscribes first so the setup runs only once, even if Loaded fires again.
            Loaded -= OnLoaded;
            ActivatePointCloud3DView();
            MessageBus.Sde3DViewOpening += OnSde3DViewOpening;
            // ConfigureAwait(true) keeps the dispatcher context, so the rest resumes on the UI
            // thread.
            await ViewModel.OnLoadedAsync().ConfigureAwait(true);
        }

        private void OnSde3DViewOpening(object sender, CancelEventArgs e)
        {
            // Ends the dialog with false and disposes the view; the Closing handler that follows
            // then finds it already null.
            DialogResult = false;
            PointCloud3DView = null;
        }

        private async void OnClosing(object sender, CancelEventArgs e)
        {
            // The event is never cancelled here; disposal and unsubscription run only after
            // OnClosingAsync completes.
            await ViewModel.OnClosingAsync().ConfigureAwait(true);
            PointCloud3DView = null;

            MessageBus.Sde3DViewOpening -= OnSde3DViewOpening;
        }

        #endregion

        /// <summary>
        /// Gets the <see cref="ViewModel"/> that implements the core logic
        /// of the dialog.
        /// </summary>
        public ScanCalibrationViewModel ViewModel { get; }

        /// <summary>
        /// Gets the resulting scan geometry.
        /// </summary>
        public ScanGeometry Result
            => ViewModel.ResultGeometry;

        #region SDE 3D View

        private void ActivatePointCloud3DView()
        {
            if (PointCloud3DView is not null)
                return; // already activated

            Logger.Info("Initializing SDE 3D View...");
            // The wait cursor stays until the new view raises Loaded.
            Cursor = Cursors.Wait;

            PointCloud3DView = PointCloud3DView.GetPrimaryInstance(true);
        }

        internal PointCloud3DView PointCloud3DView
        {
            get => _pointCloud3DView;
            private set
            {
                // Assigning null releases the view: it is detached from the container first and
                // then disposed.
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
                    // A DataContext binding with no source resolves against the parent's
                    // DataContext, here the dialog's ViewModel, so the view receives
                    // PointCloudViewModel.
                    value.SetBinding(DataContextProperty, new Binding(nameof(ScanCalibrationViewModel.PointCloudViewModel)));
                }
            }
        }

        /// <summary>
        /// Handles only the first load, then restores the default cursor.
        /// </summary>
        private void PointCloud3DView_OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            ((PointCloud3DView)sender).Loaded -= PointCloud3DView_OnLoaded;
            Cursor = null;
            Logger.Info("SDE 3D View initialized");
        }

        private void ViewModelOnTargetSelected(object sender, EventArgs e)
        {
            // Shows a cross cursor while a picking target is active and the default cursor
            // otherwise.
            Cursor = ViewModel.ActivePickingTarget is null ? null : Cursors.Cross;
        }

        #endregion
    }
}
