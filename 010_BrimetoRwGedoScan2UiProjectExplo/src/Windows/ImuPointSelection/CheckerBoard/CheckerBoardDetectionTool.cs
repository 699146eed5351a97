/*
 * View model around a CheckerBoardHandler that detects checkerboard targets in the point cloud.
 * Picking updates are forwarded to the handler, and the detected board, its state and the error
 * flag are read straight from the handler, so their change notifications are raised here after
 * each update. A change to any settings property resets the handler, and the handler's busy event
 * is passed on as an IsBusy change. SelectedLocalPoint later reads CheckerBoard and CurrentTrack
 * from this tool.
 */
using SharpGL;
using System;
using System.Threading.Tasks;
using Brimeto.Rw.Core.PatternMatching.Checkerboard;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.CheckerboardFinder;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.Settings;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.CheckerBoard
{
    public class CheckerBoardDetectionTool : ViewModelBase, IOpenGlObject
    {
        private readonly CheckerBoardHandler _handler;

        public CheckerBoardDetectionTool(PointCloud3DViewModel pointCloud3DViewModel, CheckerBoardMode settings)
        {
            this.Settings = settings;
            _handler = new CheckerBoardHandler(settings) { PointCloud3D = pointCloud3DViewModel };
            // A change to any settings property resets the handler, so a detection made with
            // earlier settings is dropped.
            Settings.PropertyChanged += (_, _) => Reset();
            _handler.IsBusyChanged += HandlerOnIsBusyChanged;
        }

        /// <summary>
        /// Settings mode which is dependent on target, and outlines the steps for on-the-fly calibration
        /// </summary>
        public CheckerBoardMode Settings { get; }

        /// <summary>
        /// Track object for projections.
        /// </summary>
        public BSplineTrack CurrentTrack
        {
            get => _handler.CurrentTrack;
            set
            {
                // Notifies only when a different track instance is set; setting the same instance
                // again does nothing.
                if (!ReferenceEquals(_handler.CurrentTrack, value))
                {
                    _handler.CurrentTrack = value;
                    OnPropertyChanged(nameof(CurrentTrack));
                }
            }
        }

        private string _pointNumber;

        /// <summary>
        /// PointNumber of the currently found target.
        /// </summary>
        public string PointNumber
        {
            get => _pointNumber;
            set
            {
                if (_pointNumber != value)
                {
                    _pointNumber = value;
                    OnPropertyChanged(nameof(PointNumber));
                }
            }
        }

        /// <summary>
        /// <c>true</c>, if the detector is busy
        /// </summary>
        public bool IsBusy => _handler.IsBusy;

        /// <summary>
        /// The last used checker board object
        /// </summary>
        public CheckerBoard2 CheckerBoard => _handler.CheckerBoard;

        public CheckerBoardDetectorResult CheckerBoardState => _handler.CheckerBoardState;

        /// <summary>
        /// True whenever the handler's state reports no result.
        /// </summary>
        public bool HasError => CheckerBoardState.HasResult() == false;

        public void Reset()
        {
            _handler.Reset();
        }

        public async Task<bool> UpdateAsync(PickingResultViewModel pickingResult, MeasurementViewModel measurement)
        {
            // While a detection is still running, this update does nothing but still lets the
            // measurement continue.
            if (IsBusy)
            {
                return true;
            }

            if (Settings.HasErrors)
            {
                // Ignore checker board results if settings have errors
                return true;
            }

            var result = await _handler.UpdateAsync(pickingResult, measurement);
            // These properties only forward to the handler, so bindings learn of the new result
            // through these calls.
            OnPropertyChanged(nameof(CheckerBoard));
            OnPropertyChanged(nameof(CheckerBoardState));
            OnPropertyChanged(nameof(HasError));

            return result;
        }

        private void HandlerOnIsBusyChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsBusy));
        }

        public void Draw(OpenGL gl, Point3D cameraOffset)
        {
            // The handler's current display object is fetched on every draw, and a null object
            // draws nothing.
            _handler.GetGlObject()?.Draw(gl, cameraOffset);
        }
    }
}
