/*
 * Builds a throwaway recording session on disk and checks how GScannerReader reads it. MakeSession
 * writes one binary file of two snappy-encoded scan lines, a session text file and a device text
 * file. Each test enumerates the scans under the returned root and loads one with LoadScan inside
 * a using block. Counts, trigger times, the serial number and points are queried only while that
 * load is open. The session file carries the file's byte sum, written by the checksumText
 * callback, so a test can give a wrong sum and see the reader refuse the data.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.Plugins.Models;
using Brimeto.Rw.Scanning.PointStreamProtocol;
using Brimeto.Rw.Scanning.PointStreamProtocol.Encoder;
using Xunit;

namespace Brimeto.Rw.Plugins.GScannerReaderPlugin.Tests
{
    public class GScannerReaderTests
    {
        /// <summary>
        /// Each scan line holds this many points, so every expected point count below is a multiple
        /// of it.
        /// </summary>
        private const int PointsPerLine = 30;

        /// <summary>
        /// A session folder with two snappy-encoded scan lines of device 0 in "gsd00001.gsd";
        /// every fifth point carries filter tag 3.
        /// </summary>
        internal static string MakeSession(Func<int, string> checksumText)
        {
            // A fresh GUID-named root per call keeps the sessions of different tests apart.
            var root = Path.Combine(Path.GetTempPath(), "gscanner-" + Guid.NewGuid().ToString("N"));
            var dir = Directory.CreateDirectory(Path.Combine(root, "session1")).FullName;
            // Profiles 7 and 8 become the scan line numbers the reader reports, and both lines'
            // bytes are concatenated into one file.
            var bytes = Enumerable.Range(7, 2).SelectMany(profile =>
            {
                // Point i has distance 3 + 0.01·i, vertical angle 0.05·i + 0.01 and horizontal
                // angle 0.2. The test i % 5 == 4 tags points 4, 9, …, 29, which is six of every
                // 30.
                var points = Enumerable.Range(0, PointsPerLine).Select(i => new RawStreamPoint(
                    3f + 0.01f * i, (ushort)(8000 + 100 * i), 0.05f * i + 0.01f, 0.2f, (byte)(i % 5 == 4 ? 3 : 0))).ToArray();
                // The line start is 100 + profile seconds with 1e-4 s between points, so point 1
                // of profile 8 lands at 108.0001 s, as asserted below.
                var header = new PointStreamScanLineHeader(SimpleTornadoEncoder.ToBytes(points, profile, 100 + profile, 100, 1e-4));
                return SnappyCumulativeEncoder.Encode(header, points, truncate: true).ToArray();
            }).ToArray();
            File.WriteAllBytes(Path.Combine(dir, "gsd00001.gsd"), bytes);
            // start0 and stop0 become device 0's trigger times in microseconds (12.5 s gives
            // 12500000), and start1 is not among them. The "0#2" entry is read as the line count,
            // which the long-recording test rewrites.
            File.WriteAllLines(Path.Combine(dir, "session.txt"), new[]
            {
                "start0 12.5",
                "start1 12.6",
                "stop0 19.25",
                "file=gsd00001.gsd " + checksumText(bytes.Sum(b => b)) + " 0#2 1#0",
            });
            // SCANNER_SN supplies the serial number that TryGetSerialNo returns.
            File.WriteAllLines(Path.Combine(dir, "device0.txt"), new[] { "TOWER_SN = T-17", "TOWER_FW=2.4", "SCANNER_SN=S-99" });
            return root;
        }

        [Fact]
        public void Reads_a_recorded_session_into_scan_points()
        {
            var reader = new GScannerReader();
            // Single() requires the session to yield exactly one scan, and its file index 1
            // matches gsd00001.
            var scan = reader.EnumerateScans(MakeSession(sum => sum.ToString("X"))).Single();
            Assert.Equal(0, scan.DeviceId);
            Assert.Equal(1, scan.ScanFileIndex);

            using (reader.LoadScan(scan, true))
            {
                Assert.Equal(new long[] { 12500000, 19250000 }, reader.GetTriggerTimes());
                Assert.Equal(2 * PointsPerLine, reader.GetNumberScanPoints());
                Assert.True(reader.TryGetSerialNo(out var serial));
                Assert.Equal("S-99", serial);

                // tagged points pass without a filter; the reader ends with a zero point
                var all = reader.EnumerateScanPoints().ToArray();
                // 2 lines × 30 points, plus the closing zero point.
                Assert.Equal(2 * PointsPerLine + 1, all.Length);
                Assert.Equal(new[] { 7, 8 }, all.Take(2 * PointsPerLine).Select(p => p.ScanLine).Distinct());
                // Index 31 is point 1 of the profile-8 line: distance 3.01, vertical angle 0.06
                // and horizontal angle 0.2, which the X and Z expectations spell out.
                var p1 = all[PointsPerLine + 1];
                Assert.Equal(3.01 * Math.Sin(0.06) * Math.Cos(0.2), p1.X, 5);
                Assert.Equal(3.01 * Math.Cos(0.06), p1.Z, 5);
                Assert.Equal((long)((108 + 1e-4) * 1e6), p1.Timestamp);
                Assert.False(all.Last().IsValid);
            }

            // the filter drops tagged points, tag 0 always stays
            reader.Filter = tag => true;
            using (reader.LoadScan(scan, true))
            {
                // Each line loses its 6 tagged points, giving 2 × (30 − 6) + 1 = 49.
                Assert.Equal(2 * (PointsPerLine - PointsPerLine / 5) + 1, reader.EnumerateScanPoints().Count());
            }
        }

        [Fact]
        public void A_long_recording_counts_its_points_beyond_the_int_range()
        {
            var reader = new GScannerReader();
            var root = MakeSession(sum => sum.ToString("X"));
            var sessionFile = Path.Combine(root, "session1", "session.txt");
            // 100000000 lines × 30 points = 3,000,000,000, which exceeds int.MaxValue, so the
            // count must come back as a long.
            File.WriteAllText(sessionFile, File.ReadAllText(sessionFile).Replace(" 0#2 ", " 0#100000000 "));
            var scan = reader.EnumerateScans(root).Single();

            using (reader.LoadScan(scan))
            {
                Assert.Equal(100000000L * PointsPerLine, reader.GetNumberScanPoints());
            }
        }

        [Fact]
        public void A_file_whose_byte_sum_differs_from_the_session_is_refused()
        {
            var reader = new GScannerReader();
            // The recorded checksum is one above the real byte sum.
            var scan = reader.EnumerateScans(MakeSession(sum => (sum + 1).ToString("X"))).Single();

            using (reader.LoadScan(scan, true))
            {
                // LoadScan itself succeeds; the mismatch surfaces only when the points are
                // enumerated.
                Assert.Throws<CheckSumException>(() => reader.EnumerateScanPoints().ToArray());
            }
        }
    }
}
