/*
 * Writes and reads track-based formats around synthetic straight tracks: binary scan sections with
 * side tracks, the gauge, cant and twist CSV, and the distance report between two tracks. The
 * tests check header lines, fixed column positions and values derived from the track geometry, so
 * changing the column order in a writer shows up here.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.IO.BinaryStreams.Sections;
using Brimeto.Rw.IO.CsvFiles.Track;
using Xunit;

namespace Brimeto.Rw.IO.Tests
{
    public class TrackFormatTests
    {
        /// <summary>
        /// A straight, level track running north from (easting, 0, 0), 200 m long, chainage 1000 to 1200,
        /// its cant rising by cantPer5m every 5 m.
        /// </summary>
        private static BSplineTrack StraightTrack(double easting = 0, double cantPer5m = 0)
        {
            // 41 points at 5 m spacing give the 200 m of the summary, with gauge 1.435 on every
            // point.
            var data = Enumerable.Range(0, 41)
                .Select(i => new TrackDataPoint(easting, 5.0 * i, 0, cantPer5m * i, 1.435, Side.Left, Side.Left))
                .ToList();
            var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
            var chainage = new ChainageLine(data.Select(d => new Point3D(d.Easting, d.Northing, d.Elevation)), 1000, 1200);
            return new BSplineTrack(local, chainage);
        }

        [Fact]
        public void ScanSectionReadsBackWithTracksAndPoints()
        {
            var track = StraightTrack();
            var points = new[] { new ScanSectionPoint(1.5f, 2.25f, 0.01f, 1000), new ScanSectionPoint(-0.5f, 0.75f, -0.02f, 65000) };
            var section = new ScanSection("Model", DateTimeOffset.UtcNow, track, 50, 0.05, new[] { StraightTrack(4.5) }, points);
            var ms = new MemoryStream();
            // The writer is given the section, and then each point is written in order. The reader
            // must return equal points in the same order.
            using (var writer = new ScanSectionWriter(ms, section))
            {
                foreach (var p in points)
                {
                    writer.Write(p);
                }
            }

            var read = ScanSectionReader.Read(new MemoryStream(ms.ToArray()), null, CancellationToken.None);
            Assert.Equal("Model", read.Analysis3DName);
            Assert.Equal(points, read.Points);
            Assert.Single(read.SideTracks);
            // At local station 100 the side track centre lies at easting 4.5, which shows its
            // geometry survived the round trip.
            Assert.Equal(4.5, read.SideTracks[0].EvaluateAtLocalStation(100).TrackCenter.X, 3);

            var bytes = ms.ToArray();
            // Flipping all bits of the first byte spoils the file's opening, and even the
            // header-only read must then throw.
            bytes[0] ^= 0xFF;
            Assert.ThrowsAny<Exception>(() => ScanSectionReader.ReadHeaderOnly(new MemoryStream(bytes)));
        }

        [Fact]
        public void GaugeCantTwistRowsFollowTheHeader()
        {
            var ms = new MemoryStream();
            var large = new UnitDisplayStyle(Unit.Meter, 3);
            // 3.0 is the twist base that the percent check below divides by.
            using (var writer = new GaugeCantTwistWriter(ms, DistanceUnitSystem.Metric, large, 3.0, 50.0, false, ";", NumberFormatInfo.InvariantInfo, GlobalStationFormat.WithOffset))
            {
                writer.WriteTrack(StraightTrack(), "T1");
            }
            var lines = new StreamReader(new MemoryStream(ms.ToArray())).ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // The first output line holds the unit system and the decimal separator; the second is
            // the column header.
            Assert.StartsWith("#UnitSystem=Metric;DecimalSeparator=.", lines[0]);
            Assert.StartsWith("Track;ID;Chainage[m]", lines[1]);
            var first = lines[2].Split(';');
            Assert.Equal("T1", first[0]);
            // Column 6 is the gauge, 1.435 at three decimals. Column 8 is the twist, which is zero
            // on a track whose cant does not change.
            Assert.Equal("1.435", first[6]);
            Assert.Equal("0.000", first[8]);
        }

        [Fact]
        public void GaugeCantTwistWritesTheTwistInPercent()
        {
            // cant rising along the track: the twist over the 3 m base, as a share of the base, in percent
            var track = StraightTrack(cantPer5m: 0.01);
            var ms = new MemoryStream();
            using (var writer = new GaugeCantTwistWriter(ms, DistanceUnitSystem.Metric, new UnitDisplayStyle(Unit.Meter, 6), 3.0, 50.0, false, ";", NumberFormatInfo.InvariantInfo, GlobalStationFormat.WithOffset))
            {
                writer.WriteTrack(track, "T1");
            }
            // Index 3 is the second data row, after the metadata and header lines.
            var row = new StreamReader(new MemoryStream(ms.ToArray())).ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)[3].Split(';');

            var twist = double.Parse(row[8], CultureInfo.InvariantCulture);
            Assert.NotEqual(0, twist);
            // Column 9 must equal column 8 divided by the 3 m base times 100. For example, a twist
            // of 0.006 gives 0.2.
            Assert.Equal(twist / 3.0 * 100, double.Parse(row[9], CultureInfo.InvariantCulture), 3);
        }

        [Fact]
        public void GaugeCantTwistRowWithoutTwistPartnerKeepsAllColumns()
        {
            var ms = new MemoryStream();
            var large = new UnitDisplayStyle(Unit.Meter, 3);
            using (var writer = new GaugeCantTwistWriter(ms, DistanceUnitSystem.Metric, large, 3.0, 50.0, false, ";", NumberFormatInfo.InvariantInfo, GlobalStationFormat.WithOffset))
            {
                writer.WriteTrack(StraightTrack(), "T1");
            }
            var lines = new StreamReader(new MemoryStream(ms.ToArray())).ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // Compares the last data row with the first: a row without a twist partner must still
            // have every column.
            Assert.Equal(lines[2].Split(';').Length, lines[lines.Length - 1].Split(';').Length);
        }

        [Fact]
        public void TrackDistanceReportGivesTheAxisDistance()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            try
            {
                var small = new UnitDisplayStyle(Unit.Meter, 3);
                using (var writer = new TrackDistanceWriter("R", "measured", "C", "design", "P", file, small, small, ';', NumberFormatInfo.InvariantInfo, GlobalStationFormat.WithOffset))
                {
                    // All three selectors pick the track centre, so the distance is measured
                    // between the two centre lines.
                    writer.InitializeWriter(t => t.TrackCenter, t => t.TrackCenter, t => t.TrackCenter);
                    writer.WriteTrack(StraightTrack(), StraightTrack(4.5), 50);
                }
                var lines = File.ReadAllLines(file);
                Assert.Contains(lines, l => l.StartsWith("Number of Points:"));
                var header = Array.FindIndex(lines, l => l.StartsWith("Reference Track Chainage"));
                // The data row is two lines below the column header. Column 5 holds the axis
                // distance, compared as an absolute value so that its sign does not matter.
                var row = lines[header + 2].Split(';');
                Assert.Equal(4.5, Math.Abs(double.Parse(row[5], CultureInfo.InvariantCulture)), 3);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
