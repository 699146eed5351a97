/*
 * Checks the point-stream protocol both ways. SimpleTornadoEncoder, SnappyCumulativeEncoder and
 * RailwayScanStreamCodec turn RawStreamPoint arrays into scan-line byte messages, and
 * PointStreamReader, PointStreamScanLine and the decoder from CreateDecoder turn them back. Raw
 * points are compared field by field, with a per-encoding tolerance for distance and angles and a
 * mask for the reflection bits. Decoded scan points are checked against the spherical-to-Cartesian
 * formulas. The last test corrupts a header size, a section length or the version byte, or offers
 * data with no header, and expects InvalidDataException each time.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.Scanning.PointStreamProtocol.Encoder;
using Xunit;

namespace Brimeto.Rw.Scanning.PointStreamProtocol.Tests
{
    public class PointStreamTests
    {
        /// <summary>
        /// The line start time in seconds; Dt is the spacing in seconds between successive points.
        /// </summary>
        private const double T0 = 1700000000.25;
        private const double Dt = 1e-5;

        private static RawStreamPoint[] Line(int n = 50)
        {
            // one sweep: distances 2..7 m, vertical angle 0.1..2.5 rad, a slowly turning horizontal
            // angle; every seventh point carries a filter tag
            return Enumerable.Range(0, n).Select(i => new RawStreamPoint(
                2f + 0.1f * i + 0.00003f * (i % 3),
                (ushort)(4096 + 997 * i),
                0.1f + 0.049f * i,
                0.3f + 0.0007f * i,
                (byte)(i % 7 == 6 ? 2 : 0))).ToArray();
        }

        private static PointStreamScanLineHeader Header(RawStreamPoint[] points, int profile = 4)
        {
            // Wraps the bytes of an uncompressed message as the header that the compressed
            // encoders reuse.
            return new PointStreamScanLineHeader(SimpleTornadoEncoder.ToBytes(points, profile, T0, T0 - 1, Dt));
        }

        /// <summary>
        /// dPrec and aPrec bound the distance and angle errors. reflMask keeps only the reflection
        /// bits an encoding preserves; 0xFFF0, for example, drops the lowest four.
        /// </summary>
        private static void AssertRawPoints(RawStreamPoint[] expected, RawStreamPoint[] actual, double dPrec, double aPrec, int reflMask)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (var i = 0; i < expected.Length; i++)
            {
                Assert.InRange(actual[i].Distance - expected[i].Distance, -dPrec, dPrec);
                Assert.InRange(actual[i].VerAngle - expected[i].VerAngle, -aPrec, aPrec);
                Assert.InRange(actual[i].HorAngle - expected[i].HorAngle, -aPrec, aPrec);
                Assert.Equal(expected[i].Reflection & reflMask, actual[i].Reflection);
                Assert.Equal(expected[i].FilterTag, actual[i].FilterTag);
            }
        }

        [Fact]
        public void Uncompressed_lines_are_read_from_a_stream_after_junk_and_decoded_to_points()
        {
            var points = Line();
            var stream = new MemoryStream();
            stream.Write(new byte[] { 1, 2, 0x5E, 3 }, 0, 4); // the reader resyncs on the magic
            foreach (var profile in new[] { 4, 5 })
            {
                var bytes = SimpleTornadoEncoder.ToBytes(points, profile, T0, T0 - 1, Dt);
                stream.Write(bytes, 0, bytes.Length);
            }
            stream.Position = 0;

            using (var reader = new PointStreamReader(stream))
            {
                // The factory given to EnumerateScanLines supplies a buffer of the requested size
                // for each line.
                var lines = reader.EnumerateScanLines(n => new byte[n]).ToArray();
                Assert.Equal(new uint[] { 4, 5 }, lines.Select(l => l.Header.ProfileIndex));

                var decoder = lines[1].CreateDecoder();
                // Uncompressed data round-trips exactly: zero tolerances and all 16 reflection
                // bits.
                AssertRawPoints(points, decoder.EnumerateRawData(lines[1]).ToArray(), 0, 0, 0xFFFF);

                // only untagged points with reflection and distance, in Cartesian coordinates
                var scan = decoder.EnumerateScanPoints(lines[1]).ToArray();
                // Of the 50 points, indices 6, 13, …, 48 are tagged, so 43 remain. Points 0 and 1
                // are untagged, so scan[1] still corresponds to points[1].
                Assert.Equal(points.Count(p => p.FilterTag == 0), scan.Length);
                var p1 = points[1];
                Assert.Equal(5, scan[1].ScanLine);
                // Timestamps are in microseconds: (T0 + 1·Dt) seconds × 1e6.
                Assert.Equal((long)((T0 + Dt) * 1e6), scan[1].Timestamp);
                Assert.Equal(p1.Distance * Math.Sin(p1.VerAngle) * Math.Cos(p1.HorAngle), scan[1].X, 5);
                Assert.Equal(p1.Distance * Math.Sin(p1.VerAngle) * Math.Sin(p1.HorAngle), scan[1].Y, 5);
                Assert.Equal(p1.Distance * Math.Cos(p1.VerAngle), scan[1].Z, 5);
                Assert.Equal(p1.Reflection, scan[1].ReflectionHiRes);
            }
        }

        [Fact]
        public void Lines_written_one_after_another_into_a_shared_buffer_are_read_back()
        {
            var points = Line(10);
            // Write returns the offset just after the bytes it wrote, so two messages fill the
            // buffer exactly and the second write ends at 2 × size.
            var size = SimpleTornadoEncoder.CalculateFullMessageSizeWithoutCompression(points.Length);
            var buffer = new byte[2 * size];
            var end = SimpleTornadoEncoder.Write(buffer, 0, points, 4, T0, T0 - 1, Dt);
            Assert.Equal(2 * size, SimpleTornadoEncoder.Write(buffer, end, points, 5, T0, T0 - 1, Dt));

            using (var reader = new PointStreamReader(new MemoryStream(buffer)))
            {
                var lines = reader.EnumerateScanLines(n => new byte[n]).ToArray();
                Assert.Equal(new uint[] { 4, 5 }, lines.Select(l => l.Header.ProfileIndex));
                AssertRawPoints(points, lines[0].CreateDecoder().EnumerateRawData(lines[0]).ToArray(), 0, 0, 0xFFFF);
            }
        }

        [Fact]
        public void Snappy_cumulative_line_decodes_to_the_encoded_points()
        {
            var points = Line();
            var bytes = SnappyCumulativeEncoder.Encode(Header(points), points, truncate: true).ToArray();
            var line = new PointStreamScanLine(bytes);

            // The compressed line must be smaller than the uncompressed message for the same
            // points.
            Assert.True(bytes.Length < SimpleTornadoEncoder.CalculateFullMessageSizeWithoutCompression(points.Length));
            // Distances and reflections come back exact, and angles within 1e-6 rad.
            AssertRawPoints(points, line.CreateDecoder().EnumerateRawData(line).ToArray(), 0, 1e-6, 0xFFFF);
        }

        [Fact]
        public void Snappy_lossy_cumulative_line_decodes_within_its_precision()
        {
            // Lossy sections carry increments in steps of 1e-4 m and 8.73e-6 rad (reflection in
            // steps of 256): written here as snappy sections whose strategy byte is then set to
            // lossy-cumulative.
            var steps = Enumerable.Range(0, 20).Select(i => new RawStreamPoint(20000f + i, (ushort)(i + 1), 0f, 0f)).ToArray();
            var units = steps.Select((s, i) => new RawStreamPoint(s.Distance, s.Reflection, 1000f * (i + 1), 3f * (i + 1), (byte)(i % 2))).ToArray();
            var bytes = SnappyCumulativeEncoder.Encode(Header(units), units, truncate: true).ToArray();
            // Walks the four sections after the header. Byte 2 of a section is its strategy and
            // bytes 3 to 6 its payload length, so the next section starts 7 + length bytes further
            // on.
            for (int offset = PointStreamScanLineHeader.SizeInBytes, k = 0; k < 4; k++)
            {
                bytes[offset + 2] = 2;
                offset += 7 + BitConverter.ToInt32(bytes, offset + 3);
            }
            var line = new PointStreamScanLine(bytes);

            var raw = line.CreateDecoder().EnumerateRawData(line).ToArray();

            Assert.Equal(20, raw.Length);
            var last = raw[19];
            // The last distance is (20000 + … + 20019) × 1e-4 = 400190 × 1e-4 = 40.019 m.
            Assert.Equal(Enumerable.Range(0, 20).Sum(i => 20000 + i) * 1e-4, last.Distance, 3);
            // 20 steps of 1000 units at 8.73e-6 rad each give 0.1746 rad.
            Assert.Equal(20 * 1000 * 8.73e-6, last.VerAngle, 5);
            Assert.Equal(20 * 3 * 8.73e-6, last.HorAngle, 6);
            // 1 + … + 20 = 210, and 210 << 8 = 53760.
            Assert.Equal(Enumerable.Range(1, 20).Sum() << 8, last.Reflection);
            // The last point, i = 19, carries tag 19 % 2 = 1.
            Assert.Equal(1, last.FilterTag);
        }

        [Fact]
        public void Railway_lossy_line_decodes_within_its_stated_precision()
        {
            var points = Line(200);
            var header = Header(points);
            var buffer = new byte[RailwayScanStreamCodec.GetRequiredBufferSize(header)];
            var size = RailwayScanStreamCodec.Encode(header, points, buffer);
            var line = new PointStreamScanLine(buffer);

            // Encode returns the bytes it wrote, which the header's FullMessageSize must match.
            Assert.Equal(size, line.FullMessageSize);
            Assert.True(size < 200 * RawStreamPoint.SizeInBytes);
            // The factory knows no decoder for this layout; the codec decodes its own lines.
            Assert.Throws<NotSupportedException>(() => line.CreateDecoder());
            var raw = new RailwayScanStreamCodec().EnumerateRawData(line).ToArray();
            // This codec keeps only the upper 12 of the 16 reflection bits.
            AssertRawPoints(points, raw, RailwayScanStreamCodec.DistancePrecision, RailwayScanStreamCodec.AnglePrecision, 0xFFF0);
        }

        [Fact]
        public void Corrupt_headers_are_refused()
        {
            // A three-point line at profile 1 is the base that each corruption below copies.
            var bytes = SimpleTornadoEncoder.ToBytes(Line(3), 1, T0, T0, Dt);

            var oldVersion = (byte[])bytes.Clone();
            // The constructor must reject the value 1 in byte 4.
            oldVersion[4] = 1;
            Assert.Throws<InvalidDataException>(() => new PointStreamScanLine(oldVersion));

            var shortSize = (byte[])bytes.Clone();
            // A size field of 20 at offset 8 is too small for the message, and the reader rejects
            // it while reading the line.
            BitConverter.GetBytes(20).CopyTo(shortSize, 8);
            using (var reader = new PointStreamReader(new MemoryStream(shortSize)))
            {
                Assert.Throws<InvalidDataException>(() => reader.ReadScanLine(n => new byte[n]));
            }

            var sectionOverrun = (byte[])bytes.Clone();
            // A first-section length of 10000 runs past the end of the message.
            BitConverter.GetBytes(10000).CopyTo(sectionOverrun, PointStreamScanLineHeader.SizeInBytes + 3);
            Assert.Throws<InvalidDataException>(() => new PointStreamScanLine(sectionOverrun));

            // no header within the seek window
            using (var reader = new PointStreamReader(new MemoryStream(new byte[600 * 1024])))
            {
                Assert.Throws<InvalidDataException>(() => reader.ReadScanLine(n => new byte[n]));
            }
        }
    }
}
