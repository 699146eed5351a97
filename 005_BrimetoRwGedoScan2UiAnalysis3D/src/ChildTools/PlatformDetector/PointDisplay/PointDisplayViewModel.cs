/*
 * Holds the outcome of one platform detection (point, confidence and issue status) next to an
 * extended measurement display, and derives the flags a view binds to decide what to show. Each
 * setter raises change notifications for the derived properties that read its value, so bindings
 * on those flags stay current. Clear returns everything to the empty state, and the display is
 * reset along with it.
 */
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.PlatformDetection;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.ExtendedMeasurementDisplay;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.DataGrid;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector.PointDisplay
{
    public class PointDisplayViewModel : ViewModelBase
    {
        private double _confidence;
        private Point3D _resultingPoint;
        private PlatFormDetectorIssue _status;

        public PointDisplayViewModel(ExtendedMeasurementViewModel extendedMeasurement)
        {
            Display = extendedMeasurement;
        }

        /// <summary>
        /// Confidence is a fraction scaled to a percentage with three significant digits, so 0.8765
        /// becomes "87.7%".
        /// </summary>
        public string ConfidenceString => $"{Confidence * 100:G3}%";
        /// <summary>
        /// Counts as success when there is no issue or only a partial measurement, and a point was
        /// actually found.
        /// </summary>
        public bool Succsess => (Status == PlatFormDetectorIssue.None || Status == PlatFormDetectorIssue.PartialMeasurement) && !ResultingPoint.IsUndefined;
        /// <summary>
        /// True when no issue is reported but no point is defined; this is exactly the state Clear
        /// leaves behind.
        /// </summary>
        public bool ShowMessage => ResultingPoint.IsUndefined && Status == PlatFormDetectorIssue.None;
        /// <summary>
        /// Any issue counts, including PartialMeasurement, so a partial result is both Succsess and
        /// Error at once.
        /// </summary>
        public bool Error => Status != PlatFormDetectorIssue.None;
        public ExtendedMeasurementViewModel Display { get; }
        public PlatFormDetectorIssue Status
        {
            get => _status;
            set
            {
                if (_status != value)
                {
                    _status = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(Succsess));
                    OnPropertyChanged(nameof(Error));
                    OnPropertyChanged(nameof(ShowMessage));
                }
            }
        }

        public double Confidence
        {
            get => _confidence;
            set
            {
                // Differences of 1e-10 or less are treated as no change, so rounding noise raises
                // no notifications.
                if (System.Math.Abs(_confidence - value) > 1e-10)
                {
                    _confidence = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(ConfidenceString));
                    OnPropertyChanged(nameof(Succsess));
                }
            }
        }

        public Point3D ResultingPoint
        {
            get => _resultingPoint;
            set
            {
                if (_resultingPoint != value)
                {
                    _resultingPoint = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(Succsess));
                    OnPropertyChanged(nameof(Error));
                    OnPropertyChanged(nameof(ShowMessage));
                }
            }
        }

        public void Clear()
        {
            // Each setter raises its own notifications, so the bound flags refresh as the fields
            // are cleared.
            ResultingPoint = Point3D.Undefined;
            Confidence = 0;
            Status = PlatFormDetectorIssue.None;
            Display.Reset();
        }
    }
}
