/*
 * Decides whether the trolley has stood still long enough to average a leveling result. Each
 * Update folds one IMU message into running statistics: acceleration in m/s² (optionally
 * notch-filtered), roll, pitch, yaw, gyro rates and odometer ticks. Every quarter second it checks
 * each channel's spread against fixed limits, and any breach clears the statistics, raises Reset
 * with the reason and starts a new window. A full window outside alignment yields LevelingData and
 * LevelingAvailable. This happens at most once a minute unless a special request waives the wait,
 * and the statistics then start over.
 */
namespace Brimeto.Rw.Core.IMU.MotionDetection
{
    using System;
    using System.Globalization;
    using Models;
    using Models.Config;
    using Models.Measurements;
    using Brimeto.Rw.Core.Filter.IIR;
    using Brimeto.Rw.Core.Utils;

    public sealed class MotionDetector
    {
        /// <summary>
        /// Minimum age, in milliseconds, of the previous result before a new full window is
        /// published.
        /// </summary>
        private const int StoreResultPeriodMs = 60000;
        private const double MaxDeltaAccel = 1.0; // [m/s²]
        private const double MaxDeltaGyr = 0.020; // [rad/s] ~ 1.1°/s
        private const double MaxDeltaAccelIdleSigmas = 6.0;
        private const int MaxDeltaOdoAlign = 5; // [ticks]
        /// <summary>
        /// Odometer spread allowed within a window: five ticks while aligning, none otherwise.
        /// </summary>
        private const int MaxDeltaOdoIdle = 0; // [ticks]
        private const double MaxDeltaAngleIdle = 0.001; // [rad] ~ 0.057°

        private readonly int _checkEveryDataCount;
        private readonly OnlineStatistics _dataStats;
        private readonly IIRNotchFilter _filterAccX;
        private readonly IIRNotchFilter _filterAccY;
        private readonly IIRNotchFilter _filterAccZ;
        private bool _isActive;
        /// <summary>
        /// Starts true, so a first Update with aligning false triggers one reset.
        /// </summary>
        private bool _isAligning = true;
        private int _startTimestamp;
        /// <summary>
        /// Volatile because LatestLevelingResult may be read on another thread while Update
        /// replaces it.
        /// </summary>
        private volatile LevelingData _latestLevelingResult;

        public MotionDetector(int imuFreqency)
            : this(imuFreqency, FrequencyFilterSettings.None) { }

        public MotionDetector(int imuFreqency, FrequencyFilterSettings filterSettings)
            : this(imuFreqency, filterSettings, 10) { }

        /// <summary>
        /// Frequency must lie between 1 and 1000 Hz. At 200 Hz and the default 10 s, a window needs
        /// 2000 samples and checks run every 50.
        /// </summary>
        public MotionDetector(int imuFreqency, FrequencyFilterSettings filterSettings, int duration)
        {
            if (imuFreqency <= 0 || imuFreqency > 1000)
            {
                throw new ArgumentOutOfRangeException();
            }

            this.IMUFreqency = imuFreqency;
            this.MaxDataCount = this.IMUFreqency * duration;
            this._checkEveryDataCount = Math.Max(1, this.IMUFreqency / 4);
            this._dataStats = new OnlineStatistics();
            // Without a notch filter the filter fields stay null, which is how IsFiltering tells
            // the modes apart. Each axis gets its own filter because a filter keeps state between
            // samples.
            switch (filterSettings.Type)
            {
                case FrequencyFilterSettings.FilterType.None:
                    this.FilterSettings = FrequencyFilterSettings.None;
                    return;

                case FrequencyFilterSettings.FilterType.Notch:
                    this.FilterSettings = filterSettings;
                    var filterFrequency = filterSettings.FilterFrequency;
                    var quality = filterSettings.Quality;
                    this._filterAccX = new IIRNotchFilter(this.IMUFreqency, filterFrequency, quality);
                    this._filterAccY = new IIRNotchFilter(this.IMUFreqency, filterFrequency, quality);
                    this._filterAccZ = new IIRNotchFilter(this.IMUFreqency, filterFrequency, quality);
                    return;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public int IMUFreqency { get; }

        public bool IsFiltering => this._filterAccX != null;

        public double FilterFrequency => this.FilterSettings.FilterFrequency;

        public int MaxDataCount { get; }

        public event EventHandler<MotionDetectorResetEventArgs> Reset;

        public event EventHandler<LevelingAvailableEventArgs> LevelingAvailable;

        /// <summary>
        /// Initialised with an empty handler so Update can raise it without a null check.
        /// </summary>
        public event EventHandler<TimeElapsedEventArgs> SecondElapsed = delegate { };

        public double NotchQuality => this.FilterSettings.Quality;

        public FrequencyFilterSettings FilterSettings { get; }

        public LevelingData LatestLevelingResult => this._latestLevelingResult;

        public SpecialLevelingRequest SpecialRequest { get; set; }

        /// <summary>
        /// Clears only the statistics; the active flag and the latest result are left to the
        /// caller.
        /// </summary>
        public void ResetDetector(string reason)
        {
            this._dataStats.Reset();
            var evt = this.Reset;
            evt?.Invoke(this, new MotionDetectorResetEventArgs(reason));
        }

        public MotionDetectorStatus Update(ImuRawDataMessage raw, bool isAligning)
        {
            // A pending special request sets the window to its duration times the frequency;
            // otherwise the configured count applies.
            var maxDataCount = this.SpecialRequest?.Duration * this.IMUFreqency ?? this.MaxDataCount;
            // A change of alignment mode invalidates the running window and the stored result,
            // because the odometer limit and the idle checks differ between modes.
            if (isAligning != this._isAligning)
            {
                this.ResetDetector("aligning = " + isAligning);
                this._isAligning = isAligning;
                this._isActive = false;
                this._latestLevelingResult = null;
            }

            var odometerRaw = raw.OdometerRaw;
            var t = raw.TimestampMs;
            // Only the first message of a window records the start time.
            this.Enable(t);

            // Accelerations and rates arrive integrated over their intervals, and dividing gives
            // m/s² and rad/s. Statistics channels: 0–2 acceleration, 3–5 roll, pitch, yaw, 6–8
            // gyro, 9 odometer.
            var accFactor = raw.AccelerometerIntegralTime;
            var gyrFactor = raw.GyroIntegralTime;

            if (this.IsFiltering)
            {
                this._dataStats.AddData(
                    this._filterAccX.Filter(raw.AccelerationX / accFactor),
                    this._filterAccY.Filter(raw.AccelerationY / accFactor),
                    this._filterAccZ.Filter(raw.AccelerationZ / accFactor),
                    raw.Roll, raw.Pitch, raw.Yaw,
                    raw.GyroX / gyrFactor, raw.GyroY / gyrFactor, raw.GyroZ / gyrFactor,
                    odometerRaw);
            }
            else
            {
                this._dataStats.AddData(
                    raw.AccelerationX / accFactor,
                    raw.AccelerationY / accFactor,
                    raw.AccelerationZ / accFactor,
                    raw.Roll, raw.Pitch, raw.Yaw,
                    raw.GyroX / gyrFactor, raw.GyroY / gyrFactor, raw.GyroZ / gyrFactor,
                    odometerRaw);
            }

            var dataCount = this._dataStats.Count;
            // Raised once per IMU second with the whole seconds still missing: at 200 Hz and 2000
            // samples, count 400 gives (2000 − 400) / 200 = 8.
            if (dataCount % this.IMUFreqency == 0)
            {
                this.SecondElapsed(this, new TimeElapsedEventArgs((maxDataCount - dataCount) / this.IMUFreqency));
            }

            // Limits are checked only every quarter second; samples in between always report Idle.
            if (dataCount % this._checkEveryDataCount != 0)
            {
                return MotionDetectorStatus.Idle;
            }

            var maxDeltaOdo = this._isAligning ? MaxDeltaOdoAlign : MaxDeltaOdoIdle;
            var deltaOdo = this.DeltaOdo();
            if (deltaOdo > maxDeltaOdo)
            {
                var reason =
                    string.Format(NumberFormatInfo.InvariantInfo, "odometer {0} ticks", deltaOdo);
                this.Disable(reason);
                return MotionDetectorStatus.InstableOdometer;
            }

            // Spread is max minus min over the window per axis; only the largest axis is compared.
            var maxDeltaAcc = this.MaxDeltaAcceleration();
            if (maxDeltaAcc > MaxDeltaAccel)
            {
                var reason =
                    string.Format(NumberFormatInfo.InvariantInfo, "acceleration {0:F3} m/s²", maxDeltaAcc);
                this.Disable(reason);
                return MotionDetectorStatus.InstableAccelerometers;
            }

            var maxDeltaGyr = this.MaxDeltaGyro();
            if (maxDeltaGyr > MaxDeltaGyr)
            {
                // The limit is in rad/s; the message shows degrees per second.
                var str = string.Format(NumberFormatInfo.InvariantInfo, "gyros {0:F3} °/s", maxDeltaGyr * 180.0 / Math.PI);
                this.Disable(str);
                return MotionDetectorStatus.InstableGyros;
            }

            // The attitude check and the relative acceleration check apply only outside alignment.
            if (!this._isAligning)
            {
                var maxDeltaAngle = this.MaxDeltaRpy();
                if (maxDeltaAngle > MaxDeltaAngleIdle)
                {
                    var str = string.Format(NumberFormatInfo.InvariantInfo, "delta RPY {0:F3} °", maxDeltaAngle * 180.0 / Math.PI);
                    this.Disable(str);
                    return MotionDetectorStatus.InstableRollPitchYaw;
                }

                var maxDeltaAccRelative = this.MaxDeltaAccelerationSigmas();
                if (maxDeltaAccRelative > MaxDeltaAccelIdleSigmas)
                {
                    var str = string.Format(NumberFormatInfo.InvariantInfo, "delta acc {0:F1} sigma", maxDeltaAccRelative);
                    this.Disable(str);
                    return MotionDetectorStatus.InstableAccelerometersRelative;
                }
            }

            // Alignment never publishes; the window keeps growing until the mode changes or a
            // check fails.
            if (dataCount < maxDataCount || isAligning)
            {
                return MotionDetectorStatus.Idle;
            }

            var lastLeveling = this._latestLevelingResult;
            // Publishes when no result exists, when the last one ended more than a minute ago, or
            // when a special request waives the wait. The request is consumed only when it yields
            // a result.
            if (lastLeveling is null
                || t - lastLeveling.LastTimestampMs > StoreResultPeriodMs
                || (this.SpecialRequest != null && this.SpecialRequest.IgnoreWaitingPeriod))
            {
                // averaged data available
                var latestLevelingResult = new LevelingData(odometerRaw, this._startTimestamp, t, this._dataStats);
                this._latestLevelingResult = latestLevelingResult;
                this.RaiseLevelingAvailable(latestLevelingResult);
                this.SpecialRequest = null;
            }

            // Whether published or not, the window restarts, and the next message records a new
            // start time.
            this._dataStats.Reset();
            this._isActive = false;
            return MotionDetectorStatus.Idle;
        }

        private void Enable(int timestampMs)
        {
            if (this._isActive)
            {
                return;
            }

            this._isActive = true;
            this._startTimestamp = timestampMs;
        }

        /// <summary>
        /// Marks the window inactive so the next message records a new start time, then clears the
        /// statistics with the reason.
        /// </summary>
        private void Disable(string reason)
        {
            if (!this._isActive)
            {
                return;
            }

            this._isActive = false;
            this.ResetDetector(reason);
        }

        private void RaiseLevelingAvailable(LevelingData data)
        {
            var evt = this.LevelingAvailable;
            if (data != null && evt != null)
            {
                evt(this, new LevelingAvailableEventArgs(data));
            }
        }

        private double MaxDeltaAcceleration()
        {
            var dx = this._dataStats.Max[0] - this._dataStats.Min[0];
            var dy = this._dataStats.Max[1] - this._dataStats.Min[1];
            var dz = this._dataStats.Max[2] - this._dataStats.Min[2];
            return Math.Max(dx, Math.Max(dy, dz));
        }

        /// <summary>
        /// Largest deviation from the mean in sample sigmas: mean 9.80, max 9.83, min 9.79 and
        /// sigma 0.005 give 0.03 / 0.005 = 6.0, which still passes because the test is strictly
        /// greater.
        /// </summary>
        private double MaxDeltaAccelerationSigmas()
        {
            var max = 0.0;
            for (var i = 0; i < 3; i++)
            {
                var mean = this._dataStats.Mean[i];
                var sigma = this._dataStats.SampleStandardDeviation[i];
                var d = Math.Max(this._dataStats.Max[i] - mean, mean - this._dataStats.Min[i]);
                var dRel = d / sigma;
                max = Math.Max(max, dRel);
            }

            return max;
        }

        private double MaxDeltaRpy()
        {
            var dx = this._dataStats.Max[3] - this._dataStats.Min[3];
            var dy = this._dataStats.Max[4] - this._dataStats.Min[4];
            var dz = this._dataStats.Max[5] - this._dataStats.Min[5];
            return Math.Max(dx, Math.Max(dy, dz));
        }

        private double MaxDeltaGyro()
        {
            var dx = this._dataStats.Max[6] - this._dataStats.Min[6];
            var dy = this._dataStats.Max[7] - this._dataStats.Min[7];
            var dz = this._dataStats.Max[8] - this._dataStats.Min[8];
            return Math.Max(dx, Math.Max(dy, dz));
        }

        /// <summary>
        /// Odometer values are raw tick counts, so any movement at all shows as a spread above
        /// zero.
        /// </summary>
        private double DeltaOdo()
        {
            return this._dataStats.Max[9] - this._dataStats.Min[9];
        }
    }
}
