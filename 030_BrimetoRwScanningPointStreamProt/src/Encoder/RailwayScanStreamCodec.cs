/*
 * Encodes a line of points as a single Snappy-compressed section of lossy deltas, and decodes such
 * a section back into points. Encode writes the scan-line header, then packs five columns one
 * after another into a pooled scratch buffer: int distance deltas, int vertical-angle deltas, int
 * horizontal-angle deltas, short reflection deltas and filter-tag bytes. It compresses that buffer
 * into the output after a reserved 7-byte section header and finally patches the total message
 * size into the header at byte 8. Each delta is taken against the value the decoder will rebuild,
 * not against the true previous value, so rounding errors stay bounded per point instead of
 * accumulating. EnumerateRawData reverses these steps lazily.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Scanning.PointStreamProtocol.Decoder;
using Brimeto.Rw.Scanning.PointStreamProtocol.Internal;
using Brimeto.Rw.Scanning.PointStreamProtocol.Snappy;

namespace Brimeto.Rw.Scanning.PointStreamProtocol.Encoder
{
    /// <summary>
    /// ## New algorithm ##
    ///
    /// This encoder is "lossy": not all distance values and angles are encoded perfectly.
    /// 
    /// This Encoder and its corresponding Decoder are provided to shrink the raw scan data (D,V,H,R,T),
    /// new size to be
    /// 
    ///    (header size) + (number of points) x 15 + (compression overhead)
    /// 
    /// The idea is to encode not the raw distance D, but B = D - (D of the previous point in the snake),
    /// divided by a constant quotient E (DistancePrecision) and rounded to an int written as 4 bytes.
    /// The vertical and horizontal angles are encoded the same way with AnglePrecision.
    /// Points side by side will more likely get the same binary footprint in the byte array, thus
    /// improving the compression.
    /// 
    /// Reflections are encoded as 16-bit deltas without their lower 4 bits, filter tags as raw bytes.
    /// 
    /// All five sub-sections are compressed together through Snappy into a single section.
    /// </summary>
    public sealed class RailwayScanStreamCodec : PointStreamDecoderBase
    {
        /// <summary>
        /// A single codec instance is shared by every encode and decode call of this class.
        /// </summary>
        private static readonly SnappyCodec Snappy = new SnappyCodec();

        /// <summary>
        /// One encoded unit is 0.1 mm. An int delta can therefore span roughly ±214 km before it
        /// leaves the int range.
        /// </summary>
        public const float DistancePrecision = 1e-4f; // in meters
        public const float AnglePrecision = 8.73e-6f; // in radians, = 0.5 millidegree

        /// <summary>
        /// Encodes a distance and updates the previous value
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static int EncodeLossyDistance(float meters, ref float previous)
        {
            // Worked example: meters 1.23456 with previous 1.2 gives 0.03456 / 1e-4 = 345.6, which
            // rounds to 346. Previous then becomes 1.2 + 0.0346 = 1.2346, exactly the value the
            // decoder will hold, because it adds the same product.
            var vMilli = (int)Math.Round((meters - previous) / DistancePrecision);
            previous += DecodeLossyDistanceDelta(vMilli);
            return vMilli; // 4 bytes
        }

        /// <summary>
        /// Decodes a distance value
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static float DecodeLossyDistanceDelta(int encoded)
        {
            return encoded * DistancePrecision;
        }

        /// <summary>
        /// Encodes an angle and updates the previous value
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static int EncodeLossyAngle(float rad, ref float previous)
        {
            // Worked example: rad 0.001 with previous 0 gives 0.001 / 8.73e-6 ≈ 114.5, which
            // rounds to 115. Previous becomes 115 × 8.73e-6 ≈ 0.00100395, and that becomes the
            // base for the next point.
            var vMilli = (int)Math.Round((rad - previous) / AnglePrecision);
            previous += DecodeLossyAngleDelta(vMilli);
            return vMilli; // 4 bytes
        }

        /// <summary>
        /// Decodes an angle.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static float DecodeLossyAngleDelta(int encoded)
        {
            return encoded * AnglePrecision;
        }

        /// <summary>
        /// Encodes the difference with the previous reflection, dropping its lower 4 bits.
        /// </summary>
        internal static short EncodeReflection(ushort v, ushort previous)
        {
            // The subtraction happens in int, and >> floors toward negative infinity, so the
            // result always lies between -4095 and 4095 and fits a short. For example, 1000 - 0
            // gives 62, and -5 gives -1.
            return (short)((v - previous) >> 4);
        }

        /// <summary>
        /// Decodes a reflection delta (scaled back by 16) and adds it to the previous value.
        /// </summary>
        internal static ushort DecodeReflection(short encoded, ushort previous)
        {
            // The running value starts at 0 and moves only in steps of 16. As a result, every
            // decoded reflection equals the true value with its lower 4 bits cleared. For example,
            // 1000 decodes as 992, and a following 1000 encodes as 0 and stays 992.
            var delta = encoded << 4;
            return (ushort)(previous + delta);
        }

        /// <summary>
        /// GetRequiredBufferSize calculates how big the output buffer needs to be in order to
        /// encode the specified number of points.
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        public static int GetRequiredBufferSize(PointStreamScanLineHeader header)
        {
            // The result adds a 7-byte section header and Snappy's worst-case output for 15 raw
            // bytes per point. For example, 100 points give 1500 raw bytes before compression.
            var rawDataSize = header.NbPoints * 15; // {int + ushort + int + int + byte} = {4 + 2 + 4 + 4 + 1} = 15

            // big enough to hold the base message...
            var baseBuffer = header.HeaderSize;

            // ...and some space for headers and compression
            return baseBuffer + PointStreamScanLineSection.SizeInBytes + Snappy.GetMaxCompressedLength(rawDataSize);
        }

        /// <summary>
        /// Compresses data for a sequence of snakes into a single message.
        /// </summary>
        /// <param name="header">scan stream header info</param>
        /// <param name="points">points list</param>
        /// <param name="buffer">buffer where to write encoded data (must be big enough - see GetRequiredBufferSize())</param>
        /// <returns>The number of bytes written.</returns>
        public static int Encode(PointStreamScanLineHeader header, ReadOnlySpan<RawStreamPoint> points, byte[] buffer)
        {
            // A null buffer is rejected before anything is written.
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            // The header's point count must equal the span length, because the header is written
            // as-is and the decoder trusts NbPoints.
            if (header.NbPoints != points.Length)
            {
                throw new ArgumentException(header.ToString());
            }

            var index = 0;

            // write the scan line header
            index = header.Write(buffer, index);

            // write the scan line data
            index = Encode(points, buffer, index);

            // write the scan line total size as defined in the header
            ByteConverter.Write(buffer, 8, index);

            // The returned count is the same total that was just patched into the header at byte
            // 8.
            return index;
        }

        private static int Encode(ReadOnlySpan<RawStreamPoint> points, byte[] buffer, int offset)
        {
            // The column layout is 4 + 4 + 4 + 2 + 1 = 15 bytes per point. Rent may hand back a
            // larger array, but only the first size bytes are ever written or compressed.
            var size = points.Length * 15;

            // claim for data mutations
            var raw = ArrayPool<byte>.Shared.Rent(size);
            // writePos is the write cursor in the scratch buffer. After the five columns it equals size.
            var writePos = 0;

            // encode 1st section as a list of 32-bit distances
            writePos = EncodeDistances(raw, writePos, points);

            // encode 2nd section as a list of 32-bit vertical angles
            writePos = EncodeAngles(raw, writePos, points, s => s.VerAngle);

            // encode 3rd section as a list of 32-bit horizontal angles
            writePos = EncodeAngles(raw, writePos, points, s => s.HorAngle);

            // encode 4th section as a list of 16-bit reflections
            writePos = EncodeReflections(raw, writePos, points);

            // encode 5th section as a list of 8-bit filter tags
            foreach (var s in points)
            {
                // Filter tags are copied as they are, one byte per point, with no delta coding.
                raw[writePos++] = s.FilterTag;
            }

            // compress section 1-5 through snappy (note: must be a lightning-fast algorithm)
            var catalogOffset = offset;

            // reserve 7 bytes for the section header
            offset += PointStreamScanLineSection.SizeInBytes;

            // Compression writes straight into the output just past the reserved header and
            // returns the compressed byte count. The caller's buffer must have the room computed
            // by GetRequiredBufferSize.
            var length = Snappy.Compress(raw, 0, size, buffer, offset);

            // end compression
            ArrayPool<byte>.Shared.Return(raw);

            // build the section header
            offset = PointStreamScanLineSection.WriteSectionHeader(
                buffer,
                catalogOffset,
                PointStreamDataNature.RailwayFullDataLossy,
                PointStreamDataCompression.Snappy,
                PointStreamDataStrategy.Cumulative,
                length);

            // WriteSectionHeader returns catalogOffset + 7, so adding the compressed length yields
            // the index just past the section.
            return offset + length;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int EncodeDistances(
            byte[] buffer,
            int offset,
            ReadOnlySpan<RawStreamPoint> points)
        {
            // The running value starts at 0, so the first delta is the whole first distance.
            var d = 0f;
            foreach (var s in points)
            {
                // d is updated to the decoder's reconstruction, not to s.Distance, and that keeps
                // the next delta consistent with decoding.
                var v = EncodeLossyDistance(s.Distance, ref d);
                offset = ByteConverter.Write(buffer, offset, v);
            }

            return offset;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int EncodeAngles(
            byte[] buffer,
            int offset,
            ReadOnlySpan<RawStreamPoint> points,
            Func<RawStreamPoint, float> selector)
        {
            // The selector picks which angle column is encoded. a restarts at 0 on every call, so
            // the vertical and horizontal columns are independent delta chains.
            var a = 0f;
            foreach (var p in points)
            {
                var v = EncodeLossyAngle(selector(p), ref a);
                offset = ByteConverter.Write(buffer, offset, v);
            }

            return offset;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int EncodeReflections(
            byte[] buffer,
            int offset,
            ReadOnlySpan<RawStreamPoint> points)
        {
            // r follows the decoded value rather than the raw one, so the encoder's base always
            // matches the decoder's running reflection.
            ushort r = 0;
            foreach (var s in points)
            {
                var v = s.Reflection;
                var encoded = EncodeReflection(v, r);
                offset = ByteConverter.Write(buffer, offset, encoded);
                r = DecodeReflection(encoded, r);
            }

            return offset;
        }

        /// <summary>
        /// Only a line made of exactly one section with nature RailwayFullDataLossy, Snappy
        /// compression and Cumulative strategy is accepted. Null or any other count returns false.
        /// </summary>
        internal static bool CanHandle(PointStreamScanLineSection[] sections)
        {
            if (sections == null)
            {
                return false;
            }

            if (sections.Length != 1)
            {
                return false;
            }

            var section = sections[0];
            return section.Nature == PointStreamDataNature.RailwayFullDataLossy
                && section.Compression == PointStreamDataCompression.Snappy
                && section.Strategy == PointStreamDataStrategy.Cumulative;
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the first MoveNext, not even the IsEmpty
        /// check. Exceptions surface during enumeration, not at the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override IEnumerable<RawStreamPoint> EnumerateRawData(PointStreamScanLine line)
        {
            if (line.IsEmpty)
            {
                throw new ArgumentException(string.Empty);
            }

            var header = line.Header;
            // Single throws when the line holds no section or more than one.
            var section = PointStreamScanLine.EnumerateSections(line.Buffer, line.Header).Single(); // only 1
            var compressed = section.Buffer;
            // The uncompressed length is read from the Snappy preamble without decompressing
            // anything.
            var length = Snappy.GetUncompressedLength(compressed);

            var numPoints = header.NbPoints;
            // The decompressed size must be exactly 15 bytes per point. For example, 10 points
            // require 150 bytes, and any other size throws before a buffer is rented.
            if (numPoints < 0 || length != (long)numPoints * 15)
            {
                throw new InvalidDataException(
                    $"cannot decode {numPoints} points from {length} bytes");
            }

            // claim for byte decoding
            var uncompressed = ArrayPool<byte>.Shared.Rent(length);

            // The finally block returns the pooled buffer when the loop finishes or when the
            // caller disposes the enumerator early, for example by breaking out of a foreach.
            try
            { 
                // decompress the snappy sections (snake header is not compressed)
                Snappy.Uncompress(compressed, uncompressed);

                // offsets in the byte buffers
                var offsetDi = 0;
                // The column starts follow the encoder's order. For 10 points they are distance 0,
                // vertical 40, horizontal 80, reflection 120 and filter tags 140, ending at 150.
                var offsetVa = numPoints * 4;
                var offsetHa = numPoints * 4 + offsetVa;
                var offsetRe = numPoints * 4 + offsetHa;
                var offsetFi = numPoints * 2 + offsetRe;
                var distance = 0f;
                var va = 0f;
                var ha = 0f;
                ushort reflection = 0;

                for (var i = 0; i < numPoints; i++)
                {
                    // Each running sum repeats the encoder's own float additions, so it reproduces
                    // exactly the previous value that was used when encoding.
                    distance += DecodeLossyDistanceDelta(BitConverter.ToInt32(uncompressed, offsetDi));
                    va += DecodeLossyAngleDelta(BitConverter.ToInt32(uncompressed, offsetVa));
                    ha += DecodeLossyAngleDelta(BitConverter.ToInt32(uncompressed, offsetHa));
                    reflection = DecodeReflection(BitConverter.ToInt16(uncompressed, offsetRe), reflection);
                    var filterTag = uncompressed[offsetFi];

                    // yield the decoded point
                    yield return new RawStreamPoint(
                        distance,
                        reflection,
                        va,
                        ha,
                        filterTag);

                    // prepare for the next point
                    offsetDi += 4;
                    // Each cursor advances by its column's element width, so all five stay on the
                    // same point index.
                    offsetVa += 4;
                    offsetHa += 4;
                    offsetRe += 2;
                    offsetFi += 1;
                }
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(uncompressed);
            }
        }
    }
}
