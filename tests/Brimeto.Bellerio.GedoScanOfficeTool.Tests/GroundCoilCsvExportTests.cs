/*
 * Checks that ground coil detection results survive a CSV export and a switch to another track. A
 * static constructor loads the core settings from a fresh temporary file before any test runs. A
 * helper builds a 200 m straight track and a result measured and offset against it. The first test
 * writes one result into a memory stream and reads its header and row back by column name. The
 * theory checks that a result in either offered mode keeps that mode and takes the new track name
 * after UpdateTrack.
 */
using System.IO;
using System.Linq;
using System.Text;
using Brimeto.Bellerio.GedoScanOfficeTool.GedoScan2Core;
using Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.ResultsList;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Xunit;

namespace Brimeto.Bellerio.GedoScanOfficeTool.Tests
{
    public class GroundCoilCsvExportTests
    {
        // The export reads the unit system from the core settings, which must be loaded once.
        static GroundCoilCsvExportTests()
        {
            Brimeto.Rw.Wpf.Core.WpfCoreSettings.Load(Path.Combine(Path.GetTempPath(), "GroundCoilCsvExportTests-" + System.Guid.NewGuid().ToString("N") + ".settings"));
        }

        // A straight, level track running north along the Y axis, chainage 1000 to 1200.
        private static BSplineTrack StraightTrack()
        {
            // Forty-one points at 5 m steps give northings 0 to 200, the same 200 m length as the
            // chainage range set below.
            var data = Enumerable.Range(0, 41)
                .Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left))
                .ToList();
            var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
            var chainage = new ChainageLine(data.Select(d => new Point3D(d.Easting, d.Northing, d.Elevation)), 1000, 1200);
            return new BSplineTrack(local, chainage);
        }

        // Builds a result the way the results list adds one: projected with the tool's mode, then offset.
        private static GroundCoilDetectionResultContainer AddedResult(BSplineTrack track, Point3D coil, MeasurementMode mode)
        {
            var projection = track.Project(false, coil, false);
            var measurement = new MeasurementViewModel("T1", projection, true, track, mode);
            var result = new GroundCoilDetectionResultContainer("GC1", coil, measurement);
            // Asserting here stops the test at once if the offset cannot be set, rather than
            // letting it fail later on the CSV values.
            Assert.True(result.SetOffset(track, MeasurementReference.CenterOfTrack));
            return result;
        }

        [Fact]
        public void Added_coil_is_written_and_read_back_from_the_csv()
        {
            var track = StraightTrack();
            var result = AddedResult(track, new Point3D(0.3, 50, -0.2), MeasurementMode.TrackToGround);

            // The stream is read only after the using block ends, so disposal has finished the
            // output; ToArray still works on a disposed MemoryStream.
            var stream = new MemoryStream();
            using (var export = new GroundCoilCsvExport(stream, MeasurementReference.CenterOfTrack))
            {
                export.WriteCsvItem(result);
            }

            // Splitting on \n and trimming \r and a byte order mark makes the checks hold with or
            // without CRLF endings and a BOM; empty lines, such as the one after the last newline,
            // are dropped.
            var lines = Encoding.UTF8.GetString(stream.ToArray()).Split('\n')
                .Select(l => l.Trim('\r', '\uFEFF')).Where(l => l.Length > 0).ToArray();
            Assert.Equal(2, lines.Length);
            // The header is a comment line whose names carry their unit, e.g. "Easting[m]".
            var header = lines[0].TrimStart('#').Split(',').Select(h => h.Split('[')[0]).ToArray();
            var row = lines[1].Split(',');
            Assert.Equal(26, header.Length);
            Assert.Equal(26, row.Length);
            // Looks a column up by its name, so the checks do not depend on column order; an
            // unknown name gives index -1, and indexing the row with it throws.
            string Field(string name) => row[System.Array.IndexOf(header, name)];

            Assert.Equal("GC1", Field("PtNo."));
            Assert.Equal("T1", Field("TrackName"));
            Assert.Equal("CenterOfTrack", Field("ReferenceType"));
            Assert.Equal(0.3, double.Parse(Field("Easting"), System.Globalization.CultureInfo.InvariantCulture), 3);
            Assert.Equal(50, double.Parse(Field("Northing"), System.Globalization.CultureInfo.InvariantCulture), 3);
            // The coil is 0.3 m east of a track that runs north, so only the size of the lateral
            // offset is checked, not its sign.
            Assert.Equal(0.3, System.Math.Abs(double.Parse(Field("LateralPerp"), System.Globalization.CultureInfo.InvariantCulture)), 3);
            Assert.Equal(-0.2, double.Parse(Field("HeightPerp"), System.Globalization.CultureInfo.InvariantCulture), 2);
        }

        [Theory]
        [InlineData(MeasurementMode.TrackToGround)]
        [InlineData(MeasurementMode.DistanceToGround)]
        public void Results_of_both_offered_modes_follow_a_track_change(MeasurementMode mode)
        {
            // Each StraightTrack call builds a new but identical track, so UpdateTrack receives a
            // different instance named T2.
            var result = AddedResult(StraightTrack(), new Point3D(0.3, 50, 0), mode);

            result.UpdateTrack(StraightTrack(), "T2");

            Assert.False(result.NotActiveTrack);
            Assert.Equal(mode, result.Measurement.MeasurementMode);
            Assert.Equal("T2", result.ExportMeasurement.TrackName);
        }
    }
}
