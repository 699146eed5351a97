/*
 * Point-picking handler that takes the picked cloud point itself as the target, with no detection
 * step. UpdateAsync stores the point, the measurement passed in and a red marker, and completes at
 * once. State only tells whether a target is set.
 */
using System;
using System.Threading.Tasks;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.Settings;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking
{
    public sealed class CloudPointHandler : ViewModelBase, IHandler
    {
        private MeasurementViewModel? _measurement;
        private Point3D _targetCoordinates;
        private IOpenGlObject? _marker;
        private bool _isBusy;

        public Point3D TargetCoordinates
        {
            get => _targetCoordinates;
            set
            {
                _targetCoordinates = value;
                OnPropertyChanged(nameof(TargetCoordinates));
            }
        }

        /// <summary>
        /// Computed from TargetCoordinates, so each change to the target is followed by an explicit
        /// State notification below.
        /// </summary>
        public DetectionState State => TargetCoordinates.IsUndefined ? DetectionState.DetectionNotStarted : DetectionState.Success;

        public Task<bool> UpdateAsync(PickingResultViewModel? pickingResult, MeasurementViewModel? measurement)
        {
            // A missing or undefined pick clears target, measurement and marker and returns false;
            // a valid pick returns true.
            if (pickingResult == null || pickingResult.Point.IsUndefined)
            {
                TargetCoordinates = Point3D.Undefined;
                Measurement = null;
                _marker = null;
                OnPropertyChanged(nameof(State));
                return Task.FromResult<bool>(false);
            }

            TargetCoordinates = pickingResult.Point;
            // The caller's measurement is stored as given, not recomputed for this point.
            Measurement = measurement;
            _marker = new OpenGl3DMarker(pickingResult.Point)
            {
                Color = new SharpGL.SceneGraph.GLColor(1.0f, 0.0f, 0.0f, 1.0f)
            };
            OnPropertyChanged(nameof(State));
            return Task.FromResult<bool>(true);
        }

        /// <summary>
        /// Empty, because no stored value here depends on the settings.
        /// </summary>
        public void RefreshSettings()
        {
        }

        public IOpenGlObject? GetGlObject() => _marker;
        /// <summary>
        /// Builds a new CloudPointMode on every read.
        /// </summary>
        public IRegisteredPointsSettingsMode Settings => new CloudPointMode();
        public BSplineTrack? CurrentTrack { get; set; }
        public PointCloud3DViewModel? PointCloud3D { get; set; }

        /// <inheritdoc />
        public event EventHandler? IsBusyChanged;

        /// <inheritdoc />
        public bool IsBusy
        {
            get => _isBusy;
            // This class never sets IsBusy itself; the event fires only on a change.
            set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                IsBusyChanged?.Invoke(this, null!);
            }
        }

        public MeasurementViewModel? Measurement
        {
            get => _measurement;
            set
            {
                _measurement = value;
                OnPropertyChanged(nameof(Measurement));
            }
        }
    }
}
