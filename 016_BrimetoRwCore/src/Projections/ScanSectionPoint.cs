/*
 * Stores one scan point relative to a track as three floats (lateral, height, chainage delta) and
 * a 16-bit reflection value, 14 bytes in all. Write emits the fields through BinaryWriter in field
 * order. Read fills exactly SizeInBytes from the stream and decodes the fields through
 * ByteConverter in the same order, so both orders must be kept in step. Equality and hashing
 * compare all four fields.
 */
using System;
using System.Globalization;
using System.IO;
using Brimeto.Rw.Core.Serialization;

namespace Brimeto.Rw.Core.Projections
{
    /// <summary>
    /// Represents a scan cloud point with respect to a given track with lateral and height offset, delta chainage value and semantic reflection data
    /// </summary>
    public readonly struct ScanSectionPoint : IEquatable<ScanSectionPoint>
    {
        /// <summary>
        /// Each Read call returns the index just past the field it consumed, which threads the
        /// offset through the four fields in the order Write uses.
        /// </summary>
        private ScanSectionPoint(byte[] buffer)
        {
            int index = 0;
            index = ByteConverter.Read(buffer, index, out Lateral);
            index = ByteConverter.Read(buffer, index, out Height);
            index = ByteConverter.Read(buffer, index, out DeltaChainage);
            index = ByteConverter.Read(buffer, index, out Reflection16);
        }

        public ScanSectionPoint(float lateral, float height, float deltaChainage, ushort reflection)
        {
            Lateral = lateral;
            Height = height;
            DeltaChainage = deltaChainage;
            Reflection16 = reflection;
        }

        /// <summary>
        /// Three 4-byte floats and one 2-byte ushort: 14 bytes per point.
        /// </summary>
        public const int SizeInBytes = 4 * 3 + 2;

        public readonly float Lateral;

        public readonly float Height;

        public readonly float DeltaChainage;

        public readonly ushort Reflection16;

        /// <summary>
        /// Keeps only the high byte of the 16-bit value; for example 0x1234 gives 0x12.
        /// </summary>
        public byte Reflection => (byte)(this.Reflection16 >> 8);

        public override string ToString()
        {
            return string.Format(NumberFormatInfo.InvariantInfo, "> {0,6:F3}m, ^ {1,6:F3}m, ds={2,6:F3}m", Lateral, Height, DeltaChainage);
        }

        public bool Equals(ScanSectionPoint other)
        {
            // float.Equals treats NaN as equal to NaN, unlike ==, so two points holding NaN
            // compare equal and share a hash code.
            return Lateral.Equals(other.Lateral) && Height.Equals(other.Height) && DeltaChainage.Equals(other.DeltaChainage) && Reflection16.Equals(other.Reflection16);
        }

        public override bool Equals(object obj)
        {
            switch (obj)
            {
                case ScanSectionPoint pt:
                    return Equals(pt);
                default:
                    return false;
            }
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 and XOR-ing mixes the four field hashes; unchecked lets the
                // multiplication wrap around without throwing.
                int hashCode = Lateral.GetHashCode();
                hashCode = (hashCode * 397) ^ Height.GetHashCode();
                hashCode = (hashCode * 397) ^ DeltaChainage.GetHashCode();
                hashCode = (hashCode * 397) ^ Reflection16.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// The order must stay lateral, height, delta chainage, reflection so that Read decodes the
        /// same layout.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(Lateral);
            writer.Write(Height);
            writer.Write(DeltaChainage);
            writer.Write(Reflection16);
        }

        public static ScanSectionPoint Read(Stream stream)
        {
            var buffer = new byte[SizeInBytes];
            // Reads exactly one record's worth of bytes before decoding.
            StreamExtensions.ReadFully(stream, buffer, 0, SizeInBytes);
            return new ScanSectionPoint(buffer);
        }
    }
}
