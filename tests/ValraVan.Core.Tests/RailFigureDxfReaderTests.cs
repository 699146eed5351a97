/*
 * Checks RailFigureDxfReader.ReadObjListRailFigure on a minimal DXF written to a temporary file
 * and on a path where no file exists.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;
using ZalvaVia;

namespace ValraVan.Core.Tests
{
    public class RailFigureDxfReaderTests
    {
        [Fact]
        public void ReadObjListRailFigure_PutsEveryObjectOfTheDrawingOnTheGivenLayer()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dxf");
            // The ENTITIES section holds one LINE and one LWPOLYLINE with three vertices (code 90
            // gives the count, code 70 = 0), both on layer "0", with CRLF line ends.
            File.WriteAllText(file, string.Join("\r\n",
                "0", "SECTION", "2", "ENTITIES",
                "0", "LINE", "8", "0", "10", "-0.75", "20", "0.0", "30", "0.0", "11", "-0.7", "21", "0.17", "31", "0.0",
                "0", "LWPOLYLINE", "8", "0", "90", "3", "70", "0",
                "10", "0.7", "20", "0.17", "10", "0.75", "20", "0.17", "10", "0.75", "20", "0.0",
                "0", "ENDSEC", "0", "EOF") + "\r\n");

            var objects = RailFigureDxfReader.ReadObjListRailFigure(file, new SiLayer("Rails", Color.Blue));

            // Two entities give two objects, so the three-vertex polyline counts as a single
            // object.
            Assert.Equal(2, objects.Count);
            // Each object's layer is replaced by the name of the layer passed in, "Rails",
            // whatever layer the file gave it.
            Assert.All(objects, o => Assert.Equal("Rails", o.Layer));
        }

        [Fact]
        public void ReadObjListRailFigure_MissingFile_GivesAnEmptyList()
        {
            // The one-argument form is used here; a file that does not exist gives an empty list
            // instead of an exception.
            Assert.Empty(RailFigureDxfReader.ReadObjListRailFigure(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dxf")));
        }
    }
}
