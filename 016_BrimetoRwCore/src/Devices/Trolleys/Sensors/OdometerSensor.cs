/*
 * Converts an integer tick count to a distance in meters as ticks × Factor / TPM and converts a
 * distance back to the nearest tick count. Both directions throw MissingMemberException while TPM
 * or Factor is NaN.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.Devices.Trolleys.Sensors
{
    /// <summary>
    /// Converts the raw sensor value into the desired odometer value in meter.
    /// </summary>
    public class OdometerSensor : ISensor<int, double>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OdometerSensor(double tpm, double factor)
        {
            this.TPM = tpm;
            this.Factor = factor;
        }

        /// <summary>
        /// TPM
        /// </summary>
        public double TPM { get; set; }

        /// <summary>
        /// Factor applied to the value of the odometer sensor.
        /// </summary>
        public double Factor { get; set; }

        /// <summary>
        /// Converts the raw sensor value into the odometer value in meter.
        /// </summary>
        public double FromRaw(int rawValue)
        {
            if (double.IsNaN(this.Factor) || double.IsNaN(this.TPM))
                throw new MissingMemberException();

            // Example: TPM 1000, Factor 1.0 and 2500 ticks give 2.5 m. A negative tick count gives
            // a negative distance.
            return this.Factor / this.TPM * rawValue;
        }

        /// <summary>
        /// Converts the odometer value in meter into the related sensor value.
        /// </summary>
        public int ToRaw(double value)
        {
            if (double.IsNaN(this.Factor) || double.IsNaN(this.TPM))
                throw new MissingMemberException();

            // Inverse of FromRaw: 2.5 m with the same values gives 2.5 / 0.001 = 2500 ticks.
            // Math.Round sends halves to the nearest even integer.
            return (int)Math.Round(value / (this.Factor / this.TPM));
        }

        public override string ToString()
        {
            return string.Format(NumberFormatInfo.InvariantInfo,
                "{0} ticks per meter, factor={1}",
                TPM,
                Factor);
        }
    }
}
