/*
 * Carries a FrequencyFilterSettings as a 17-byte block: the filter type byte at offset 0, then
 * frequency and quality as big-endian doubles at offsets 1 and 9, with no size after the tag.
 * Reading goes through the FrequencyFilterSettings constructor, so its normalization and range
 * checks apply to received data.
 */
using System;
using Brimeto.Rw.Core.IMU.BinaryHeaders;
using Brimeto.Rw.Core.IMU.Models.Config;
using Brimeto.Rw.Core.Serialization;

namespace Brimeto.Rw.Core.IMU.BinaryHeaders
{
    /// <summary>
    /// Header for configuring the digital filters.
    /// </summary>
    public class ImuBinaryFrequencyFilterConfigurationHeader : ImuBinaryHeaderBase
    {
        /// <summary>
        /// Size of the header.
        /// </summary>
        public const int Size = 1 + 8 + 8;

        /// <summary>
        /// Ctor for deserialization.
        /// </summary>
        /// <param name="buf">bytes provided</param>
        public ImuBinaryFrequencyFilterConfigurationHeader(byte[] buf) : base(Size, ImuBinaryHeaderPartId.FrequencyFilterConfiguration, buf, false)
        {
            // Any type byte other than Notch, for example 2, becomes None, and a notch with zero
            // or negative frequency or quality throws ArgumentOutOfRangeException here.
            FrequencyFilterSettings.FilterType type = (FrequencyFilterSettings.FilterType)buf[0];
            double frequency = BigEndian.Double64(buf, 1);
            double quality = BigEndian.Double64(buf, 9);

            Settings = new FrequencyFilterSettings(type, frequency, quality);
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        public ImuBinaryFrequencyFilterConfigurationHeader(FrequencyFilterSettings settings) : base(
            Size,
            ImuBinaryHeaderPartId.FrequencyFilterConfiguration,
            new byte[Size], false)
        {
            // A null argument is written as the None settings, whose frequency and quality are
            // NaN, so the device receives NaN doubles rather than zeros.
            if (settings == null)
            {
                FrequencyFilterSettings noneSettings = FrequencyFilterSettings.None;
                Buffer[0] = (byte)noneSettings.Type;
                BigEndian.WriteDouble64(Buffer, 1, noneSettings.FilterFrequency);
                BigEndian.WriteDouble64(Buffer, 9, noneSettings.Quality);

                Settings = noneSettings;
            }
            else
            {

                // The given settings are written without further checks, and the same instance is
                // kept in Settings.
                Buffer[0] = (byte)settings.Type;
                BigEndian.WriteDouble64(Buffer, 1, settings.FilterFrequency);
                BigEndian.WriteDouble64(Buffer, 9, settings.Quality);

                Settings = settings;
            }
        }

        /// <summary>
        /// The filter settings.
        /// </summary>
        public FrequencyFilterSettings Settings { get; }

        /// <inheritdoc />
        public override string ToString()
            => Settings.ToString();
    }
}
