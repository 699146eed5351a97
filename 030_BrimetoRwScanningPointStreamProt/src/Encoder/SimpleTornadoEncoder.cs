/*
 * Writes a line of points as an uncompressed message: a fixed header followed by five sections for
 * distance, reflection, vertical angle, horizontal angle and filter tag. Each section opens with a
 * 7-byte section header whose compression and strategy bytes are zero. ToBytes allocates an array
 * sized by CalculateFullMessageSizeWithoutCompression and hands it to Write. Write checks that the
 * message fits, writes the header, then writes each column point by point through a writer
 * delegate. The size formula, the header fields and the section order have to stay in step,
 * because ToBytes throws InvalidProgramException whenever Write's end offset differs from the
 * computed size.
 */
using System;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Scanning.PointStreamProtocol.Internal;

namespace Brimeto.Rw.Scanning.PointStreamProtocol.Encoder
{
    public static class SimpleTornadoEncoder
    {
        /// <summary>
        /// This is 15 bytes per point plus five 7-byte section headers, the 68-byte header and the
        /// note size. For example, 10 points without a note give 68 + 47 + 27 + 47 + 47 + 17 = 253.
        /// </summary>
        public static int CalculateFullMessageSizeWithoutCompression(int numScanPoints, int noteSize = 0)
        {
            return
                PointStreamScanLineHeader.SizeInBytes // header
                + 4 * numScanPoints + PointStreamScanLineSection.SizeInBytes // distance
                + 2 * numScanPoints + PointStreamScanLineSection.SizeInBytes // reflection
                + 4 * numScanPoints + PointStreamScanLineSection.SizeInBytes // vertical angle
                + 4 * numScanPoints + PointStreamScanLineSection.SizeInBytes // horizontal angle
                + 1 * numScanPoints + PointStreamScanLineSection.SizeInBytes // filter tag
                + noteSize // scan note
                ;
        }

        /// <summary>
        /// The timestamps are doubles in seconds, which WriteHeader splits into whole seconds and
        /// microseconds.
        /// </summary>
        public static byte[] ToBytes(
            RawStreamPoint[] points, int profileIndex,
            double firstPointTimestamp, double lastSeenTrigger,
            double timeBetweenPoints)
        {
            if (points == null)
            {
                throw new ArgumentNullException();
            }
            var size = CalculateFullMessageSizeWithoutCompression(points.Length);
            var buffer = new byte[size];

            // Write starts at offset 0 here, so its returned end offset is directly the number of
            // bytes produced.
            if (Write(buffer, 0, points, profileIndex, firstPointTimestamp, lastSeenTrigger, timeBetweenPoints) !=
                size)
            {
                throw new InvalidProgramException();
            }

            return buffer;
        }

        public static int Write(byte[] buffer, int offset,
            RawStreamPoint[] points, int profileIndex, double firstPointTimestamp,
            double lastSeenTrigger,
            double timeBetweenPoints)
        {
            if (points == null)
            {
                throw new ArgumentNullException();
            }
            var numPoints = points.Length;
            // The size is computed with a note size of 0, and no note section is written.
            var size = CalculateFullMessageSizeWithoutCompression(numPoints);

            // check buffer overflow
            if (offset + size > buffer.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

            // WriteHeader starts at offset and returns the index where it stopped.
            offset = WriteHeader(buffer, offset, size, profileIndex, numPoints, firstPointTimestamp, lastSeenTrigger,
                timeBetweenPoints);

            // write distance section
            offset = WriteData(buffer, offset, 0, points, (p, off) => p.WriteDistance(buffer, off));

            // write reflection section
            offset = WriteData(buffer, offset, 1, points, (p, off) => p.WriteReflection(buffer, off));

            // write vert section
            offset = WriteData(buffer, offset, 2, points, (p, off) => p.WriteVertAngle(buffer, off));

            // write hor section
            offset = WriteData(buffer, offset, 3, points, (p, off) => p.WriteHorAngle(buffer, off));

            // write FilterTags section
            offset = WriteData(buffer, offset, 4, points, (p, off) => p.WriteFilterTags(buffer, off));

            return offset;
        }

        private static int WriteHeader(byte[] buffer, int offset, int size, int profileIndex, int numPoints, double firstPointTimestamp,
            double lastSeenTrigger, double timeBetweenPoints)
        {
            // These marks are the point count scaled by 0.25, 0.5 and 0.75 and then truncated. For
            // example, 10 points give 2, 5 and 7.
            var distanceEnd = (int)(0.25 * numPoints);
            var reflectionEnd = (int)(0.5 * numPoints);
            var vertEnd = (int)(0.75 * numPoints);

            // Each timestamp is stored as two 4-byte fields: whole seconds, then microseconds.
            SplitTimeStamp(firstPointTimestamp, out var firstPointSeconds, out var firstPointMicroseconds);
            SplitTimeStamp(lastSeenTrigger, out var lastTriggerSeconds, out var lastTriggerMicroseconds);

            offset = ByteConverter.Write(buffer, offset,
                219540062); // 4 bytes - message ID (always 219540062)
            offset = ByteConverter.Write(buffer, offset, 3u); // 4 bytes - message type 3
            offset = ByteConverter.Write(buffer, offset, size); // 4bytes - size of message


            offset = ByteConverter.Write(buffer, offset, profileIndex); // 4 bytes - profile number
            offset = ByteConverter.Write(buffer, offset, numPoints); // 4 bytes - num scan points
            offset = ByteConverter.Write(buffer, offset, distanceEnd); // 4 bytes - index of where distances end
            offset = ByteConverter.Write(buffer, offset, reflectionEnd); // 4 bytes - index of where reflections end
            offset = ByteConverter.Write(buffer, offset, vertEnd); // 4 bytes - index of where verts end

            offset = ByteConverter.Write(buffer, offset,
                firstPointSeconds); // 4 bytes - first pt time (time since the UNIX_UTC_EPOCH)
            offset = ByteConverter.Write(buffer, offset, firstPointMicroseconds);
            offset = ByteConverter.Write(buffer, offset,
                lastTriggerSeconds); // 4 bytes - last available trigger for this chunk (time since UNIX_UTC_EPOCH)
            offset = ByteConverter.Write(buffer, offset, lastTriggerMicroseconds);

            offset = ByteConverter.Write(buffer, offset, timeBetweenPoints); // 8 bytes, time between scan points
            offset = ByteConverter.Write(buffer, offset,
                PointStreamScanLineHeader.SizeInBytes); // 4 bytes, length of header
            offset = ByteConverter.Write(buffer, offset, 0); // 4 bytes, scan type, 0, normal scan
            offset = ByteConverter.Write(buffer, offset,
                0xDEADBEEF); // 4 bytes to identify end of header

            return offset;
        }

        private static void SplitTimeStamp(double timestampSec, out uint seconds, out uint subseconds)
        {
            // Worked example: 12.345678 gives 12 seconds and about 345678 microseconds. The cast
            // truncates, so floating-point error can drop one microsecond.
            seconds = (uint)Math.Floor(timestampSec);
            subseconds = (uint)((timestampSec - seconds) / PointStreamScanLineHeader.SubSecondResolution);
        }

        // natures:
        // 0 - distances
        // 1 - reflections
        // 2 - verts
        // 3 - hors
        // 4 - filtertags
        private static int WriteData(byte[] buffer, int offset, byte nature, RawStreamPoint[] points,
            Func<RawStreamPoint, int, int> writeFunc)
        {
            // The payload length depends on the field width: 4 bytes per point for distances and
            // both angles, 2 for reflections and 1 for filter tags. Any other nature throws
            // ArgumentOutOfRangeException.
            uint size;
            switch (nature)
            {
                case 0: // 4 bytes per point
                case 2:
                case 3:
                    size = (uint)(points.Length * 4);
                    break;
                case 1: // 2 bytes per point
                    size = (uint)(points.Length * 2);
                    break;
                case 4: // 1 byte per point
                    size = (uint)points.Length;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The layout matches PointStreamScanLineSection: a nature byte, two zero bytes in the
            // compression and strategy positions, then the 4-byte payload length.
            buffer[offset++] = nature;
            buffer[offset++] = 0;
            buffer[offset++] = 0;
            offset = ByteConverter.Write(buffer, offset, size);
            foreach (var p in points)
            {
                // The delegate writes one point's field at the given index and returns the next
                // index. The lambdas in Write capture the same buffer.
                offset = writeFunc(p, offset);
            }

            return offset;
        }
    }
}
