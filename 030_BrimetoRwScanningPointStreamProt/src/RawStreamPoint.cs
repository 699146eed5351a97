/*
 * Holds one point's distance, reflection, two angles and filter tag. Internal writers put one
 * field at a time into a byte array and each returns an offset. SizeInBytes 15 is the sum of the
 * field sizes: three 4-byte floats, a 2-byte ushort and a 1-byte tag.
 */
namespace Brimeto.Rw.Scanning.PointStreamProtocol
{
    /// <summary>
    /// represents a 3d point in the stream
    /// </summary>
    public readonly struct RawStreamPoint
    {
        public const int SizeInBytes = 15;

        public readonly float Distance;
        public readonly ushort Reflection;
        public readonly float VerAngle;
        public readonly float HorAngle;
        public readonly byte FilterTag;

        public RawStreamPoint(
            float distance,
            ushort reflection,
            float verAngle,
            float horAngle,
            byte filterTag = 0)
        {
            Distance = distance;
            Reflection = reflection;
            VerAngle = verAngle;
            HorAngle = horAngle;
            FilterTag = filterTag;
        }

        /// <summary>
        /// Delegates to ByteConverter.Write and passes its return value through.
        /// </summary>
        internal int WriteDistance(byte[] buffer, int offset)
        {
            return Rw.Core.Serialization.ByteConverter.Write(buffer, offset, Distance);
        }

        internal int WriteReflection(byte[] buffer, int offset)
        {
            return Rw.Core.Serialization.ByteConverter.Write(buffer, offset, Reflection);
        }

        internal int WriteVertAngle(byte[] buffer, int offset)
        {
            return Rw.Core.Serialization.ByteConverter.Write(buffer, offset, VerAngle);
        }

        internal int WriteHorAngle(byte[] buffer, int offset)
        {
            return Rw.Core.Serialization.ByteConverter.Write(buffer, offset, HorAngle);
        }

        internal int WriteFilterTags(byte[] buffer, int offset)
        {
            // Writes the tag byte and returns the offset after it; offset 30 returns 31.
            buffer[offset] = FilterTag;
            return offset + 1;
        }
    }
}
