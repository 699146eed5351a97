/*
 * Converts between an integer raw gauge reading and a gauge in meters with a linear model. The raw
 * value is divided by 1000, scaled by Factor and shifted by Offset, and ToRaw inverts that and
 * rounds to an integer. Both directions throw MissingMemberException while Offset or Factor is
 * NaN.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.Devices.Trolleys.Sensors
{
    /// <summary>
    /// Converts the raw sensor value in the desired gauge value.
    /// </summary>
    public class GaugeSensor : ISensor<int, double>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public GaugeSensor(double offset, double factor)
        {
            this.Offset = offset;
            this.Factor = factor;
        }

        /// <summary>
        /// Offset to the current gauge value in meter.
        /// </summary>
        public double Offset { get; set; }

        /// <summary>
        /// Factor applied to the value of the gauge sensor.
        /// </summary>
        public double Factor { get; set; }

        /// <summary>
        /// Converts the raw sensor value to the current gauge value in meter.
        /// </summary>
        public double FromRaw(int rawValue)
        {
            // A NaN Offset or Factor stops the conversion with an exception instead of letting NaN
            // reach the result.
            if (double.IsNaN(this.Offset) || double.IsNaN(this.Factor))
                throw new MissingMemberException();

            // Example: Offset 1.435, Factor 1.0 and raw 12 give 1.435 + 0.012 = 1.447 m.
            return this.Offset + (rawValue / 1000.0 * this.Factor);
        }

        /// <summary>
        /// Converts the current gauge in meter to the raw sensor value.
        /// </summary>
        public int ToRaw(double value)
        {
            if (double.IsNaN(this.Offset) || double.IsNaN(this.Factor))
                throw new MissingMemberException();

            // Inverse of FromRaw: 1.447 m with the same calibration gives (0.012 / 1.0) × 1000 =
            // 12. Math.Round sends halves to the nearest even integer.
            return (int)Math.Round((value - this.Offset) / this.Factor * 1000.0);
        }

        public override string ToString()
        {
            return string.Format(
                NumberFormatInfo.InvariantInfo, 
                "offset={0}, factor={1}", 
                this.Offset, 
                this.Factor);
        }
    }
}
