/*
 * Exception for a rejected measurement, carrying a MeasurementErrorType that can combine flags
 * such as Angle and Distance, plus a numeric error that is NaN when none is given.
 */
#region

using System;

#endregion

namespace Brimeto.Rw.Core.Devices.Profilers
{
    /// <summary>
    ///     Measurement error exception.
    /// </summary>
    public class MeasurementErrorException : Exception
    {
        /// <summary>
        /// Chains to the two-argument constructor with Error set to NaN.
        /// </summary>
        public MeasurementErrorException(MeasurementErrorType type)
            : this(type, Double.NaN)
        { }

        public MeasurementErrorException(MeasurementErrorType type, double error)
        {
            Type = type;
            Error = error;
        }

        /// <summary>
        ///     Gets the error.
        /// </summary>
        /// <value>
        ///     The error.
        /// </value>
        public double Error { get; protected set; }

        /// <summary>
        /// True exactly when Error is NaN, as after the one-argument constructor.
        /// </summary>
        public bool IsErrorNaN => double.IsNaN(Error);

        /// <summary>
        ///     Gets the type of the measurement error.
        /// </summary>
        /// <value>
        ///     The type.
        /// </value>
        public MeasurementErrorType Type { get; protected set; }
    }
}
