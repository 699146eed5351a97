/*
 * Runs a trolley IMU trajectory fit against GNSS fix points on a BackgroundWorker and exposes the
 * outcome to a WPF window as lateral and vertical plots and as per-point flags and stations. Each
 * fit starts in FitImuData: the worker builds the fix-point list on the first run, picks a
 * standard or Kalman-optimized fit, then marks reference points and stations. The completion
 * handler runs on the UI thread and draws the plots. _currentProcessor holds the most recent fit
 * and is read by the plots and by GetBSplineTrackWithSyncPoints, so both need a completed fit.
 * Toggling any fix point's usage clears IsConsistent until ReloadCommand runs a new fit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using log4net;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Brimeto.Rw.Core.Devices.IMU;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Devices.IMU.Processing.WithGnss;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent.GNSS;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services.Imu;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.GNSSStatistics
{
    public class GnssStatisticsViewModel : ViewModelBase
    {
        /// <summary>
        /// IMU samples copied once with undefined positions, so every fit and preview starts from
        /// the same raw input.
        /// </summary>
        private readonly TrolleyIMUDataPoint[] _rawImuDataCopy;
        private readonly double _refGauge;
        private readonly double _cantBase;
        private readonly IMUMeasurementLineInfo _rawImuMeasurementLine;
        private readonly GnssMetaData _rawGnssData;
        private readonly TrolleyData _trolleyData;
        private readonly GnssPreviewPlots _plots;
        private bool _isBusy;
        private int _progress;
        private bool _disableKalman;
        /// <summary>
        /// Set by the background work on every fit, including the fallback path, and stays null
        /// until the first fit has run.
        /// </summary>
        private IMUDataProcessor? _currentProcessor;
        private bool _isConsistent;
        private CommandBase _reloadCommand;

        private static readonly ILog Logger = LogManager.GetLogger("GnssStatisticsViewModel");
        private static event EventHandler<PropertyChangedEventArgs>? FixPointUsageChanged = (_, _) => { };

        public event EventHandler<EventArgs> ReferencePointsChanged = (_, _) => { };
        public event EventHandler<EventArgs> CloseDialogRequested = (_, _) => { };


        public GnssStatisticsViewModel(ImportedRawData rawData)
        {
            if (rawData?.GnssData?.Antenna is null)
            {
                throw new InvalidDataException("No GNSS data available");
            }

            var imuDataCopy = rawData.IMUData;
            // Each sample gets Point3D.Undefined, so no position from earlier processing is
            // carried into the fit.
            this._rawImuDataCopy = imuDataCopy.ImuData.Select(s => new TrolleyIMUDataPoint(s, Point3D.Undefined)).ToArray();
            this._refGauge = imuDataCopy.ReferenceGauge;
            this._cantBase = imuDataCopy.BaseCant;
            this._rawImuMeasurementLine = imuDataCopy.MLine;
            this._rawGnssData = rawData.GnssData;
            // Only the first trolley record is used; an empty TrolleyData throws here.
            this._trolleyData = rawData.TrolleyData[0];
            this._plots = new GnssPreviewPlots();
            this.FixPoints = new();
            this.LateralPlot.PlotType = PlotType.Cartesian;
            // The first fit uses the standard trajectory without the Kalman filter.
            this._disableKalman = true;
            FixPointUsageChanged += this.OnFixPointUsageChanged;
            // Returns as soon as the worker has started, so IsConsistent is set to true while the
            // fit is still running.
            this.FitImuData();
            this.IsConsistent = true;
        }

        public PlotModel LateralPlot => this._plots.LateralPlot;

        public PlotModel VerticalPlot => this._plots.VerticalPlot;

        public BackgroundWorker? FitProcess { get; private set; }

        public System.Collections.ObjectModel.ObservableCollection<GnssFixPointViewModel> FixPoints { get; }

        public bool IsBusy
        {
            get => this._isBusy;
            set
            {
                if (this._isBusy != value)
                {
                    this._isBusy = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public int Progress
        {
            get => this._progress;
            set
            {
                if (this._progress != value)
                {
                    this._progress = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public bool IsConsistent
        {
            get => this._isConsistent;
            set
            {
                if (this._isConsistent != value)
                {
                    this._isConsistent = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public bool DisableKalmanFilter => this._disableKalman;

        /// <summary>
        /// Flips the fit mode and clears IsConsistent, because the shown plots no longer match the
        /// chosen mode. Raising DisableKalmanFilter also re-evaluates ReloadCommand through its
        /// ListenOn.
        /// </summary>
        internal void SecretKeyKalmanToggle()
        {
            this._disableKalman = !this._disableKalman;
            this.IsConsistent = false;
            this.OnPropertyChanged(nameof(this.DisableKalmanFilter));
        }

        /// <summary>
        /// Returns the trajectory as <see cref="BSplineTrackWithSyncPoints"/>, which extends the primitive
        /// to the estimated sync points for trolley change and trolley signal points and in case there used reference points.
        /// </summary>
        /// <returns>B-Spline track with synchronization points</returns>
        public BSplineTrackWithSyncPoints GetBSplineTrackWithSyncPoints()
        {
            //we have to update the track min distance just in case something changed in the settings after the initialization.
            IMUDataProcessor.IMUTrackPointMinDistance = AppSettings.Default.TrackMinDistanceIms;
            // Rebuilds a preview trajectory from the raw copy rather than reusing the fitted
            // track; only the reference points come from the last fit.
            var track = IMUDataProcessor.PreviewTrajectory(this._rawImuDataCopy, this._rawImuMeasurementLine, this._refGauge, this._cantBase).IMUTrack;
            var trackWithSyncPoints = ImuSynchronizationUtilities.ConstructPrimitiveTrackWithSyncPoints(track, this._trolleyData);
            // Without reference points the primitive sync-point track is returned unchanged. This
            // needs a completed fit, because _currentProcessor is dereferenced.
            if (this._currentProcessor!.ReferencePoints.Count == 0)
            {
                return trackWithSyncPoints;
            }

            return ImuSynchronizationUtilities.CreateBSplineTrackWithReferencePoints(trackWithSyncPoints, track, this._currentProcessor!);
        }

        public CommandBase ReloadCommand => this._reloadCommand ??= new DelegateCommand(
                this.ReloadCommandExecute,
                this.ReloadCanCommandExecute,
                nameof(this.ReloadCommand)).ListenOn<GnssStatisticsViewModel, bool>(
                this,
                vm => vm.DisableKalmanFilter);

        /// <summary>
        /// Reload is allowed with at least two used fix points, or always in standard mode.
        /// Example: with one used point and the Kalman filter enabled, 1 &gt; 1 is false, so the
        /// command stays disabled.
        /// </summary>
        private bool ReloadCanCommandExecute(object? obj) => this.FixPoints.Count(f => f.IsUsed) > 1 || this.DisableKalmanFilter;

        private void ReloadCommandExecute(object? parameter)
        {
            this.FitImuData();
            this.IsConsistent = true;
        }

        internal static void InvokeFixpointUsage(object sender, PropertyChangedEventArgs args)
        {
            // ReSharper disable once PossibleNullReferenceException
            FixPointUsageChanged(sender, args);
        }

        /// <summary>
        /// Any usage change marks the shown fit as out of date and re-queries whether Reload may
        /// run with the new count of used points.
        /// </summary>
        private void OnFixPointUsageChanged(object sender, PropertyChangedEventArgs e)
        {
            this.IsConsistent = false;
            this.ReloadCommand.RaiseCanExecuteChanged();
        }

        internal void UpdateReferencePoints()
        {
            if (this._currentProcessor is null)
            {
                return;
            }

            // Clears every flag first, so points that the new fit dropped lose their marker.
            foreach (var fixPoint in this.FixPoints)
            {
                fixPoint.IsRefPoint = false;
            }

            int i = 0;
            foreach (var point in this._currentProcessor!.ReferencePoints)
            {
                // Matched by PointID. First throws if the processor reports an ID that is not in
                // FixPoints.
                this.FixPoints.First(p => p.PointID == point.Id).IsRefPoint = true;
                i++;
            }

            Logger.InfoFormat("{0} Reference points where used to fit the IMU trajectory", i);
            // Runs on the worker thread when called from the fit and passes null event args.
            this.ReferencePointsChanged(this, null!);
        }

        private void FitImuData()
        {
            this.IsBusy = true;

            // The previous worker is disposed and a new one gets fresh handlers. ProgressCallback
            // checks this property, so only the newest worker's cancellation flag counts.
            this.FitProcess?.Dispose();
            this.FitProcess = new BackgroundWorker { WorkerSupportsCancellation = true };
            this.FitProcess.DoWork += this.FitImuDataBackgroundWork;
            this.FitProcess.RunWorkerCompleted += this.FitImuDataCompleted;
            this.FitProcess.RunWorkerAsync();
        }

        private void FitImuDataBackgroundWork(object? a, DoWorkEventArgs args)
        {
            Logger.Info("Starting fit process");
            // The list is built only on the first fit, so reruns keep the IsUsed choices the user
            // made.
            if (this.FixPoints.Count == 0)
            {
                // Maps persistent measurement-line point numbers to trolley timestamps.
                // ToDictionary throws if a point number occurs twice.
                var timestamps = this._rawImuMeasurementLine.Points
                    .Where(w => w.Type == MeasurementPointType.Persistant)
                    .ToDictionary(k => k.PointNo, v => v.TimestampMs);
                foreach (var point in this._rawGnssData.GnssFixPoints)
                {
                    if (!timestamps.TryGetValue(point.Name, out var timeStamp))
                    {
                        Logger.Error($"Failed to get timestamp for point '{point.Name}'");
                        // Ends the background work; the exception reaches FitImuDataCompleted as
                        // args.Error.
                        throw new InvalidDataException(point.Name);
                    }


                    // FixPoints is bound to the UI, so items are added on the dispatcher thread.
                    // Without a dispatcher, nothing is added.
                    Application.Current.Dispatcher?.Invoke(() =>
                    {
                        this.FixPoints.Add(new GnssFixPointViewModel(point.Measurement, point.Name, timeStamp, point.Pdop, point.SatelliteCount, point.Measurement.Time));
                    });
                }

                Logger.InfoFormat("Found {0} stationary GNSS measurements", this.FixPoints.Count);
            }

            var antennaOffset = this.GetAntennaOffset();
            Logger.InfoFormat("Using antennaOffset:({0},{1},{2}", antennaOffset.Lateral, antennaOffset.Height, antennaOffset.Station);
            var firstPoint = this._rawGnssData.GnssFixPoints.FirstOrDefault();
            // GNSS data counts as unusable when the first fix point has no name but a defined
            // position, or when every fix point lies within 0.01 mm of the first one (for example,
            // all copies of one position). The fit then falls back to the plain preview
            // trajectory.
            if ((string.IsNullOrEmpty(firstPoint.Name) && !firstPoint.Measurement.Position.IsUndefined) || this._rawGnssData.GnssFixPoints.TrueForAll(p => new Vector3D(p.Measurement.Position, firstPoint.Measurement.Position).Length() < 0.00001))
            {
                args.Result = "NoFixPoints";
                //GNSS data not valid, just provide neutral trajectory.
                IMUDataProcessor.IMUTrackPointMinDistance = AppSettings.Default.TrackMinDistanceIms;
                this._currentProcessor = IMUDataProcessor.PreviewTrajectory(this._rawImuDataCopy, this._rawImuMeasurementLine, this._refGauge, this._cantBase);
                return;
            }

            // The standard fit uses only the selected stationary fix points. The optimized fit
            // also gets the continuous GNSS measurements and the configured maximum error.
            if (this._disableKalman)
            {
                this._currentProcessor = GNSSOptimizedTrajectory.GetStandardTrajectory(
                    this._rawImuDataCopy,
                    new List<IMUMeasurementLineInfo> { this._rawImuMeasurementLine },
                    antennaOffset,
                    this.GetGnssStationaryPoints(),
                    this._refGauge,
                    this._cantBase,
                    this.ProgressCallback);
            }
            else
            {
                this._currentProcessor = GNSSOptimizedTrajectory.GetOptimizedTrajectory(
                    this._rawImuDataCopy,
                    new List<IMUMeasurementLineInfo> { this._rawImuMeasurementLine },
                    antennaOffset,
                    this._rawGnssData.GnssMeasurements,
                    this.GetGnssStationaryPoints(),
                    this._refGauge,
                    this._cantBase,
                    this.ProgressCallback,
                    AppSettings.Default.GnssMaxError);
            }

            // A cancelled fit returns no processor, so there is nothing to show.
            if (this._currentProcessor is null)
            {
                args.Result = "Cancel";
                return;
            }

            Logger.InfoFormat("Trajectory created");
            this.UpdateReferencePoints();
            this.UpdateStationAndOdometer();
            args.Result = "Done";
        }

        private void FitImuDataCompleted(object? a, RunWorkerCompletedEventArgs args)
        {
            if (args.Error is { } error)
            {
                // Clears the busy state, then rethrows on the thread that raised completion, with
                // the original as inner exception, so a worker failure is not lost.
                this.IsBusy = false;
                throw new Exception(error.GetType().Name + ": " + error.Message, error);
            }

            if (args.Result is string result and not "Cancel")
            {
                if (result.Equals("NoFixPoints"))
                {
                    // The fix points are cleared, and the dialog's result becomes the sender of
                    // CloseDialogRequested. Plots are still drawn below from the fallback track.
                    this.FixPoints.Clear();
                    var resultDlg = Wpf.Core.Dialogs.Show(
                        Localizer.Get("GNSSProcessingFailedDialog/Message"),
                        Localizer.Get("GNSSProcessingFailedDialog/Header"),
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Error);
                    this.CloseDialogRequested(resultDlg, null!);
                }

                this.CreatePlots(this._rawGnssData.GnssMeasurements, this._currentProcessor!.IMUTrack);
            }

            this.IsBusy = false;
        }

        /// <summary>
        /// Reports progress to the bound property, logs every fifth percent, and returns true to
        /// ask the fit to stop when the worker has a cancellation pending.
        /// </summary>
        private bool ProgressCallback(int progress)
        {
            if (progress != this.Progress)
            {
                this.Progress = progress;
                if (progress % 5 == 0)
                {
                    Logger.InfoFormat("Fit progress: {0}%", progress);
                }
            }

            return this.FitProcess is { CancellationPending: true };
        }

        private CoordinateOffset3D GetAntennaOffset()
        {
            // The vertical offset adds the trolley height, antenna height and phase-centre offset.
            // Example: 0.3 + 1.5 + 0.05 gives 1.85 m.
            return new CoordinateOffset3D(
                this._rawGnssData.TrolleyOffset.Lateral,
                this._rawGnssData.TrolleyOffset.Station,
                this._rawGnssData.TrolleyOffset.Height + this._rawGnssData.Antenna.AntennaHeightOffset + this._rawGnssData.Antenna.PhaseCenterOffset
                );
        }

        private List<GnssStationaryMeasurement> GetGnssStationaryPoints()
        {
            var refPoints = new List<GnssStationaryMeasurement>();
            foreach (var refPoint in this.FixPoints.Where(p => p.IsUsed))
            {
                // Each used fix point is matched back to its raw measurement by recording time;
                // First throws if no time matches.
                var measurement = this._rawGnssData.GnssFixPoints.First(p => p.Measurement.Time == refPoint.RecordingTime).Measurement;
                refPoints.Add(new GnssStationaryMeasurement(measurement, refPoint.PointID, refPoint.TrolleyTimeStamp));
            }

            return refPoints;
        }

        private void CreatePlots(List<GpsPoint> gnssPoints, IMUTrack track)
        {
            // Only used fix points are drawn, keyed by name. Duplicate names would make
            // ToDictionary throw.
            var usedPointIds = this.FixPoints.Where(f => f.IsUsed).Select(p => p.PointID).ToArray();
            var gnssFixPoints = this._rawGnssData.GnssFixPoints
                .Where(p => usedPointIds.Contains(p.Name))
                .ToDictionary(p => p.Name, p => p.Measurement);
            this._plots.CreatePlots(
                gnssPoints,
                track,
                gnssFixPoints);
        }

        /// <summary>
        /// Updates the <see cref="GnssFixPointViewModel.Station"/> for each point once the BSpline
        /// has been reestimated.
        /// </summary>
        private void UpdateStationAndOdometer()
        {
            foreach (var fixPoint in this.FixPoints)
            {
                double station;

                //If we can project the point onto our trajectory and the projection is inside the trajectory meaning it has a valid interal station we
                //are in the best case and have a perfect station to display.
                var leftRail = this._currentProcessor!.IMUTrack.EvaluateAtParametric(1).LeftRailAtInnerEdge;
                var rightRail = this._currentProcessor!.IMUTrack.EvaluateAtParametric(0).LeftRailAtInnerEdge;
                // Find returns the first raw fix point with this name; its position is projected.
                var point = this._rawGnssData.GnssFixPoints.Find(p => p.Name == fixPoint.PointID).Measurement.Position;

                // A point that projects onto the track gets its internal station. Otherwise it
                // gets the station of the nearer end. Example: 3 m from the parametric-1 end and
                // 50 m from the parametric-0 end gives InternalEndStation.
                if (this._currentProcessor!.IMUTrack.TryProject(true, point, true, out var projection))
                {
                    station = projection.InternalStation;
                }
                // Since we (basically :)) never "discover" stations outside of the trajectory we use the closest starting/ending rail.
                else
                {
                    if (new Vector3D(point, leftRail).Length() < new Vector3D(point, rightRail).Length())
                    {
                        station = this._currentProcessor!.IMUTrack.InternalEndStation;
                    }
                    else
                    {
                        station = this._currentProcessor!.IMUTrack.InternalBeginStation;
                    }
                }

                fixPoint.Station = station;
            }
        }
    }
}
