/*
 * Builds tracks and chainage lines from design text files written to temporary files. It checks
 * the resulting station range, the horizontal element types, and that the chainage loader accepts
 * only .tdt files.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.IO.Track.Factory;
using Xunit;

namespace Brimeto.Rw.IO.Tests
{
    /// <summary>
    /// Design files: a straight of 100 m heading east from (1000, 2000), then a clothoid of 50 m
    /// to radius 200 to the right; grade 1 %; the right rail is raised to 0.1 m along the clothoid.
    /// </summary>
    public class DesignTrackFactoryTests
    {
        private static string File(string ext, params string[] lines)
        {
            // Writes the lines to a uniquely named temp file with the given extension and returns
            // its path; the files are not deleted afterwards.
            string f = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext);
            System.IO.File.WriteAllLines(f, lines);
            return f;
        }

        private static string Tdt()
        {
            // A header row and then two element rows: the straight at station 0 and the clothoid
            // from station 100, which together give the 150 m end station asserted below.
            return File(".tdt", "0 0 0 0 0 0 0 0", "0 1000 2000 100 0 100 0 0", "100 1100 2000 100 2 50 0 200");
        }

#pragma warning disable CS0618 // the obsolete entry is the one the callers use
        [Fact]
        public void TrackFromDesignFiles()
        {
            // The .hdt rows go from height 100 to 101.5 over 150 m (1 %), and the .udt row at 150
            // carries the 0.1 m raise.
            var track = BSplineTrackFactory.CreateTrackFromDesignData(DesignTrackType.DbNorm1997, Side.Left,
                Tdt(), File(".hdt", "1", "0 100 0", "150 101.5 0"), VerticalCurveType.Parabola,
                File(".udt", "0 -0.75 0 0.75 0 0", "100 -0.75 0 0.75 0 0", "150 -0.75 0 0.75 0.1 0"),
                1.435, 1.5, p => false);

            Assert.Equal(0, track.BeginStation.Value, 3);
            Assert.Equal(150, track.EndStation.Value, 3);
            Assert.Equal(new[] { HorizontalTrackElementType.Line, HorizontalTrackElementType.Clothoid },
                track.Metadata.HorizontalElements.Select(e => e.Type).ToArray());
        }
#pragma warning restore CS0618

        [Fact]
        public void ChainageLineFromTdtFile()
        {
            var line = AngermeierChainageLoader.LoadChainageFromFile(Tdt());

            // The design starts at station 0, so global station 50 maps to internal station 50.
            Assert.Equal(50, line.ConvertGlobalToInternalStation(new Brimeto.Rw.Core.Track.Station(50), false), 3);
        }

        [Fact]
        public void ChainageFileMustBeTdt()
        {
            // The path need not exist: an extension other than .tdt is rejected with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => AngermeierChainageLoader.LoadChainageFromFile("chainage.txt"));
        }
    }
}
