/*
 * Tests a scan reader for .tzf profiler files together with their .tim timing files and a session
 * file. WriteSession builds one session folder: one complete scan, and a second .tzf without its
 * .tim and .cal companions that enumeration must skip. The reader lists scans under a root, loads
 * one, and then reports its size, device details, trigger times and points. A file it cannot open
 * fails only when points are enumerated.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.Plugins.CaldeBex;
using Brimeto.Rw.Plugins.CaldeBex.Extern.Types;
using Brimeto.Rw.Plugins.Models;
using Xunit;

namespace Brimeto.Rw.Plugins.CaldeBex.Tests
{
    // The .tzf files here use the layout of the native TZF_API_x64 stand-in (stubs/TzfApi).
    public class TzfReaderTests : IDisposable
    {
        readonly string _root = Directory.CreateTempSubdirectory("tzf").FullName;

        public void Dispose() => Directory.Delete(_root, true);

        string WriteSession()
        {
            var dir = Directory.CreateDirectory(Path.Combine(_root, "session1")).FullName;
            // Start 10.5 s and stop 11.25 s become the trigger times 10,500,000 and 11,250,000 µs.
            File.WriteAllText(Path.Combine(dir, "session.tim"), "start=10.5\nfile=prf_s000001\nstop=11.25\n");
            File.WriteAllText(Path.Combine(dir, "prf_s000001.tzf"),
                "TZF-STANDIN\nrows 2\ncolumns 2\ninstrument Profiler X\nserial SN42\nfirmware 1.2\npoints\n" +
                "1000 2000 3000 0.5\n-1000 0 500 1\n4000 5000 6000 0.25\n0 0 1000 0\n");
            File.WriteAllText(Path.Combine(dir, "prf_s000001.tim"),
                "time between points : 0.5\ntime_of_first_point_of_each_column :\n100\n200\n");
            File.WriteAllText(Path.Combine(dir, "prf_s000001.cal"), "");
            // Without a .tim and a .cal beside it, this file is not listed, so Single below sees
            // one scan.
            File.WriteAllText(Path.Combine(dir, "prf_s000002.tzf"), "no .tim and .cal beside it");
            return dir;
        }

        [Fact]
        public void ReadsAScanFileIntoPoints()
        {
            WriteSession();
            using var reader = new TzfReader();
            var scan = reader.EnumerateScans(_root).Single();
            // The index comes from the number in the file name "prf_s000001".
            Assert.Equal(1, scan.ScanFileIndex);

            using (reader.LoadScan(scan))
            {
                Assert.Equal(2, reader.GetNumberScanLines());
                Assert.Equal(2, reader.GetNumberScanPointsPerLine());
                Assert.True(reader.TryGetSerialNo(out var serial));
                Assert.Equal("SN42", serial);
                Assert.True(reader.TryGetScannerType(out var name));
                Assert.Equal("Profiler X", name);
                Assert.Equal(new[] { 10_500_000L, 11_250_000L }, reader.GetTriggerTimes());

                var points = reader.EnumerateScanPoints().ToList();
                Assert.Equal(4, points.Count);
                // (x, y, z) mm -> (y, -x, z) m; t = t0 + i * dt in µs; intensity 0..1 -> byte
                var p = points[1];
                Assert.Equal(0, p.ScanLine);
                Assert.Equal(0.0, p.X, 6);
                Assert.Equal(1.0, p.Y, 6);
                Assert.Equal(0.5, p.Z, 6);
                Assert.Equal(100_500_000L, p.Timestamp);
                Assert.Equal(255, p.Reflection);
                // points[2] is the first point of the second line: (4000, 5000, 6000) gives X 5.0
                // and Y -4.0, at 200 s.
                Assert.Equal(1, points[2].ScanLine);
                Assert.Equal(5.0, points[2].X, 6);
                Assert.Equal(-4.0, points[2].Y, 6);
                Assert.Equal(200_000_000L, points[2].Timestamp);
            }
        }

        [Fact]
        public void AFileTheApiCannotOpenFailsWithTzfException()
        {
            var file = Path.Combine(_root, "broken.tzf");
            File.WriteAllText(file, "not a scan");
            using var reader = new TzfReader();
            // FromSingleFile loads the file directly without a session, and LoadScan itself does
            // not fail.
            using (reader.LoadScan(RawScan.FromSingleFile(file)))
            {
                // The open error surfaces only when the first point is requested.
                var ex = Assert.Throws<TzfException>(() => reader.EnumerateScanPoints().First());
                Assert.Equal(TzfReturnValue.CannotOpenFile, ex.MethodReturnValue);
            }
        }
    }
}
