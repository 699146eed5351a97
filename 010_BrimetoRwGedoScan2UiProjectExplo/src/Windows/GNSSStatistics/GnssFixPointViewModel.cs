/*
 * Wraps one recorded fix point with its identifier, timestamps, PDOP and satellite count, for
 * display and selection. Every point starts as used and not as a reference point. Quality figures
 * come from the wrapped GpsPoint or from the stored values. They are reported as NaN or -1 once
 * the point counts as externally post-processed. Every change of IsUsed is also reported through
 * the static GnssStatisticsViewModel.InvokeFixpointUsage.
 */
using System;
using System.ComponentModel;
using Brimeto.Rw.Core.Devices.IMU.Processing.WithGnss;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.GNSSStatistics
{
    public class GnssFixPointViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies AveragedPoints and the horizontal and vertical deviations. It is only read and
        /// is never replaced.
        /// </summary>
        private readonly GpsPoint _gnssPoint;
        private bool _isUsed;
        private bool _isRefPoint;
        private string _pointID;
        private double _station;
        private int _satellite;
        private double _pdop;

        public GnssFixPointViewModel(GpsPoint point, string id, int timestamp, double pdop, int satCount, DateTime recordingTime)
        {
            this._gnssPoint = point;

            this._isUsed = true;
            this._isRefPoint = false;
            this._pointID = id;
            this._satellite = satCount;
            this._pdop = pdop;
            // TrolleyTimeStamp and RecordingTime are fixed here and have no setters.
            this.TrolleyTimeStamp = timestamp;
            this.RecordingTime = recordingTime;
        }

        public DateTime RecordingTime { get; }
        public int TrolleyTimeStamp { get; }

        public bool IsUsed
        {
            get => _isUsed;
            set
            {
                if (_isUsed != value)
                {
                    _isUsed = value;
                    // Taking a point out of use clears its reference flag. The IsRefPoint setter
                    // itself does not check IsUsed.
                    if (value == false)
                    {
                        IsRefPoint = false;
                    }

                    // The static notification runs before this instance's own PropertyChanged and
                    // passes this point as sender.
                    GnssStatisticsViewModel.InvokeFixpointUsage(this, new PropertyChangedEventArgs(nameof(this.IsUsed)));
                    OnPropertyChanged(nameof(IsUsed));
                }
            }
        }

        public bool IsRefPoint
        {
            get => _isRefPoint;
            set
            {
                if (_isRefPoint != value)
                {
                    _isRefPoint = value;
                    OnPropertyChanged(nameof(IsRefPoint));
                }
            }
        }

        public string PointID
        {
            get => _pointID;
            set
            {
                if (_pointID != value)
                {
                    _pointID = value;
                    OnPropertyChanged(nameof(PointID));
                }
            }
        }

        public double Station
        {
            get => _station;
            set
            {
                // Changes of 1e-6 or less are ignored and raise no notification. Pdop uses the
                // same tolerance.
                if (Math.Abs(_station - value) > 1e-6)
                {
                    _station = value;
                    OnPropertyChanged(nameof(Station));
                }
            }
        }

        /// <summary>
        /// Point was set to fix by uploading GNSS data to an external service (rather than performing
        /// it automatically during initial preprocessing with the GNSS service adapter and MaGIC2).
        /// Detect this by a negative number of averaged points. If we check the HDOP attrib for -1, this
        /// may be a valid entry that just indicates that HDOP is unknown (SIRGAS2020).
        /// </summary>
        public bool WasPostProcessedExternally => AveragedPoints < 0;
        public int AveragedPoints => _gnssPoint.AveragedPoints;

        /// <summary>
        /// Both deviations are read through to the GpsPoint on each access and raise no change
        /// notification.
        /// </summary>
        public double DVertical => WasPostProcessedExternally ? double.NaN : _gnssPoint.DeviationVertical;

        public double DHorizontal => WasPostProcessedExternally ? double.NaN : _gnssPoint.DeviationHorizontal;

        public int NSatellites
        {
            // The setter stores and notifies even while the getter reports -1 for an externally
            // post-processed point.
            get => WasPostProcessedExternally ? -1 : _satellite;
            set
            {
                if (_satellite != value)
                {
                    _satellite = value;
                    OnPropertyChanged(nameof(NSatellites));
                }
            }
        }

        public double Pdop
        {
            get => WasPostProcessedExternally ? double.NaN : _pdop;
            set
            {
                if (Math.Abs(_pdop - value) > 1e-6)
                {
                    _pdop = value;
                    OnPropertyChanged(nameof(Pdop));
                }
            }
        }
    }
}
