/*
 * Backs the floating helper window: it owns a secondary point-cloud view model configured from
 * application settings, shows the window exactly while IsActive is set, and can follow another
 * point-cloud view by re-centring on its chainage. When a point is picked in its own view, the
 * pick is projected onto the followed track to build a measurement, and both are handed to every
 * registered tool that is currently visible. Setting IsActive raises IsActiveChanged, which the
 * view uses to build or tear down the rendered view; deactivation also drops any chainage
 * coupling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Sde;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Windows.Exceptions;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Camera;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Helper3DViews
{
    public class HelperWindow3DViewModel : ViewModelBase
    {
        private bool _isActive;
        private bool _isVisible;
        private string _windowTitle;
        private PointCloud3DViewModel _coupledViewModel;

        /// <summary>
        /// Tools receive picks in registration order; the list only grows, and a tool registered
        /// twice is called twice per pick.
        /// </summary>
        private readonly List<IAnalysisAvalonTool> _registeredScanPointClickTools = new List<IAnalysisAvalonTool>();

        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event EventHandler<EventArgs> IsActiveChanged = (a, b) => { };

        public HelperWindow3DViewModel()
        {
            _isActive = false;
            IsVisible = false;
            // Rendering settings are read once here; later changes to the application settings do
            // not reach this view model.
            PointCloud3DViewModel = new PointCloud3DViewModel
            {
                ShadingMode = AppSettings.Default.RenderingAmbientShading ? SdeShadingMode.Ambient : SdeShadingMode.Mono,
                CameraScrollStepSize = AppSettings.Default.MouseCameraScrollStepSize,
                SectionViewHalfDepth = AppSettings.Default.SectionViewHalfDepth
            };
            WindowTitle = Localizer.Get("HelperWindow3D/DefaultTitle");
            PointCloud3DViewModel.SelectedSdePointChanged += OnSelectedSdePointChanged;
        }

        public void RegisterScanPointClickTools(params IAnalysisAvalonTool[] tools)
        {
            _registeredScanPointClickTools.AddRange(tools);
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    // IsVisible follows IsActive on every change, so the window is shown exactly
                    // while it is active.
                    IsVisible = value;

                    if (!value)
                    {
                        // Deactivating drops the coupling so a hidden window stops re-centring on
                        // the other view.
                        DecoupleChainage();
                    }

                    // Raised after the state has changed, with null args; the handler reads
                    // IsActive to decide whether to build or tear down.
                    IsActiveChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Stored in application settings, so the value is shared with other readers of those
        /// settings and applies to every later projection here.
        /// </summary>
        public bool PerpendicularToGradient
        {
            get => AppSettings.Default.PerpendicularToGradient;
            set
            {
                if (AppSettings.Default.PerpendicularToGradient != value)
                {
                    AppSettings.Default.PerpendicularToGradient = value;
                    OnPropertyChanged(nameof(PerpendicularToGradient));
                }
            }
        }

        public bool PerpendicularToCant
        {
            get => AppSettings.Default.PerpendicularToCant;
            set
            {
                if (AppSettings.Default.PerpendicularToCant != value)
                {
                    AppSettings.Default.PerpendicularToCant = value;
                    OnPropertyChanged(nameof(PerpendicularToCant));
                }
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    OnPropertyChanged(nameof(IsVisible));
                }
            }
        }

        public string WindowTitle
        {
            get => _windowTitle;
            set
            {
                if (_windowTitle != value)
                {
                    _windowTitle = value;
                    OnPropertyChanged(nameof(WindowTitle));
                }
            }
        }

        public PointCloud3DViewModel PointCloud3DViewModel { get; }

        public void SetTrack(BSplineTrack track)
        {
            PointCloud3DViewModel.EnableTrackCamera(track);
            PointCloud3DViewModel.CameraProjectionMode = CameraProjectionMode.PerspectiveAndOrthographic;
        }

        /// <summary>
        /// DecoupleChainage detaches only the view model stored last, so each CoupleChainage call
        /// should be matched by a decouple before coupling another view.
        /// </summary>
        public void CoupleChainage(PointCloud3DViewModel cloudViewModel)
        {
            cloudViewModel.CameraChainageChanged += OnCoupledCameraChainageChanged;
            _coupledViewModel = cloudViewModel;
        }

        public void DecoupleChainage()
        {
            if (_coupledViewModel != null)
            {
                _coupledViewModel.CameraChainageChanged -= OnCoupledCameraChainageChanged;
            }
            _coupledViewModel = null;
        }

        /// <summary>
        /// Moves this camera to the coupled view's local station each time that view's camera
        /// chainage changes.
        /// </summary>
        private void OnCoupledCameraChainageChanged(object sender, CameraChainageChangedEventArgs e)
        {
            PointCloud3DViewModel.CenterOnLocalChainage(e.TrackInfo.LocalStation);
        }

        /// <summary>
        /// An async void event handler gives exceptions no caller to reach, so they are caught here
        /// and shown in a dialog.
        /// </summary>
        private async void OnSelectedSdePointChanged(object sender, SelectedSdePointChangedEventArgs args)
        {
            try
            {
                // Without a picking result there is nothing to measure or forward.
                if (args.PickingResult == null)
                {
                    return;
                }

                PickingResultViewModel pickingResultViewModel = new(args.PickingResult);

                BSplineTrack track = PointCloud3DViewModel.TrackToFollow;
                ITrackProjectionResult trackProjectionResult;
                // Measurement stays null when no track is followed or the projection fails; tools
                // still receive the pick and must accept a null measurement.
                MeasurementViewModel measurement = track is not null && track.TryProject(true, pickingResultViewModel.Point, PerpendicularToGradient, out trackProjectionResult)
                    ? new MeasurementViewModel("Unknown", trackProjectionResult, PerpendicularToGradient, PerpendicularToCant, track)
                    : null;

                // Tools are awaited one after another, so an exception in one skips the remaining
                // tools for this pick.
                foreach (IAnalysisAvalonTool avalonScanPointClickWindow in _registeredScanPointClickTools.Where(w => w.IsVisible))
                {
                    await avalonScanPointClickWindow.OnScanPointClickAsync(pickingResultViewModel, measurement);
                }
            }
            catch (Exception e)
            {
                // Shows the exception together with the log files that Appdata enumerates.
                ExceptionDialog.ShowDialog(e, "support@company.example", Appdata.EnumerateLogFiles(true, false));
            }
        }
    }
}
