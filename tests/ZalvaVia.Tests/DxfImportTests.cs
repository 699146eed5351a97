/*
 * Tests DXF import into AllDxfLists. Each test writes a small DXF file of group code and value
 * pairs, one per CRLF-terminated line, into the temp folder. Every file starts with the same
 * TABLES section declaring layer Rail, which the entities reference. The tests check which list
 * each entity type lands in and that geometry keeps its meaning: degrees become radians, bulges
 * become arcs and large coordinates keep their decimals. A missing file must return false and
 * leave the model empty.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZalvaVia;

namespace ZalvaVia.Tests
{
    public class DxfImportTests
    {
        /// <summary>
        /// Joins the pairs with CRLF and adds a final CRLF, so each code and each value sits on its
        /// own line in a uniquely named .dxf.
        /// </summary>
        private static string Write(params string[] pairs)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dxf");
            File.WriteAllText(file, string.Join("\r\n", pairs) + "\r\n");
            return file;
        }

        /// <summary>
        /// A layer table with one entry, Rail: flags 70 = 0, colour 62 = 1, linetype CONTINUOUS.
        /// </summary>
        private static readonly string[] Tables =
        {
            "0", "SECTION", "2", "TABLES",
            "0", "TABLE", "2", "LAYER", "70", "1",
            "0", "LAYER", "2", "Rail", "70", "0", "62", "1", "6", "CONTINUOUS",
            "0", "ENDTAB", "0", "ENDSEC",
        };

        [Fact]
        public void ReadFromDxf_TakesLinesArcsPolylinesAndTextsIntoTheModel()
        {
            // The line runs from (0,0) to (3,4), giving length 5. The arc has radius 2 from 0° to
            // 90°. The polyline is a closed 2 by 2 square. The text sits at (5,6).
            var entities = new[]
            {
                "0", "SECTION", "2", "ENTITIES",
                "0", "LINE", "8", "Rail", "10", "0.0", "20", "0.0", "30", "0.0", "11", "3.0", "21", "4.0", "31", "0.0",
                "0", "ARC", "8", "Rail", "10", "1.0", "20", "1.0", "30", "0.0", "40", "2.0", "50", "0.0", "51", "90.0",
                "0", "LWPOLYLINE", "8", "Rail", "90", "4", "70", "1",
                "10", "0.0", "20", "0.0", "10", "2.0", "20", "0.0", "10", "2.0", "20", "2.0", "10", "0.0", "20", "2.0",
                "0", "TEXT", "8", "Rail", "10", "5.0", "20", "6.0", "30", "0.0", "40", "0.25", "1", "km 12.300",
                "0", "ENDSEC", "0", "EOF",
            };
            var file = Write(Tables.Concat(entities).ToArray());

            var dxf = new AllDxfLists();
            Assert.True(dxf.ReadFromDxf(file));

            var geo = dxf.GeoObjects;
            var line = Assert.Single(geo.Lines);
            Assert.Equal("Rail", line.Layer);
            Assert.Equal(5.0, line.Length, 9);

            var arc = Assert.Single(geo.Arcs);
            Assert.Equal(2.0, arc.Radius, 9);
            // The end angle of 90 degrees in the file is held in radians, as π/2.
            Assert.Equal(Math.PI / 2, arc.EndAngle, 9);

            var polyline = Assert.Single(geo.Polylines);
            Assert.True(polyline.IsClosed);
            Assert.Equal(4, polyline.NumVerts);
            // The centre (1,1) of the 2 by 2 square counts as inside, which PointInside reports as
            // 1.
            Assert.Equal(1, polyline.PointInside(new SiPoint(1, 1), 1e-6));

            var text = Assert.Single(geo.Textes);
            Assert.Equal("km 12.300", text.Text);
            Assert.Equal(5.0, text.InsertionPoint.X, 9);

            // Four entities are read, so the combined list holds four objects.
            Assert.Equal(4, geo.AsSiGeoObjectList().Count);
        }

        [Fact]
        public void ReadFromDxf_LwPolylineVertexWithWidths_KeepsItsArc()
        {
            // A half circle from (0,0) to (2,0): the first vertex has widths 40/41 before bulge 1.
            var entities = new[]
            {
                "0", "SECTION", "2", "ENTITIES",
                "0", "LWPOLYLINE", "8", "Rail", "90", "2", "70", "0",
                "10", "0.0", "20", "0.0", "40", "0.1", "41", "0.1", "42", "1.0", "10", "2.0", "20", "0.0",
                "0", "ENDSEC", "0", "EOF",
            };
            var file = Write(Tables.Concat(entities).ToArray());

            var dxf = new AllDxfLists();
            Assert.True(dxf.ReadFromDxf(file));

            var polyline = Assert.Single(dxf.GeoObjects.Polylines);
            // Bulge 1 makes a half circle over the chord of 2, so the radius is 1 and the length
            // is π. The widths before the bulge must not make it get lost.
            Assert.Equal(Math.PI, polyline.Length, 6);
        }

        [Fact]
        public void ReadFromDxf_PointWithSurveyCoordinates_KeepsItsDecimals()
        {
            var entities = new[]
            {
                "0", "SECTION", "2", "ENTITIES",
                "0", "POINT", "8", "Rail", "10", "4512345.678", "20", "5412345.321", "30", "0.0",
                "0", "ENDSEC", "0", "EOF",
            };
            var file = Write(Tables.Concat(entities).ToArray());

            var dxf = new AllDxfLists();
            Assert.True(dxf.ReadFromDxf(file));

            // Coordinates in the millions must keep their three decimals to within 1e-6.
            var point = Assert.Single(dxf.GeoObjects.Points);
            Assert.Equal(4512345.678, point.X, 6);
            Assert.Equal(5412345.321, point.Y, 6);
        }

        [Fact]
        public void ReadFromDxf_MissingFile_ReturnsFalseAndLeavesTheModelEmpty()
        {
            var dxf = new AllDxfLists();
            Assert.False(dxf.ReadFromDxf(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dxf")));
            // A missing file returns false and adds no objects to any list.
            Assert.Equal(0, dxf.GeoObjects.TotalCount());
        }
    }
}
