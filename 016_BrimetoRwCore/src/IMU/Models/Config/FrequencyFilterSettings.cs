/*
 * Holds the notch filter choice for motion detection and turns it into a configured
 * MotionDetector. The constructor normalizes every input: only a Notch type with two non-NaN
 * values is kept, and anything else becomes type None with NaN frequency and quality. None and
 * ForNotch both pass through these same rules. The properties are settable and the parameterless
 * constructor leaves zeros, so CreateMotionDetector checks the values again before it picks a
 * MotionDetector constructor. ImuBinaryFrequencyFilterConfigurationHeader reads and writes these
 * three values as a 17-byte block.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.IMU.MotionDetection;

namespace Brimeto.Rw.Core.IMU.Models.Config
{
    /// <summary>
    /// Settings for filtering the data being fed into the detector.
    ///
    /// Only digital notch filters can be configured.
    /// </summary>
    public class FrequencyFilterSettings
    {
        /// <summary>
        /// No filtering applied.
        /// </summary>
        public static readonly FrequencyFilterSettings None =
            new FrequencyFilterSettings(FilterType.None, 0, 0);

        /// <summary>
        /// Creates a notch filter settings block.
        /// </summary>
        public static FrequencyFilterSettings ForNotch(double filterFrequency, double quality)
            => new FrequencyFilterSettings(FilterType.Notch, filterFrequency, quality);

        /// <summary>
        /// Ctor for deserializer only.
        /// </summary>
        public FrequencyFilterSettings() { }

        /// <summary>
        /// Ctor.
        /// </summary>
        public FrequencyFilterSettings(
            FilterType type,
            double filterFrequency,
            double quality)
        {
            // Both values must be real numbers for the notch to be kept. For example, ForNotch(50,
            // double.NaN) produces a None instance rather than an error, while an infinite value
            // passes this test.
            if (type == FilterType.Notch && !double.IsNaN(filterFrequency) && !double.IsNaN(quality))
            {
                // Zero or negative values are rejected only on the notch path: ForNotch(0, 2)
                // throws, while ForNotch(50, 2) is kept.
                if (filterFrequency <= 0 || quality <= 0)
                {
                    throw new ArgumentOutOfRangeException();
                }

                Type = type;
                FilterFrequency = filterFrequency;
                Quality = quality;
            }
            else
            {
                // The None static is built with zeros and ends up here, so its frequency and
                // quality are NaN, not 0.
                Type = FilterType.None;
                FilterFrequency = double.NaN;
                Quality = double.NaN;
            }
        }

        /// <summary>
        /// Type of filter.
        /// </summary>
        public FilterType Type { get; set; }

        /// <summary>
        /// Filter frequency value (in Hz).
        /// </summary>
        public double FilterFrequency { get; set; }

        /// <summary>
        /// Quality factor.
        /// </summary>
        public double Quality { get; set; }

        #region Invoke Logic

        /// <summary>
        /// This function constructs and provides a full configured instance
        /// of a <see cref="MotionDetector"/>.
        /// </summary>
        /// <param name="imuFreqency">the IMU frequency (e.g. 200Hz or 400Hz)</param>
        /// <returns>a new instance of <see cref="MotionDetector"/></returns>
        public MotionDetector CreateMotionDetector(int imuFreqency)
        {
            // A deserialized or modified instance may hold Notch with NaN values, so any missing
            // value falls back to an unfiltered detector instead of passing this instance on.
            if ((Type == FilterType.None) ||
                double.IsNaN(FilterFrequency) ||
                double.IsNaN(Quality))
            {
                return new MotionDetector(imuFreqency);
            }

            return new MotionDetector(imuFreqency, this);
        }
        #endregion

        #region Basic stuff

        /// <summary>
        /// Human-readable representation.
        /// </summary>
        public override string ToString()
            => (Type == FilterType.None)
                ? "None"
                : string.Format(
                    NumberFormatInfo.InvariantInfo,
                    "Type-{0} {1}Hz q={2}",
                    Type, FilterFrequency, Quality);

        #endregion

        /// <summary>
        /// Types of digital filters that can be configured.
        /// </summary>
        public enum FilterType : byte
        {
            /// <summary>
            /// No filtering.
            /// </summary>
            None = 0,
            /// <summary>
            /// Notch (band) filter.
            /// </summary>
            Notch = 1,
        }
    }
}
