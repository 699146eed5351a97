/*
 * Builds a scan-line message made of five separately Snappy-compressed sections. EncodeRawData
 * first splits the points into pooled column buffers. Each column is then compressed straight into
 * a new output array just past a 7-byte gap, and the gap is filled with the section header once
 * the compressed length is known. The output array is sized for the worst case. The real total
 * length is patched into bytes 8 to 11, the pooled buffers are returned, and the message is handed
 * back as a span, optionally over an array trimmed to size.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using Brimeto.Rw.Scanning.PointStreamProtocol.Internal;
using Brimeto.Rw.Scanning.PointStreamProtocol.Snappy;

namespace Brimeto.Rw.Scanning.PointStreamProtocol.Encoder
{
    /// <summary>
    ///
    /// ## Cumulative algorithm ##
    /// 
    /// This encoder writes five Snappy-compressed sections: distances, intensities and filter tags
    /// are encoded as absolute values, vertical and horizontal angles are encoded cumulatively as
    /// float differences to the running sum of the previously encoded angles.
    /// </summary>
    public static class SnappyCumulativeEncoder
    {
        private static readonly SnappyCodec Snappy = new SnappyCodec();

        public static ReadOnlySpan<byte> Encode(
            PointStreamScanLineHeader header,
            IReadOnlyList<RawStreamPoint> points,
            bool truncate = false)
        {
            // Messages that carry a note are refused, because no note bytes are written.
            if (header.NoteSize != 0)
            {
                throw new NotSupportedException();
            }

            var numPoints = header.NbPoints;
            // A line with no points is rejected along with a null list or a count that differs
            // from the header.
            if (numPoints <= 0 || points == null || points.Count != numPoints)
            {
                throw new ArgumentException(header.ToString());
            }

            var szRawD = numPoints * 4;
            var szRawI = numPoints * 2;
            // Rent may return larger arrays. Only the first szRaw bytes of each are filled and
            // compressed, because Compress receives explicit lengths.
            var rawD = ArrayPool<byte>.Shared.Rent(szRawD);
            var rawI = ArrayPool<byte>.Shared.Rent(szRawI);
            var rawV = ArrayPool<byte>.Shared.Rent(szRawD);
            var rawH = ArrayPool<byte>.Shared.Rent(szRawD);
            var rawT = ArrayPool<byte>.Shared.Rent(numPoints);

            EncodeRawData(points, rawD, rawI, rawV, rawH, rawT);
            var szCompressD = Snappy.GetMaxCompressedLength(szRawD);
            var szCompressI = Snappy.GetMaxCompressedLength(szRawI);
            var szCompressT = Snappy.GetMaxCompressedLength(numPoints);

            // The worst case is the header, five 7-byte section headers and Snappy's maximum
            // output per column. The distance bound is reused for both angle columns because they
            // also take 4 bytes per point.
            var buffer = new byte[header.HeaderSize + PointStreamScanLineSection.SizeInBytes + szCompressD + PointStreamScanLineSection.SizeInBytes + szCompressI + PointStreamScanLineSection.SizeInBytes + szCompressD + PointStreamScanLineSection.SizeInBytes + szCompressD + PointStreamScanLineSection.SizeInBytes + szCompressT];
            var offset = header.Write(buffer, 0);
            // The payload goes to offset + 7, and the header is written afterward at offset with
            // the actual compressed length.
            var lengthD = Snappy.Compress(rawD, 0, szRawD, buffer, offset + PointStreamScanLineSection.SizeInBytes);
            PointStreamScanLineSection.WriteSectionHeader(
                buffer,
                offset,
                PointStreamDataNature.DistanceFloat,
                PointStreamDataCompression.Snappy,
                PointStreamDataStrategy.Absolute,
                lengthD);

            // The cursor skips the header and the compressed payload to reach the start of the
            // next section.
            offset += PointStreamScanLineSection.SizeInBytes + lengthD;
            var lengthI = Snappy.Compress(rawI, 0, szRawI, buffer, offset + PointStreamScanLineSection.SizeInBytes);
            PointStreamScanLineSection.WriteSectionHeader(
                buffer,
                offset,
                PointStreamDataNature.IntensityUshort,
                PointStreamDataCompression.Snappy,
                PointStreamDataStrategy.Absolute,
                lengthI);

            offset += PointStreamScanLineSection.SizeInBytes + lengthI;
            var lengthV = Snappy.Compress(rawV, 0, szRawD, buffer, offset + PointStreamScanLineSection.SizeInBytes);
            PointStreamScanLineSection.WriteSectionHeader(
                buffer,
                offset,
                PointStreamDataNature.VerticalAngleFloat,
                PointStreamDataCompression.Snappy,
                PointStreamDataStrategy.Cumulative,
                lengthV);

            offset += PointStreamScanLineSection.SizeInBytes + lengthV;
            var lengthH = Snappy.Compress(rawH, 0, szRawD, buffer, offset + PointStreamScanLineSection.SizeInBytes);
            PointStreamScanLineSection.WriteSectionHeader(
                buffer,
                offset,
                PointStreamDataNature.HorizontalAngleFloat,
                PointStreamDataCompression.Snappy,
                PointStreamDataStrategy.Cumulative,
                lengthH);

            offset += PointStreamScanLineSection.SizeInBytes + lengthH;
            var lengthT = Snappy.Compress(rawT, 0, numPoints, buffer, offset + PointStreamScanLineSection.SizeInBytes);
            PointStreamScanLineSection.WriteSectionHeader(
                buffer,
                offset,
                PointStreamDataNature.FilterTag,
                PointStreamDataCompression.Snappy,
                PointStreamDataStrategy.Absolute,
                lengthT);

            offset += PointStreamScanLineSection.SizeInBytes + lengthT;
            // The total length is stored at bytes 8 to 11 in the machine's byte order, as
            // BitConverter produces it.
            Array.Copy(BitConverter.GetBytes(offset), 0, buffer, 8, 4);

            ArrayPool<byte>.Shared.Return(rawD);
            ArrayPool<byte>.Shared.Return(rawI);
            ArrayPool<byte>.Shared.Return(rawV);
            ArrayPool<byte>.Shared.Return(rawH);
            ArrayPool<byte>.Shared.Return(rawT);

            // Without truncation the span covers the first offset bytes of the oversized array.
            // With truncation the array itself is trimmed to that length, and the span's content
            // is the same either way.
            if (truncate)
            {
                Array.Resize(ref buffer, offset);
            }

            return new ReadOnlySpan<byte>(buffer, 0, offset);
        }

        private static void EncodeRawData(
            IReadOnlyList<RawStreamPoint> points,
            byte[] rawD,
            byte[] rawI,
            byte[] rawV,
            byte[] rawH,
            byte[] rawT)
        {
            var cnt = points.Count;
            // The sums run in double and add the float deltas exactly as they were stored. Summing
            // the stored floats in order therefore lands near each original angle, and rounding
            // errors do not pile up from point to point.
            var saccHa = 0d; // sum of cumulative angles
            var saccVa = 0d;
            for (var i = 0; i < cnt; i++)
            {
                var p = points[i];
                var d = p.Distance;
                var r = p.Reflection;
                // Worked example: vertical angles 0.1 then 0.3 store about 0.1f and then about
                // 0.2f. The second delta is taken against the stored 0.1f, not against the exact
                // 0.1.
                var v = (float)(p.VerAngle - saccVa);
                var h = (float)(p.HorAngle - saccHa);
                saccVa += v;
                saccHa += h;

                // BitConverter produces bytes in the machine's byte order. The distance and both
                // angles take 4 bytes each, and the reflection takes 2.
                Array.Copy(BitConverter.GetBytes(d), 0, rawD, i * 4, 4); // 4 bytes
                Array.Copy(BitConverter.GetBytes(r), 0, rawI, i * 2, 2); // 2 bytes
                Array.Copy(BitConverter.GetBytes(v), 0, rawV, i * 4, 4); // 4 bytes
                Array.Copy(BitConverter.GetBytes(h), 0, rawH, i * 4, 4); // 4 bytes
                rawT[i] = p.FilterTag; // 1 byte
            }
        }
    }
}
