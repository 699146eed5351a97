/*
 * Checks LueExport end to end. Rt1003Fill fills the header records, then the test supplies a
 * closed three-vertex outline, a mini-track from FixedMiniTrack at station 120.5, and a bitmap as
 * the hybrid image. Every line that Export yields is written to a temporary .lue file. The file is
 * then read back and checked for record types in order and for fields at fixed columns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Track;
using ValraVan.LiraExport.Enums;
using Xunit;
using ZalvaVia;

namespace ValraVan.LiraExport.Tests
{
    public class LueExportTests
    {
        /// <summary>
        /// Gives a fixed mini-track text; the factory that builds it from an alignment
        /// (MiniTrackFactory) is not in the build yet.
        /// </summary>
        private sealed class FixedMiniTrack : IMiniTrackFactory
        {
            /// <summary>
            /// The station is formatted with the invariant culture, so 120.5 stays "120.5" under
            /// any thread culture.
            /// </summary>
            public string CreateMiniTrack(double internalStation) => "G 0 120 R 500 " + internalStation.ToString(System.Globalization.CultureInfo.InvariantCulture);

            /// <summary>
            /// Splits the text into pieces of at most maxLength characters; for example, 13
            /// characters with a maximum of 5 give pieces of 5, 5 and 3, and an empty text gives no
            /// pieces.
            /// </summary>
            public IEnumerable<string> Chunks(string minitrack, int maxLength)
            {
                for (int i = 0; i < minitrack.Length; i += maxLength)
                    yield return minitrack.Substring(i, Math.Min(maxLength, minitrack.Length - i));
            }

            /// <summary>
            /// Origin and bearing are all zero.
            /// </summary>
            public double Easting => 0;
            public double Northing => 0;
            public double Elevation => 0;
            public double Bearing => 0;
        }

        [Fact]
        public void LueFileHoldsHeaderMiniTrackVerticesAndConnectionsOfTheSection()
        {
            var export = new LueExport();
            Rt1003Fill(export);
            // The segment gives the vertices (-1.5, 0) and (0, 4.5), and the added vertex (1.5, 0)
            // makes three; IsClosed joins the last back to the first.
            var outline = new SiGeoPolyline(new SiSegment(new SiPoint(-1.5, 0), new SiPoint(0, 4.5))) { IsClosed = true };
            outline.VertexList.Add(new SiVertex(new SiPoint(1.5, 0)));
            export.SetExportPolyLines(new List<SiGeoPolyline> { outline });
            export.SetMiniTrack(new FixedMiniTrack(), 120.5);
            export.HybridImage = new Bitmap(4, 4);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".lue");

            using (var writer = new StreamWriter(file))
                foreach (string line in export.Export())
                    writer.WriteLine(line);

            string[] lines = File.ReadAllLines(file);
            File.Delete(file);
            // Expected: one 1003 header, one 2603, one 3003 (the mini-track fits in one chunk),
            // then three 4003 records, one per vertex, and three 5003 records for the three edges
            // of the closed outline.
            Assert.Equal(new[] { "1003", "2603", "3003", "4003", "4003", "4003", "5003", "5003", "5003" }, lines.Select(l => l.Substring(0, 4)));
            // Every record carries the same three-character field "  5" in columns 4 to 6.
            Assert.All(lines, l => Assert.Equal("  5", l.Substring(4, 3)));
            // lines[5] is the third 4003 record; its number 3 sits right-aligned in columns 17 to
            // 20.
            Assert.Equal("   3", lines[3 + 2].Substring(17, 4));
            // lines[4] is the second 4003 record, for the vertex (0, 4.5); columns 29 to 36 hold
            // 4.5 with three decimals, right-aligned in eight characters.
            Assert.Equal("   4.500", lines[3 + 1].Substring(29, 8));
            // Columns 32 to 44 of the 1003 header are compared with the text that the header
            // fields set above produce there.
            Assert.Equal("101230045.678", lines[0].Substring(32, 13));
        }

        /// <summary>
        /// Sets the header fields on Header and HeaderExtended before Export runs; all dates are
        /// the same day.
        /// </summary>
        private static void Rt1003Fill(LueExport export)
        {
            var header = export.Header;
            header.DbNr = DbNr.Frankfurt;
            header.CadisNr = 4711;
            header.Strecke = "3600";
            header.RichtKz = RichtKennzeichen.Richtungsgleis;
            header.Km = new Station(12345.678);
            header.KnaDstNr = "1234567";
            header.KnaObjBz = "FF";
            header.KneDstNr = "1234568";
            header.KneObjBz = "FO";
            header.KnEntfern = 12.5;
            header.Ueberhoeh = 0;
            header.DatumErst = new DateTime(2024, 5, 17);
            header.DatumAkt = new DateTime(2024, 5, 17);
            header.BearbErst = "GEDO";
            header.BearbAkt = "GEDO";
            header.Programm = "VALRAVAN";
            header.KneDatum = new DateTime(2024, 5, 17);
            export.HeaderExtended.MessDatum = new DateTime(2024, 5, 17);
            export.HeaderExtended.Verfahren = "Laserscan";
            export.HeaderExtended.KmBis = new Station(12346.678);
            export.HeaderExtended.KnEntfBis = 13.5;
            export.HeaderExtended.HybridBild = "export01.png";
        }
    }
}
