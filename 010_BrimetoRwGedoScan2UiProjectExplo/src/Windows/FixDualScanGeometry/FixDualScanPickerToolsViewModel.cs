/*
 * Holds three point-picking handlers (checkerboard, sphere and plain cloud point) that share one
 * 3D view and one track, plus the handler currently selected. UpdateAsync passes a click to the
 * selected handler, copies its state into DetectionState and returns its target coordinates. The
 * geometry wizard uses those coordinates only when the state is valid.
 */
using System;
using System.Threading.Tasks;
using FluentValidation;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.Settings;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.FixDualScanGeometry
{
    public sealed class FixDualScanPickerToolsViewModel : ValidatableViewModelBase<FixDualScanPickerToolsViewModel>
    {
        private IHandler _pointPickingHandler;
        private DetectionState _detectionState;

        /// <summary>
        /// Throws an ArgumentNullException without a parameter name if either argument is null. The
        /// checkerboard handler, the first in the array, is selected by default.
        /// </summary>
        public FixDualScanPickerToolsViewModel(PointCloud3DViewModel pointCloudViewModel, BSplineTrack track)
        {
            if (pointCloudViewModel == null
                || track == null)
            {
                throw new ArgumentNullException();
            }

            AvailablePointPickingHandlers = new IHandler[]
            {
                new CheckerBoardHandler(new CheckerBoardMode()),
                new SphereHandler(new SphereMode()),
                new CloudPointHandler()
            };

            // Every handler is wired to the same view and track, so switching handlers needs no
            // further setup.
            foreach (var handler in AvailablePointPickingHandlers)
            {
                handler.PointCloud3D = pointCloudViewModel;
                handler.CurrentTrack = track;
            }

            _pointPickingHandler = AvailablePointPickingHandlers[0];
        }

        public IHandler[] AvailablePointPickingHandlers { get; }
        public IHandler PointPickingHandler
        {
            get => _pointPickingHandler;
            set
            {
                // Resetting to NotDetected stops a state left by the previous handler from being
                // read as the new handler's result.
                _pointPickingHandler = value;
                DetectionState = DetectionState.NotDetected;
                OnPropertyChanged(nameof(PointPickingHandler));
            }
        }

        public DetectionState DetectionState
        {
            get => _detectionState;
            set
            {
                _detectionState = value;
                OnPropertyChanged(nameof(DetectionState));
            }
        }

        /// <summary>
        /// With no handler selected, it reports NotDetected and returns Point3D.Undefined.
        /// ConfigureAwait(true) keeps the DetectionState change notification on the UI thread.
        /// </summary>
        public async Task<Point3D> UpdateAsync(SdePickingResult pickingResult)
        {
            var handler = PointPickingHandler;
            if (handler == null)
            {
                DetectionState = DetectionState.NotDetected;
                return Point3D.Undefined;
            }

            var pickingResultViewModel = new PickingResultViewModel(pickingResult);
            await handler.UpdateAsync(pickingResultViewModel, null/*we already have the track*/).ConfigureAwait(true);
            DetectionState = handler.State;

            return handler.TargetCoordinates;
        }

        /// <summary>
        /// An InlineValidator with no rules, so validation of this view model always passes.
        /// </summary>
        protected override IValidator<FixDualScanPickerToolsViewModel> Validator() => new InlineValidator<FixDualScanPickerToolsViewModel>();
    }
}
