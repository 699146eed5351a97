/*
 * Encodes the alignment position as a 20-byte block: latitude and longitude as big-endian 64-bit
 * raw values at offsets 0 and 8, and height as a 32-bit raw value at 16. No size is written after
 * the tag, so GetBytes returns 24 bytes. One constructor decodes a received block through
 * Lci100N.FromRaw, and the other encodes the caller's values through Lci100N.ToRaw.
 */
using System;
using System.Linq;
using Brimeto.Rw.Core.Serialization;

namespace Brimeto.Rw.Core.IMU.BinaryHeaders
{
    /// <summary>
    /// Configuration message header.
    /// </summary>
    public class ImuBinaryConfigMsgHeader : ImuBinaryHeaderBase
    {
        /// <summary>
        /// Size of the header.
        /// </summary>
        public const int Size = 8 * 2 + 4;

        /// <summary>
        /// Geo-location for the IMU alignment.
        /// </summary>
        public GeoLocation Location { get; }

        /// <summary>
        /// Height for the IMU alignment.
        /// </summary>
        public double Height { get; }

        /// <summary>
        /// CTOR for deserialization.
        /// </summary>
        /// <param name="buf">bytes provided</param>
        public ImuBinaryConfigMsgHeader(byte[] buf) : base(Size,
            ImuBinaryHeaderPartId.ConfigMsg,
            buf,
            false)
        {
            if (buf == null)
            {
                throw new ArgumentNullException();
            }

            if (buf.Length != Size)
            {
                throw new ArgumentException("bad buffer size " + buf.Length);
            }

            Array.Copy(buf, Buffer, Size);

            // read the data from the buffer with big endian
            long latitude = BigEndian.Int64(buf, 0);
            // These reads use the same offsets as the writing constructor, and the raw integers
            // are converted back by Lci100N.FromRaw.
            long longitue = BigEndian.Int64(buf, 8);
            int height = BigEndian.Int32(buf, 16);

            Location = new GeoLocation(
                Lci100N.FromRaw.Wgs84AngleRad(latitude),
                Lci100N.FromRaw.Wgs84AngleRad(longitue)
                );
            Height = Lci100N.FromRaw.HeightMeter(height);
        }

        /// <summary>
        /// CTOR.
        /// </summary>
        public ImuBinaryConfigMsgHeader(
            double latitude,
            double longitude,
            double height) : base(Size,
            ImuBinaryHeaderPartId.ConfigMsg,
            new byte[Size], false)
        {
            // Latitude and longitude go through the same conversion method, so their raw values
            // share one scale.
            BigEndian.WriteInt64(Buffer, 0, Lci100N.ToRaw.AlignmentWgs84(latitude));
            BigEndian.WriteInt64(Buffer, 8, Lci100N.ToRaw.AlignmentWgs84(longitude));
            BigEndian.WriteInt32(Buffer, 16, Lci100N.ToRaw.AlignmentHeight(height));

            // Location and Height keep the caller's doubles as given, rather than values decoded
            // from the raw integers written above.
            Location = new GeoLocation(latitude, longitude);
            Height = height;
        }
    }
}
