/*
 * Writes small DXF drawings with netDxf into a temporary directory, then reads them back with
 * GroundCoilGeometryReader at a 1 cm sampling step. The tests check the geometry name, its bounds,
 * how many outline samples it has and its measurement point. They also check that a drawing in
 * millimetres comes out in metres, and that an outline which does not quite close is still
 * sampled. xUnit creates a new instance for each test, so each test gets its own directory, and
 * Dispose deletes it.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Bellerio.GedoScanOfficeTool.IODxf;
using netDxf;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Units;
using Xunit;

namespace Brimeto.Bellerio.GedoScanOfficeTool.Tests
{
    public sealed class GroundCoilGeometryReaderTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("coil").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Draws a 0.5 m x 0.3 m rectangle as an open polyline whose last vertex goes back to
        /// (closingX, 0), plus one point entity at the centre. With the default closingX of 0, the
        /// outline closes exactly.
        /// </summary>
        private string Save(double closingX = 0)
        {
            var doc = new DxfDocument();
            doc.DrawingVariables.InsUnits = DrawingUnits.Meters;
            doc.DrawingVariables.AcadVer = DxfVersion.AutoCad2000;
            doc.Entities.Add(new Polyline2D(new[]
            {
                new Polyline2DVertex(0, 0), new Polyline2DVertex(0.5, 0), new Polyline2DVertex(0.5, 0.3),
                new Polyline2DVertex(0, 0.3), new Polyline2DVertex(closingX, 0)
            }));
            doc.Entities.Add(new Point(0.25, 0.15, 0));
            var file = Path.Combine(_dir, "coil.dxf");
            Assert.True(doc.Save(file));
            return file;
        }

        [Fact]
        public void CoilShape_ReadFromDxf_GivesRasterisedOutlineAndMeasurementPoint()
        {
            var geometry = GroundCoilGeometryReader.Read(Save(), 0.01);

            // The name comes from the file name "coil.dxf" without its extension.
            Assert.Equal("coil", geometry.Name);
            var size = geometry.GetSize();
            // Bounds in the order max X, min X, max Y, min Y.
            Assert.Equal(0.5, size[0], 6);
            Assert.Equal(0, size[1], 6);
            Assert.Equal(0.3, size[2], 6);
            Assert.Equal(0, size[3], 6);
            // The outline is sampled every 1 cm along its 1.6 m perimeter.
            Assert.True(geometry.RasterPoints().Count() >= 150);
            // The DXF point entity becomes the only measurement point. Its coordinates are read
            // from the tuple's point field.
            var measured = Assert.Single(geometry.MeasurementPoints).point;
            Assert.Equal(0.25, measured.X, 6);
            Assert.Equal(0.15, measured.Y, 6);
        }

        [Fact]
        public void CoilShape_DrawnInMillimetres_GivesOutlineAndMeasurementPointInMetres()
        {
            var doc = new DxfDocument();
            // Because the units are set to millimetres, the reader has to scale every coordinate
            // by 0.001. For example, 500 mm becomes 0.5 m.
            doc.DrawingVariables.InsUnits = DrawingUnits.Millimeters;
            doc.DrawingVariables.AcadVer = DxfVersion.AutoCad2000;
            doc.Entities.Add(new Polyline2D(new[]
            {
                new Polyline2DVertex(0, 0), new Polyline2DVertex(500, 0), new Polyline2DVertex(500, 300), new Polyline2DVertex(0, 300)
            }));
            doc.Entities.Add(new Point(250, 150, 0));
            var file = Path.Combine(_dir, "coil-mm.dxf");
            Assert.True(doc.Save(file));

            var geometry = GroundCoilGeometryReader.Read(file, 0.01);

            var size = geometry.GetSize();
            Assert.Equal(0.5, size[0], 6);
            Assert.Equal(0.3, size[2], 6);
            var measured = Assert.Single(geometry.MeasurementPoints).point;
            Assert.Equal(0.25, measured.X, 6);
            Assert.Equal(0.15, measured.Y, 6);
        }

        [Fact]
        public void CoilShape_WhoseClosingVertexMissesTheStartByATenthOfAMillimetre_IsStillRasterised()
        {
            // A 0.1 mm gap between the last vertex and the start must still count as a closed
            // outline, so it gets the same number of samples.
            var geometry = GroundCoilGeometryReader.Read(Save(closingX: 0.0001), 0.01);

            Assert.True(geometry.RasterPoints().Count() >= 150);
        }
    }
}
