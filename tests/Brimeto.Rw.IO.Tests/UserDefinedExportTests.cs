/*
 * Tests two track exports: a CSV writer whose columns are chosen by the caller, and a writer that
 * gathers profiler points into one cross section of a track and saves it in binary form. Every
 * test builds its track with StraightTrack, so a track station is always 1000 plus the northing in
 * metres. The CSV tests write to a MemoryStream and split the text into lines to check headers and
 * rows. The section tests save to a stream, read it back through ScanSectionReader, and check the
 * section's centre station, its thickness and each point's offsets from the track.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices.Profilers;
using Brimeto.Rw.Core.Devices.Trolleys;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.IO.BinaryStreams.Sections;
using Brimeto.Rw.IO.CsvFiles.Track;
using Brimeto.Rw.IO.Track;
using Xunit;

namespace Brimeto.Rw.IO.Tests
{
    public class UserDefinedExportTests
    {
        /// <summary>
        /// Smallest column the writer accepts: header text and export type are fixed by the
        /// constructor, and TriStateTranslation is set only for columns that print a code instead
        /// of a number.
        /// </summary>
        private sealed class Column : IGenericCsvColumn
        {
            public Column(string header, ExportHeaderType type)
            {
                Header = header;
                ExportHeaderType = type;
            }

            public string Header { get; }
            /// <summary>
            /// Every instance reports metres with three decimals, which is where the "[m]" header
            /// suffix and values such as "1050.000" come from.
            /// </summary>
            public UnitDisplayStyle UnitDisplayStyle => new UnitDisplayStyle(Unit.Meter, 3);
            public ExportHeaderType ExportHeaderType { get; }
            public Dictionary<int, string> TriStateTranslation { get; set; }
        }

        /// <summary>
        /// A straight, level track running north from (0, 0, 0), 200 m long, chainage 1000 to 1200.
        /// </summary>
        private static BSplineTrack StraightTrack()
        {
            // 41 points 5 m apart give northings 0 to 200 m, the same length as the chainage range
            // 1000 to 1200.
            var data = Enumerable.Range(0, 41)
                .Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Right))
                .ToList();
            var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
            var chainage = new ChainageLine(data.Select(d => new Point3D(d.Easting, d.Northing, d.Elevation)), 1000, 1200);
            return new BSplineTrack(local, chainage);
        }

        [Fact]
        public void UserDefinedColumnsAreWrittenInTheirOrder()
        {
            // The three selectors pick the left rail inner edge, the track centre and the right
            // rail inner edge from each evaluated track point.
            var provider = new TrackCoordinateProvider(t => t.LeftRailAtInnerEdge, t => t.TrackCenter, t => t.RightRailAtInnerEdge);
            // The writer prints the code mapped to the column's -1, 0 or 1 value in place of a
            // number.
            var height = new Column("HRef", ExportHeaderType.HeightReferenceRail)
            {
                TriStateTranslation = new Dictionary<int, string> { { -1, "L" }, { 1, "R" }, { 0, "U" } }
            };
            var columns = new IGenericCsvColumn[]
            {
                new Column("Station", ExportHeaderType.Chainage),
                new Column("Gauge", ExportHeaderType.Gauge),
                new Column("Northing", ExportHeaderType.CenterNorthing),
                height,
            };
            var ms = new MemoryStream();
            // Semicolon separator with invariant number format, so decimals use a point; true
            // turns on header output, and "Track T1" is written as an extra comment line.
            using (var writer = new UserDefinedTrackWriter(provider, ms, ";", NumberFormatInfo.InvariantInfo, true, columns, new[] { "Track T1" }))
            {
                // A 50 m interval over 1000 to 1200 gives five rows: 1000, 1050, 1100, 1150 and
                // 1200.
                writer.WriteTrack(StraightTrack(), 50, false);
            }
            // Splitting on both CR and LF and dropping empty entries accepts either line ending.
            var lines = new StreamReader(new MemoryStream(ms.ToArray())).ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            Assert.Equal("#Track T1", lines[0]);
            // Numeric columns get their unit in brackets; the tri-state column HRef has no unit
            // suffix.
            Assert.Equal("#Station[m];Gauge[m];Northing[m];HRef", lines[1]);
            // lines[2] is the row for 1000, so lines[3] is station 1050, where the northing is 50
            // m on this track.
            Assert.Equal("1050.000;1.435;50.000;L", lines[3]);
            // Two comment lines plus five data rows.
            Assert.Equal(7, lines.Length);
        }

        [Fact]
        public void WithoutHeadersOnlyDataRowsAreWritten()
        {
            var provider = new TrackCoordinateProvider(t => t.LeftRailAtInnerEdge, t => t.TrackCenter, t => t.RightRailAtInnerEdge);
            var ms = new MemoryStream();
            using (var writer = new UserDefinedTrackWriter(provider, ms, ",", NumberFormatInfo.InvariantInfo, false, new IGenericCsvColumn[] { new Column("E", ExportHeaderType.CenterEasting) }, null))
            {
                // A 100 m interval gives three rows, at 1000, 1100 and 1200; the track runs along
                // easting 0, so each value is 0.000.
                writer.WriteTrack(StraightTrack(), 100, false);
            }
            var lines = new StreamReader(new MemoryStream(ms.ToArray())).ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            Assert.Equal(new[] { "0.000", "0.000", "0.000" }, lines);
            // Construction is expected to fail with a two-character separator and an empty column
            // list.
            Assert.Throws<ArgumentException>(() => new UserDefinedTrackWriter(provider, new MemoryStream(), ";;", NumberFormatInfo.InvariantInfo, false, new IGenericCsvColumn[0], null));
        }

        [Fact]
        public void ProfilerSectionIsSavedAroundItsMiddleStation()
        {
            var track = StraightTrack();
            // The writer takes its stations from the given track, so each appended world point is
            // located by its northing.
            var writer = new ProfilerSectionWriter("Profile", track);
            // Northings 100.1 and 99.9 are stations 1100.1 and 1099.9; their middle is 1100.0 and
            // the span between them is 0.2.
            writer.Append(new Point3D(1.0, 100.1, 0.5));
            writer.Append(new Point3D(-2.0, 99.9, 1.5));

            Assert.Equal(1100.0, writer.ProfileChainage, 4);
            Assert.Equal(0.2, writer.ProfileThickness, 4);

            var ms = new MemoryStream();
            writer.Save(ms);
            // Null and CancellationToken.None are passed as the reader's remaining arguments.
            var read = ScanSectionReader.Read(new MemoryStream(ms.ToArray()), null, CancellationToken.None);

            Assert.Equal("Profile", read.Analysis3DName);
            Assert.Equal(2, read.Points.Length);
            // Sorting by DeltaChainage puts the 99.9 point (-0.1) first and the 100.1 point (+0.1)
            // second.
            var p = read.Points.OrderBy(q => q.DeltaChainage).ToArray();
            Assert.Equal(0.1f, p[1].DeltaChainage, 4);
            Assert.Equal(0.5f, p[1].Height, 4);
            Assert.Equal(1.0f, Math.Abs(p[1].Lateral), 4);
            Assert.Equal(2.0f, Math.Abs(p[0].Lateral), 4);
            // Eastings 1.0 and -2.0 lie on opposite sides of the track, so their lateral offsets
            // must differ in sign.
            Assert.Equal(-Math.Sign(p[1].Lateral), Math.Sign(p[0].Lateral));
        }

        [Fact]
        public void ProfilerReadingIsTakenInTheTrolleyFrameAlongTheChainage()
        {
            // Takes one profiler reading with the trolley set up for one fixed side and returns
            // the single saved point.
            ScanSectionPoint Measure(Side fixedSide)
            {
                var cart = new GEDOCE20 { ReferenceGauge = 1.435, TrolleyGauge = 1.435, GaugeValue = 1.435, CantBase = 1.5, Chainage = Direction.Ascending, FixedSideChainage = fixedSide };
                var profiler = new GEDOProfiler20 { PickUpPoint = cart.PickUpPointCenter };
                var writer = new ProfilerSectionWriter("Profile", StraightTrack());
                // One reading at station 1100 with a distance of 2.0 and an angle of 30 degrees.
                writer.Append(1100.0, cart, profiler, null, 2.0, Angle.FromDeg(30));
                // Station 1300 lies past the track end at 1200, so the reading is rejected.
                Assert.Throws<ArgumentOutOfRangeException>(() => writer.Append(1300.0, cart, profiler, null, 2.0, Angle.FromDeg(30)));

                var ms = new MemoryStream();
                writer.Save(ms);
                return ScanSectionReader.Read(new MemoryStream(ms.ToArray()), null, CancellationToken.None).Points.Single();
            }

            // Measuring once per fixed side shows the effect of turning the trolley round; the
            // test needs a lateral offset well above zero so that the mirror check cannot pass on
            // 0 = -0.
            var left = Measure(Side.Left);
            var right = Measure(Side.Right);

            // Turning the trolley round on the track mirrors the lateral offset and keeps the height.
            Assert.True(Math.Abs(left.Lateral) > 0.01);
            Assert.Equal(-left.Lateral, right.Lateral, 4);
            Assert.Equal(left.Height, right.Height, 4);
            // A section of one point is centred on that point, so its chainage delta is exactly
            // zero.
            Assert.Equal(0f, left.DeltaChainage);
        }

        [Fact]
        public void ProfilerSectionRejectsPointsOffTheTrackAndEmptySaves()
        {
            var writer = new ProfilerSectionWriter("Profile", StraightTrack());
            // Saving before any point has been appended is rejected.
            Assert.Throws<InvalidOperationException>(() => writer.Save(new MemoryStream()));
            // Northing 201 lies 1 m past the 200 m track.
            Assert.Throws<ArgumentOutOfRangeException>(() => writer.Append(new Point3D(0, 201, 0)));

            // A point just before the track begin is mirrored into the range, so the middle stays
            // at the begin.
            writer.Append(new Point3D(0, -0.2, 0));
            Assert.Equal(1000.0, writer.ProfileChainage, 4);
            // A middle of 1000 with thickness 0.4 covers 0.2 m on each side of the begin.
            Assert.Equal(0.4, writer.ProfileThickness, 4);
        }
    }
}
