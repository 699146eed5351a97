/*
 * Tests JalneLin.Alignment on small design files written to the temp folder. The tests cover
 * loading with and without vertical and cant files, a chainage jump, conversion to a B-spline
 * track, exporting a station range and loading it again, and the XML packaging round trip. Load
 * builds the alignment described in the class summary. Several tests check the reference line
 * point or cant that Align2Cart returns at station 50.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.JalneLin;
using Xunit;

namespace Brimeto.Tests
{
    /// <summary>
    /// The public entry JalneLin.Alignment on design files: a straight of 100 m heading east from
    /// (1000, 2000), then a clothoid of 50 m to radius 200 to the right; grade 1 %; the right rail
    /// is raised to 0.1 m along the clothoid.
    /// </summary>
    public class AlignmentTests
    {
        /// <summary>
        /// This helper is named File, so the tests reach System.IO.File by its full name. Each call
        /// writes the lines to a new temp file with a random name and the given extension, and
        /// returns its path.
        /// </summary>
        private static string File(string ext, params string[] lines)
        {
            string f = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext);
            System.IO.File.WriteAllLines(f, lines);
            return f;
        }

        private static global::JalneLin.Alignment Load()
        {
            var files = new global::JalneLin.AlignmentFiles(
                File(".tdt", "0 0 0 0 0 0 0 0", "0 1000 2000 100 0 100 0 0", "100 1100 2000 100 2 50 0 200", "150 1149.921875 1997.919 107.957747 15 0 0 0"),
                File(".hdt", "1", "0 100 0", "150 101.5 0"),
                File(".udt", "0 -0.75 0 0.75 0 0", "100 -0.75 0 0.75 0 0", "150 -0.75 0 0.75 0.1 0"));
            return new global::JalneLin.Alignment(files, new AlignmentSettings(TrackType.DBNorm, VerticalCurveType.PARABOLA));
        }

        [Fact]
        public void DesignFilesLoadAndTransform()
        {
            var a = Load();

            // Station 50 lies on the straight heading east from (1000, 2000), so East is 1000 + 50
            // = 1050 and North stays 2000. The 1 % grade raises the elevation by 0.5 over those 50
            // m, to 100.5.
            var r = a.Align2Cart(50, 0, 0, 1.435, 1.5);

            Assert.Equal(1050, r.RefLinePoint.East, 6);
            Assert.Equal(2000, r.RefLinePoint.North, 6);
            Assert.Equal(100.5, r.RefLinePoint.Elevation, 6);
        }

        [Fact]
        public void LoadsWithoutVerticalFile()
        {
            string hor = File(".tdt", "0 0 0 0 0 0 0 0", "0 1000 2000 100 0 100 0 0");
            string cant = File(".udt", "0 -0.75 0 0.75 0 0", "100 -0.75 0 0.75 0 0");

            // An empty vertical file name is accepted, and the elevation at station 50 is then
            // expected to be a flat 100.
            var a = new global::JalneLin.Alignment(TrackType.DBNorm, false, false, false, false, false, hor, "", "", cant, VerticalCurveType.PARABOLA, 100);

            Assert.Equal(100, a.Align2Cart(50, 0, 0, 1.435, 1.5).RefLinePoint.Elevation, 6);
        }

        [Fact]
        public void LoadsWithoutCantFile()
        {
            string hor = File(".tdt", "0 0 0 0 0 0 0 0", "0 1000 2000 100 0 100 0 0");
            string vert = File(".hdt", "1", "0 100 0", "100 101 0");

            // With an empty cant file name the cant is 0.
            var a = new global::JalneLin.Alignment(TrackType.DBNorm, false, false, false, false, false, hor, "", vert, "", VerticalCurveType.PARABOLA, 100);

            Assert.Equal(0, a.Align2Cart(50, 0, 0, 1.435, 1.5).RefCant, 6);
        }

        [Fact]
        public void HeightsAndCantAfterChainageJumpAreShifted()
        {
            // The chainage line jumps from 100 to 150, so global 270 is internal 220.
            string hor = File(".tdt", "0 0 0 0 0 0 0 0", "0 1000 2000 100 0 300 0 0");
            string km = File(".tdt", "0 0 0 0 0 0 0 0", "0 1000 2000 100 0 100 0 0", "100 1100 2000 100 11 0 0 0", "150 1100 2000 100 0 200 0 0");
            string vert = File(".hdt", "1", "200 101 0", "300 102 0");
            string cant = File(".udt", "200 0 0 0 0 0", "300 0 0 0 0.1 0");

            var a = new global::JalneLin.Alignment(TrackType.DBNorm, false, true, false, true, false, hor, km, vert, cant, VerticalCurveType.PARABOLA, 100);
            // Internal 220 is global 270. Between the grade points 200 at 101 and 300 at 102, the
            // elevation is 101 + 70 × 0.01 = 101.7. Cant rising from 0 to 0.1 over the same 100
            // gives 0.07.
            var r = a.Align2Cart(220, 0, 0, 1.435, 1.5);

            Assert.Equal(101.7, r.RefLinePoint.Elevation, 6);
            Assert.Equal(0.07, r.RefCant, 6);
        }

        [Fact]
        public void ConvertsToSplineTrackWithMetadata()
        {
            var spline = Load().ConvertToBSplineTrackAlignment(1.435, 1.5, p => false);

            Assert.True(spline.IsBSplineTrackAlignment());
            var r = spline.Align2Cart(50, 0, 0, 1.435, 1.5);
            // The B-spline result is held to 2 decimals, looser than the 6 used for the design
            // files.
            Assert.Equal(1050, r.RefLinePoint.East, 2);
            Assert.Equal(2000, r.RefLinePoint.North, 2);
            // The two horizontal elements are the straight and the clothoid of the design.
            Assert.Equal(2, spline.GetBSplineTrack().Metadata.HorizontalElements.Count());
        }

        [Fact]
        public void ExportWritesFilesThatLoadAgain()
        {
            string prefix = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

            // SaveAll writes the .tdt, .hdt and .udt files under the prefix for stations 20 to
            // 130. Station 50 lies in that range, so the alignment loaded again must give the same
            // East and elevation.
            new global::JalneLin.IO.Export.AlignmentExport(Load()).SaveAll(prefix, 20, 130);

            var files = new global::JalneLin.AlignmentFiles(prefix + ".tdt", prefix + ".hdt", prefix + ".udt");
            var a = new global::JalneLin.Alignment(files, new AlignmentSettings(TrackType.DBNorm, VerticalCurveType.PARABOLA));
            var r = a.Align2Cart(50, 0, 0, 1.435, 1.5);
            Assert.Equal(1050, r.RefLinePoint.East, 6);
            Assert.Equal(100.5, r.RefLinePoint.Elevation, 6);
        }

        [Fact]
        public void ExportOfARangeKeepsGaugeWideningAndPrecamberOfThatRange()
        {
            var files = new global::JalneLin.AlignmentFiles(
                File(".tdt", "0 0 0 0 0 0 0 0", "0 1000 2000 100 0 100 0 0", "100 1100 2000 100 2 50 0 200", "150 1149.921875 1997.919 107.957747 15 0 0 0"),
                File(".hdt", "1", "0 100 0", "150 101.5 0"),
                File(".udt", "0 -0.75 0 0.75 0 0", "100 -0.75 0 0.75 0 0", "150 -0.75 0 0.75 0.1 0"));
            // Gauge widening has rows at 0, 50, 100 and 140, and the precamber file has entries at
            // 10 and 60.
            files.SetGaugeExtension(File(".spa", "0 0 0", "50 0.01 0", "100 0.01 0", "140 0 0"), false);
            files.SetPrecamber(File(".prc", "10,5,10", "60,5,20"));
            string prefix = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

            new global::JalneLin.IO.Export.AlignmentExport(new global::JalneLin.Alignment(files, new AlignmentSettings(TrackType.DBNorm, VerticalCurveType.PARABOLA))).SaveAll(prefix, 20, 90);

            // For the range 20 to 90, the gauge rows at 0, 50 and 100 are kept and the row at 140
            // is dropped. Of the precamber entries, only the one at 60, inside the range, remains.
            Assert.Equal(new[] { 0.0, 50, 100 }, System.IO.File.ReadAllLines(prefix + ".spa").Select(l => double.Parse(l.Split(' ', StringSplitOptions.RemoveEmptyEntries)[0], System.Globalization.CultureInfo.InvariantCulture)));
            Assert.Equal(60, new Brimeto.Rw.JalneLin.IO.Import.PrecamberReader().Read(prefix + ".prc").Single().Chainage, 6);
        }

        [Fact]
        public void ExportOfARangeKeepsGradesThatReferToTheChainage()
        {
            // Here the vertical and cant files use chainage values 1000 to 1150 next to a chainage
            // .km.tdt, while the export range 20 to 130 is in internal stations. Each written file
            // is still expected to hold three lines.
            var files = new global::JalneLin.AlignmentFiles(
                File(".tdt", "0 0 0 0 0 0 0 0", "0 1000 2000 100 0 100 0 0", "100 1100 2000 100 2 50 0 200", "150 1149.921875 1997.919 107.957747 15 0 0 0"),
                File(".km.tdt", "0 0 0 0 0 0 0 0", "1000 1000 2000 100 0 100 0 0", "1100 1100 2000 100 2 50 0 200", "1150 1149.921875 1997.919 107.957747 15 0 0 0"),
                File(".hdt", "1", "1000 100 0", "1150 101.5 0"), true,
                File(".udt", "1000 -0.75 0 0.75 0 0", "1100 -0.75 0 0.75 0 0", "1150 -0.75 0 0.75 0.1 0"), true);
            string prefix = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

            new global::JalneLin.IO.Export.AlignmentExport(new global::JalneLin.Alignment(files, new AlignmentSettings(TrackType.DBNorm, VerticalCurveType.PARABOLA))).SaveAll(prefix, 20, 130);

            Assert.Equal(3, System.IO.File.ReadAllLines(prefix + ".hdt").Length);
            Assert.Equal(3, System.IO.File.ReadAllLines(prefix + ".udt").Length);
        }

        [Fact]
        public void PackagedFilesUnpackUnchanged()
        {
            var a = Load();
            // The file info points at the loaded alignment's own horizontal, vertical and cant
            // files.
            var info = new global::JalneLin.Common.AlignmentFileInfo("1", "", a.HorAlignmentFile, "", a.VertAlignmentFile, a.CantAlignmentFile, "", "", true, false, false, false, false);
            var doc = new System.Xml.XmlDocument();
            var root = doc.AppendChild(doc.CreateElement("Alignments"));
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);

            // The alignment is written into an XML node and unpacked into a new folder. The
            // unpacked files must match the originals byte for byte.
            var node = new global::JalneLin.IO.Export.Alignment2XmlNode().ExportAlignment(info, doc, root);
            var back = new global::JalneLin.IO.Import.XmlNode2Alignment().ImportAlignment(folder, doc, node);

            Assert.Equal(System.IO.File.ReadAllBytes(a.HorAlignmentFile), System.IO.File.ReadAllBytes(back.HorizontalFile));
            Assert.Equal(System.IO.File.ReadAllBytes(a.CantAlignmentFile), System.IO.File.ReadAllBytes(back.CantFile));
            // The import is also expected to come back with IndirectCalculation set.
            Assert.True(back.IndirectCalculation);
        }
    }
}
