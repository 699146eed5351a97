/*
 * Loads a semicolon CSV of pantograph heights by station onto a synthetic straight track and
 * checks the interval metadata produced, plus rejection of a malformed row.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.IO.Scripting.NouvLR;
using Xunit;

namespace Brimeto.Rw.IO.Scripting.Tests
{
    public class PantographCsvTests
    {
        private static BSplineTrack StraightTrack()
        {
            // 41 points 5 m apart heading north give a 200 m straight with chainage from 1000 to
            // 1200, covering every station in the CSV.
            var data = Enumerable.Range(0, 41)
                .Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left))
                .ToList();
            var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
            var chainage = new ChainageLine(data.Select(d => new Point3D(d.Easting, d.Northing, d.Elevation)), 1000, 1200);
            return new BSplineTrack(local, chainage);
        }

        [Fact]
        public void PantographHeightsBecomeTrackMetadata()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            try
            {
                // Three stations, one written with a decimal comma, give two intervals. The first
                // runs from 1020 to 1100.5 and ends at height 5.3.
                File.WriteAllText(file, "Station;Height\n1020;5.1\n1100,5;5.3\n1180;5.2\n");
                var track = NouvlrPantographCsvReader.LoadPantographHeight(StraightTrack(), file);
                var elements = track.Metadata.IntervalItems.OfType<PantographHeightElement>().ToArray();
                Assert.Equal(2, elements.Length);
                Assert.Equal(5.3, elements[0].PantographEndHeight, 6);

                // A row without a separator makes the whole load fail with InvalidDataException
                // instead of being skipped.
                File.WriteAllText(file, "Station;Height\n1020;5.1\nbroken line\n");
                Assert.Throws<InvalidDataException>(() => NouvlrPantographCsvReader.LoadPantographHeight(StraightTrack(), file));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
