/*
 * Holds the odometer calibration as ticks per meter and a scale factor; it can be copied from an
 * existing OdometerSensor and can build a new one. IsValid accepts any finite nonzero value for
 * both, so negative numbers pass while NaN, infinity and zero fail. The two-value constructor and
 * the setters store anything, so validity is enforced only when reading from a sensor or when
 * CreateSensor is called. Equality compares both values exactly.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;
using Brimeto.Rw.Core.Devices.Trolleys.Sensors;

namespace Brimeto.Rw.Core.IMU.Models.Config
{
    /// <summary>
    /// Odometer settings.
    /// </summary>
    public sealed class OdometerSettings : IEquatable<OdometerSettings>
    {
        /// <summary>
        /// Ctor.
        /// </summary>
        public OdometerSettings()
        {
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="ticksPerMeter">ticks per meter</param>
        /// <param name="scale">scale</param>
        public OdometerSettings(
            double ticksPerMeter,
            double scale)
        {
            // No validation happens here, so an instance like (0, 1) can exist, and calling
            // CreateSensor on it throws InvalidOperationException.
            TicksPerMeter = ticksPerMeter;
            Scale = scale;
        }

        /// <summary>
        /// Ctor from an existing sensor.
        /// </summary>
        /// <param name="sensor">the sensor</param>
        public OdometerSettings(OdometerSensor sensor)
        {
            if (sensor == null)
            {
                throw new ArgumentNullException();
            }

            // Values are copied first and then checked with IsValid, so a sensor with TPM 0 or a
            // NaN Factor throws ArgumentOutOfRangeException.
            TicksPerMeter = sensor.TPM;
            Scale = sensor.Factor;

            if (!IsValid())
            {
                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Tick count per meter.
        /// </summary>
        public double TicksPerMeter { get; set; }

        /// <summary>
        /// IMU to wheel scale factor.
        /// </summary>
        public double Scale { get; set; }

        /// <summary>
        /// <c>true</c> for valid data.
        /// </summary>
        public bool IsValid()
            => !double.IsNaN(TicksPerMeter) && !double.IsInfinity(TicksPerMeter) &&
               !TicksPerMeter.Equals(0.0) &&
               !double.IsNaN(Scale) && !double.IsInfinity(Scale) &&
               !Scale.Equals(0.0);

        /// <summary>
        /// Creates a sensor.
        /// </summary>
        /// <returns> a new instance of the sensor.</returns>
        public OdometerSensor CreateSensor()
        {
            // The check is repeated here because the values may have been set after construction.
            if (!IsValid())
            {
                throw new InvalidOperationException("invalid values: " + this);
            }

            return new OdometerSensor(TicksPerMeter, Scale);
        }

        #region Equality and the like

        /// <inheritdoc />
        public override bool Equals(object obj) => Equals(obj as OdometerSettings);

        /// <inheritdoc />
        public bool Equals(OdometerSettings other)
        {
            if (other == null)
            {
                return false;
            }

            // The same reference is a shortcut; otherwise both values must be exactly equal, with
            // no tolerance.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return TicksPerMeter.Equals(other.TicksPerMeter) && Scale.Equals(other.Scale);
        }

        /// <inheritdoc />
        public override int GetHashCode() => TicksPerMeter.GetHashCode() * 397 ^ Scale.GetHashCode();

        /// <inheritdoc />
        public override string ToString()
            => string.Format(NumberFormatInfo.InvariantInfo, "{0} ticks per meter, scale={1}", TicksPerMeter, Scale);

        #endregion
    }
}
