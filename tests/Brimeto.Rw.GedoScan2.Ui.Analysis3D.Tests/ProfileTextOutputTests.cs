/*
 * Builds a 100 m straight test track and writes a profile slice with the section text writer in
 * each of its two modes, then reads the file back. The extended-mode test checks the header keys,
 * checks that a point lying very close to another is filtered out, and checks that the reflection
 * column holds the high byte of the 16-bit value. The basic-mode test checks coordinates in
 * millimetres, and checks that a run cancelled before it starts writes no file and reports zero
 * points. Each test instance gets its own temporary folder, and Dispose deletes it with its
 * contents. The station range deletion tests also use StraightTrack.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Output;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Tests
{
    /// <summary>
    /// A profile slice of a straight track written as an extended section text file (.esxt) and
    /// read back.
    /// </summary>
    public class ProfileTextOutputTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test writes into a folder of its
        /// own.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("a3d").FullName;

        /// <summary>
        /// Builds 21 track points whose second coordinate runs from 0 to 100 in steps of 5, all
        /// with gauge 1.435. The chainage line over those points runs from station 1000 to station
        /// 1100.
        /// </summary>
        internal static BSplineTrack StraightTrack()
        {
            var data = Enumerable.Range(0, 21)
                .Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left))
                .ToList();
            var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
            return new BSplineTrack(local, new ChainageLine(data.Select(d => d.GetPoint()), 1000, 1100));
        }

        [Fact]
        public async Task ExtendedSliceHoldsHeaderAndFilteredPoints()
        {
            // The test expects SectionLength_m=0.1000 in the header, which is twice the 0.05
            // passed here.
            var section = new ScanSection("A1", StraightTrack(), 50, 0.05, Array.Empty<BSplineTrack>());
            var file = Path.Combine(_dir, "slice.esxt");
            // The first point's reflection 0x6400 has high byte 0x64, which is 100. The third
            // point lies far from the other two, so the filter keeps it.
            var points = new[]
            {
                new ScanSectionPoint(1.5f, 0.25f, 0.01f, 0x6400),
                // Within the filter's 1 mm cell of the first point, so it is dropped.
                new ScanSectionPoint(1.5002f, 0.2502f, 0.0f, 101),
                new ScanSectionPoint(-2f, 3f, -0.02f, 7),
            };

            // The returned count is the number of points written after filtering: three go in and
            // two come out.
            var count = await new SectionTextWriter(file, SectionTextWriter.Mode.Extended)
                .WriteSectionAsync(section, "Track 1", points, CancellationToken.None);

            Assert.Equal(2, count);
            var lines = File.ReadAllLines(file);
            Assert.Equal("[HEADER]", lines[0]);
            Assert.Contains("AnalysisName=A1", lines);
            Assert.Contains("TrackName=Track 1", lines);
            Assert.Contains("SectionLength_m=0.1000", lines);
            // The data rows are the non-empty lines after the [SCANDATA] marker line.
            var data = lines.SkipWhile(l => l != "[SCANDATA]").Skip(1).Where(l => l.Length > 0).ToArray();
            Assert.Equal(2, data.Length);
            var first = data[0].Split(';');
            // The values are compared to 4 decimals because the points hold floats, and 1.5f or
            // 0.25f may be printed with small rounding.
            Assert.Equal(1.5, double.Parse(first[0], CultureInfo.InvariantCulture), 4);
            Assert.Equal(0.25, double.Parse(first[1], CultureInfo.InvariantCulture), 4);
            // Traced: 0x6400 shifted right by 8 gives 0x64, which is 100, and the text is compared
            // as written.
            Assert.Equal("100", first[3]); // high byte of the 16-bit reflection
        }

        [Fact]
        public async Task BasicSliceWritesMillimetresAndCancelledRunLeavesNoFile()
        {
            var section = new ScanSection("A1", StraightTrack(), 50, 0.05, Array.Empty<BSplineTrack>());
            var file = Path.Combine(_dir, "slice.sxt");
            // Traced: 1.5 m becomes 1500 and 0.25 m becomes 250, and reflection 0x0900 has high
            // byte 9.
            var points = new[] { new ScanSectionPoint(1.5f, 0.25f, 0f, 0x0900) };

            await new SectionTextWriter(file, SectionTextWriter.Mode.Basic)
                .WriteSectionAsync(section, "T", points, CancellationToken.None);
            // The last non-empty line is taken so that a trailing blank line does not matter. A
            // basic row holds only two coordinates and the reflection byte.
            Assert.Equal("1500;250;9", File.ReadAllLines(file).Last(l => l.Length > 0));

            using var cts = new CancellationTokenSource();
            // The token is cancelled before the call, so the writer sees cancellation at once.
            cts.Cancel();
            var other = Path.Combine(_dir, "cancelled.sxt");
            var count = await new SectionTextWriter(other, SectionTextWriter.Mode.Basic)
                .WriteSectionAsync(section, "T", points, cts.Token);
            // The cancelled run returns 0 instead of throwing, and no file exists afterwards.
            Assert.Equal(0, count);
            Assert.False(File.Exists(other));
        }

        public void Dispose() => Directory.Delete(_dir, true);
    }
}
