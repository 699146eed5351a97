/*
 * Estimates wheel slip by turning gravity-corrected accelerometer increments into a running speed
 * and comparing it with the speed from successive odometer readings. The difference between the
 * two is modelled as a drift that grows linearly with time. Update is called once per IMU message.
 * The first call after a reset only captures an odometer baseline. Later calls flag SlipDetected
 * when a residual exceeds six sample sigmas and Warning when the fitted drift changes direction,
 * and every call republishes SlipInfo. Status and estimated slip only accumulate until Reset, and
 * Recreate swaps the gravity or odometer source.
 */
namespace Brimeto.Rw.Core.IMU.SlipDetection
{
    using System;
    using System.Linq;
    using Devices.Trolleys.Sensors;
    using Models;
    using Models.Measurements;
    using VectorMath;
    using Brimeto.Rw.Core.Collections;
    using Brimeto.Rw.Core.Devices.IMU;
    using Brimeto.Rw.Core.Filter.IIR;

    public class SlipDetector
    {
        /// <summary>
        /// Holds the last 200 per-sample distance errors; their sum is what a single slip or
        /// warning event adds to the estimated slip.
        /// </summary>
        private const int RingBufferSize = 200;
        /// <summary>
        /// Squared into a factor of 36 on the sample variance, so a residual must exceed six sample
        /// sigmas to count as slip.
        /// </summary>
        private const int SigmaThreshold = 6;

        private readonly RingBuffer<double> _lastErrors;
        private double _timeElapsed;
        private double _lastOdometer;
        private double _odometerVelocity;
        private double _accelerometerVelocity;
        private double _drift;
        private double _varianceSum;
        private int _varianceCount;
        private int _meanCount;
        private Point2D _lastDirectionPoint;
        private Vector2D _direction;
        private int _resetCounter;
        private SlipDetectionStatus _status;
        private double _estimatedSlip;
        /// <summary>
        /// Both flags are volatile so that a value written by IsEnabled or Reset on another thread
        /// is seen by the next Update.
        /// </summary>
        private volatile bool _isEnabled;
        private volatile bool _resetOnNextUpdate;
        private readonly object _sync = new object();

        /// <summary>
        /// The detector starts enabled only when an odometer is given; gravity comes from the
        /// leveling data or defaults to 9.81.
        /// </summary>
        public SlipDetector(OdometerSensor odometerSensor, LevelingData leveling)
            : this(odometerSensor, GetEarthAcceleration(leveling), odometerSensor != null) { }

        private SlipDetector(OdometerSensor odometerSensor, double earthAcceleration, bool isEnabled)
        {
            this.OdometerSensor = odometerSensor;
            this.EarthAcceleration = earthAcceleration;
            this.SlipInfo = SlipInfo.Unknown;
            this._isEnabled = isEnabled;
            this._resetOnNextUpdate = true;
            this._lastErrors = new RingBuffer<double>(RingBufferSize);
        }

        /// <summary>
        /// Keeps status, accumulated slip and SlipInfo but restarts the estimator with the new
        /// gravity magnitude. The reset counter is stored one lower because the fresh instance
        /// reinitialises on its first Update, which increments it: 3 becomes 2 and returns to 3, so
        /// consumers see no extra reset.
        /// </summary>
        public SlipDetector Recreate(LevelingData leveling)
        {
            return new SlipDetector(this.OdometerSensor, GetEarthAcceleration(leveling), this.IsEnabled)
            {
                _status = this._status,
                _estimatedSlip = this._estimatedSlip,
                _resetCounter = this._resetCounter - 1,
                SlipInfo = this.SlipInfo
            };
        }

        /// <summary>
        /// Unlike the leveling overload, this drops all history: status, slip and reset counter
        /// start over with the new odometer.
        /// </summary>
        public SlipDetector Recreate(OdometerSensor odometerSensor)
        {
            return new SlipDetector(odometerSensor, this.EarthAcceleration, this.IsEnabled);
        }

        /// <summary>
        /// Gravity is the length of the averaged accelerometer vector, so a still trolley supplies
        /// its own g; for example (0.1, 0.2, 9.80) gives about 9.8026.
        /// </summary>
        private static double GetEarthAcceleration(LevelingData lvl)
        {
            if (lvl == null)
            {
                return 9.81;
            }

            return new Vector3D(lvl.AccelX, lvl.AccelY, lvl.AccelZ).Length();
        }

        public OdometerSensor OdometerSensor { get; }

        public double EarthAcceleration { get; }

        public bool IsEnabled
        {
            get => this._isEnabled;
            // Only a real change resets, and the reset runs before the flag flips, so the next
            // enabled Update starts from a fresh baseline.
            set
            {
                lock (this._sync)
                {
                    if (this._isEnabled == value)
                    {
                        return;
                    }

                    this.Reset();
                    this._isEnabled = value;
                }
            }
        }

        /// <summary>
        /// Measurement pauses, stops and rail switch starts turn detection off; their matching ends
        /// or starts, the point types that mark positions, and any unlisted value turn it on.
        /// </summary>
        public static bool ShouldBeEnabledFor(MeasurementPointType pointType)
        {
            switch (pointType)
            {
                case MeasurementPointType.Invalid:
                    return false;

                case MeasurementPointType.StartPoint:
                    return true;

                case MeasurementPointType.IMSScanStart:
                    return true;

                case MeasurementPointType.StopPoint:
                    return false;

                case MeasurementPointType.IMSScanStop:
                    return false;

                case MeasurementPointType.RailSwitchStart:
                    return false;

                case MeasurementPointType.MeasurementPauseStart:
                    return false;

                case MeasurementPointType.RailSwitchEnd:
                    return true;

                case MeasurementPointType.MeasurementPauseEnd:
                    return true;

                case MeasurementPointType.TopoPoint:
                    return true;

                case MeasurementPointType.TrackPoint:
                    return true;

                case MeasurementPointType.GNSSPoint:
                    return true;

                case MeasurementPointType.ConstraintPoint:
                    return true;

                case MeasurementPointType.PlatformPoint:
                    return true;

                case MeasurementPointType.HeightReferenceAutoMark:
                    return true;

                case MeasurementPointType.HeightReferenceManualMark:
                    return true;

                default:
                    return true;
            }
        }

        /// <summary>
        /// Clears only the outcome; the estimator sums are cleared by the next Update, which also
        /// increments the reset counter. The counter itself is never cleared here.
        /// </summary>
        public void Reset()
        {
            lock (this._sync)
            {
                this._status = SlipDetectionStatus.Unknown;
                this._estimatedSlip = 0;
                this._resetOnNextUpdate = true;
                this.SlipInfo = SlipInfo.Unknown;
            }
        }

        public void Update(ImuRawDataMessage message)
        {
            lock (this._sync)
            {
                this.UpdateCore(message);
            }
        }

        private void UpdateCore(ImuRawDataMessage message)
        {
            if (this.OdometerSensor is null || !this._isEnabled)
            {
                this.SlipInfo = SlipInfo.Unknown;
                return;
            }

            // The first message after a reset has no previous odometer reading to difference, so
            // it only stores the baseline and zeroes the estimator.
            if (this._resetOnNextUpdate)
            {
                this._resetOnNextUpdate = false;
                this._resetCounter++;
                this._lastErrors.Clear();
                this._timeElapsed = 0;
                this._lastOdometer = this.OdometerSensor.FromRaw(message.OdometerRaw);
                this._odometerVelocity = 0;
                this._accelerometerVelocity = 0;
                this._drift = 0;
                this._varianceSum = 0;
                this._varianceCount = 0;
                this._meanCount = 0;
                this._lastDirectionPoint = Point2D.Undefined;
                this._direction = Vector2D.Undefined;
                this.UpdateSlipInfo(message.TimestampMs);
                return;
            }

            var deltaTime = message.AccelerometerIntegralTime;
            this._timeElapsed += deltaTime;

            var odometer = this.OdometerSensor.FromRaw(message.OdometerRaw);
            // The time step is the accelerometer integration interval and must be positive. Speed
            // is last minus current reading over that step: 10.00 then 9.99 over 0.01 gives 1.0.
            this._odometerVelocity = (this._lastOdometer - odometer) / deltaTime;
            this._lastOdometer = odometer;

            TrolleyIMUDataPoint.ComputeCoordinateSystem(message.Yaw, message.Pitch, message.Roll, out var rpyX, out var rpyY, out var rpyZ);
            var invRotation = new CoordinateSystem3D(rpyY, rpyX, rpyZ).GetInverseRotation();
            // The accelerometer field is already an integrated increment (MotionDetector divides
            // it by the same interval to get m/s²), so only the gravity part, taken from the Z
            // axis rotated by the inverse attitude, is scaled by the step.
            var deltaSpeed = -message.AccelerationX - (invRotation * Vector3D.ZAxis * this.EarthAcceleration).Y * deltaTime;
            this._accelerometerVelocity += deltaSpeed;

            var residualSpeed = this._odometerVelocity - this._accelerometerVelocity;
            var residualSpeedMinusDrift = residualSpeed - this._drift * this._timeElapsed;
            // Stored as residual times step, so summing the buffer gives the unexplained distance.
            this._lastErrors.Add(residualSpeedMinusDrift * deltaTime);
            // More than ten variance samples are needed before testing. Example: a sum of 0.0044
            // over 12 samples gives variance 0.0004 and threshold 0.0144, so a residual above 0.12
            // triggers. A detected sample returns early and feeds neither variance nor drift.
            if (this._varianceCount > 10)
            {
                var sampleVariance = this._varianceSum / (this._varianceCount - 1);
                var threshold = (SigmaThreshold * SigmaThreshold) * sampleVariance;
                if (residualSpeedMinusDrift * residualSpeedMinusDrift > threshold)
                {
                    this.UpdateEstimatedSlip(SlipDetectionStatus.SlipDetected);
                    this.UpdateSlipInfo(message.TimestampMs);
                    return;
                }
            }

            // don't use variance while stopped ...
            if (this._odometerVelocity * this._odometerVelocity > 0.0)
            {
                // Squaring lets either direction of travel count; only an odometer speed of
                // exactly zero is left out.
                this._varianceCount++;
                this._varianceSum += residualSpeedMinusDrift * residualSpeedMinusDrift;
            }

            // For the first 1000 samples the drift is the running mean of residual over elapsed
            // time, and sample 1 sets it outright. After that each new value has weight 1/1001.
            this._meanCount++;
            if (this._meanCount <= 1000)
            {
                this._drift += (residualSpeed / this._timeElapsed - this._drift) / this._meanCount;
            }
            else
            {
                this._drift = (residualSpeed / this._timeElapsed + 1000 * this._drift) / (1000 + 1);
                if (this.CheckDirectionality())
                {
                    this.UpdateEstimatedSlip(SlipDetectionStatus.Warning);
                }
            }

            this.UpdateSlipInfo(message.TimestampMs);
        }

        public SlipInfo SlipInfo { get; private set; }

        /// <summary>
        /// Samples the point (elapsed time, drift) every 1000th message while odometer speed
        /// exceeds 0.1. The first sample stores a point, the second forms a direction, and later
        /// samples compare successive directions. At 100 s the allowed angle is 0.0001 / 6, about
        /// 1.7e-5. A warning returns before the point is replaced.
        /// </summary>
        private bool CheckDirectionality()
        {
            if (this._meanCount % 1000 != 0)
            {
                return false;
            }

            if (this._odometerVelocity <= 0.1)
            {
                return false;
            }

            if (!this._lastDirectionPoint.IsUndefined)
            {
                var newDirection = new Vector2D(this._lastDirectionPoint, new Point2D(this._timeElapsed, this._drift));
                if (!this._direction.IsUndefined)
                {
                    var innerAngle = this._direction.InnerAngle(newDirection);
                    if (innerAngle > 0.0001 / (0.06 * this._timeElapsed))
                    {
                        return true;
                    }
                }

                this._direction = newDirection;
            }

            this._lastDirectionPoint = new Point2D(this._timeElapsed, this._drift);
            return false;
        }

        /// <summary>
        /// Status only moves up the enum order, so a warning never overrides a detected slip.
        /// Clearing the buffer keeps the same errors from being counted twice.
        /// </summary>
        private void UpdateEstimatedSlip(SlipDetectionStatus newStatus)
        {
            this._estimatedSlip += Math.Abs(this._lastErrors.Sum());
            if (newStatus > this._status)
            {
                this._status = newStatus;
            }

            this._lastErrors.Clear();
        }

        /// <summary>
        /// Unknown becomes AllFine on the first publish after a reset; the reported drift is the
        /// accelerometer speed plus the modelled drift at the current time.
        /// </summary>
        private void UpdateSlipInfo(int timestampMs)
        {
            if (this._status == SlipDetectionStatus.Unknown)
            {
                this._status = SlipDetectionStatus.AllFine;
            }

            var drift = this._accelerometerVelocity + this._drift * this._timeElapsed;
            this.SlipInfo = new SlipInfo(
                this._status,
                timestampMs,
                this._resetCounter,
                this._estimatedSlip,
                this._odometerVelocity,
                drift);
        }
    }
}
