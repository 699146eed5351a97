/*
 * Point statistics row for IMU direct processing, tied to a track position by an odometer value
 * fixed at construction. Whether a point is a fix point depends only on its id.
 * CheckFixPointStatus looks the id up in the IMU service's input reference points and then either
 * fills the local coordinate, the measured track offsets and the reference point, or clears the
 * IMU statistics and resets every error state. It runs at construction and again on each rename,
 * and both read ImuService.Instance's reference list and primal track.
 */
using log4net;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services.Imu;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuDirectProcessing
{
    public class ExtendedImuPointStatistics : PointStatistics
    {
        private static readonly ILog Logger = LogManager.GetLogger("ImuDirectProcessingViewModel");

        private bool _isChecked;
        private bool _isFixPoint;
        private readonly double _odometer;
        private StaticsErrorState _errorMessage;

        public ExtendedImuPointStatistics(int timeStampMs, string pointName, double odometer) : base(pointName)
        {
            _odometer = odometer;
            TimeStampMs = timeStampMs;
            // Runs after _odometer is stored, because the fix-point check evaluates the track at
            // that odometer.
            CheckFixPointStatus();
        }

        /// <summary>
        /// Time stamp, for possible removal if too old
        /// </summary>
        internal int TimeStampMs { get; }

        public StaticsErrorState ErrorState
        {
            get => _errorMessage;
            set
            {
                if (_errorMessage == value)
                {
                    return;
                }

                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorState));
                // Errors is derived from ErrorState, being true for any state other than AllFine,
                // so its binding needs a notification here too.
                OnPropertyChanged(nameof(Errors));
            }
        }

        public bool Errors => ErrorState != StaticsErrorState.AllFine;

        /// <summary>
        /// Evaluated again on every read, from the primal track at the stored odometer.
        /// </summary>
        public double Station => ImuService.Instance.PrimalTrack.EvaluateAtOdometer(_odometer).InternalStation;

        /// <summary>
        /// Hides the base property so that a rename also rechecks fix-point status, which depends
        /// on the id being a reference point key.
        /// </summary>
        public new string PointId
        {
            get => base.PointId;
            set
            {
                if (base.PointId == value)
                {
                    return;
                }

                Logger.Info($"Point {base.PointId} renamed to {value}");
                base.PointId = value;
                CheckFixPointStatus();
                OnPropertyChanged(nameof(PointId));
            }
        }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                {
                    return;
                }

                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public bool IsFixPoint
        {
            get => _isFixPoint;
            set
            {
                if (_isFixPoint == value)
                {
                    return;
                }

                Logger.Info(value ? $"point {PointId} is now a fix point" : $"point {PointId} is no fix point anymore");
                _isFixPoint = value;
                OnPropertyChanged(nameof(IsFixPoint));
            }
        }
        
        public void CheckFixPointStatus()
        {
            var ReferencePoints = ImuService.Instance.InputReferencePointList.ReferencePoints;
            if (ReferencePoints.ContainsKey(PointId))
            {
                // Local point
                var trackInfo = ImuService.Instance.PrimalTrack.EvaluateAtOdometer(_odometer);
                // The vector built from the left-rail inner edge and the track center is projected
                // onto the right and upward directions to give the lateral and height components;
                // the along-track component is set to 0.
                var mvLocal = new Vector3D(trackInfo.LeftRailAtInnerEdge,
                    trackInfo.TrackCenter);
                LocalCoordinate = trackInfo.TrackCenter;
                // Track mesured
                TrackMeasured = new CoordinateOffset3D(
                    mvLocal.DotProduct(trackInfo.DirectionRight), 0,
                    mvLocal.DotProduct(trackInfo.DirectionUpwards));
                //Reference point
                ReferencePoint = ReferencePoints[PointId];

                // ajust states
                IsFixPoint = true;
                IsChecked = true;
           }
            else
            {
                IMUStatistics = null;

                // Non-fix points drop their IMU statistics, so the states are reset and the
                // rotation and odometer values are re-notified to refresh their display.
                OdometerState = StatisticsPropertyErrorState.NoError;
                RotationXState = StatisticsPropertyErrorState.NoError;
                RotationZState = StatisticsPropertyErrorState.NoError;
                OnPropertyChanged(nameof(RotationZ));
                OnPropertyChanged(nameof(RotationX));
                OnPropertyChanged(nameof(OdometerScale)); 
                OnPropertyChanged(nameof(OdometerError));
                OnPropertyChanged(nameof(ModifiedOdometerLength));
                OnPropertyChanged(nameof(OdometerState));
                OnPropertyChanged(nameof(RotationXState));
                OnPropertyChanged(nameof(RotationZState));

                IsFixPoint = false;
                IsChecked = false;
                ErrorState = StaticsErrorState.AllFine;
            }
        }
    }
}
