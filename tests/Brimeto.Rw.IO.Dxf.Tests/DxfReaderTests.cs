/*
 * Writes small DXF drawings with netDxf and reads them back with the clearance profile, rail
 * geometry and platform geometry readers, and also runs BadUnitsCorrection. Save sets the
 * drawing's INSUNITS and version before the entities are stored, so each test controls the unit
 * scaling and the version checks that the readers apply. The tests check the conversion to metres,
 * closing vertices, arcs, chained lines, choice of reader by file extension and the errors raised
 * for unusable drawings.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.IO.Dxf;
using Brimeto.Rw.IO.Dxf.Legacy;
using netDxf;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Units;
using Xunit;

namespace Brimeto.Rw.IO.Dxf.Tests
{
    public sealed class DxfReaderTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own temporary folder,
        /// and Dispose deletes it with everything in it.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("dxf-tests").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        private string Save(string name, DrawingUnits units, DxfVersion version, params EntityObject[] entities)
        {
            var doc = new DxfDocument();
            // INSUNITS decides how the readers scale coordinates; AcadVer is the version that the
            // rail reader checks.
            doc.DrawingVariables.InsUnits = units;
            doc.DrawingVariables.AcadVer = version;
            foreach (var e in entities)
                doc.Entities.Add(e);
            var file = Path.Combine(_dir, name);
            Assert.True(doc.Save(file));
            return file;
        }

        [Fact]
        public void ClearanceProfile_WrittenInMillimetres_IsReadBackInMetresWithoutTheClosingVertex()
        {
            // The outline is closed by repeating its first vertex in mm. The reader divides by
            // 1000 and drops the repeated vertex, leaving four points whose bounds are -1..1 by
            // 0..3.
            var file = Save("profile.dxf", DrawingUnits.Millimeters, DxfVersion.AutoCad2000, new Polyline2D(new[]
            {
                new Polyline2DVertex(-1000, 0), new Polyline2DVertex(1000, 0), new Polyline2DVertex(1000, 3000),
                new Polyline2DVertex(-1000, 3000), new Polyline2DVertex(-1000, 0)
            }));

            var profile = ClearanceProfileReader.Read(file);

            Assert.Equal(new[] { new[] { -1.0, 0 }, new[] { 1.0, 0 }, new[] { 1.0, 3 }, new[] { -1.0, 3 } }, profile.Points);
            Assert.Equal((-1.0, 0.0, 1.0, 3.0), (profile.Bounds.MinX, profile.Bounds.MinY, profile.Bounds.MaxX, profile.Bounds.MaxY));
        }

        [Fact]
        public void ClearanceProfile_ArcVertexKeepsCentreAndRadius()
        {
            // bulge 1 is a half circle from (1, 0) to (-1, 0) around the origin, counterclockwise
            var file = Save("arc.dxf", DrawingUnits.Meters, DxfVersion.AutoCad2004, new Polyline2D(new[]
            {
                new Polyline2DVertex(1, 0, 1), new Polyline2DVertex(-1, 0), new Polyline2DVertex(0, -1)
            }));

            var arc = ClearanceProfileReader.Read(file).Points[0];

            // An arc vertex is stored as five numbers instead of two. For the start (1, 0), the
            // centre at the origin and the radius 1 these are 1, 0, 0, 0, 1; rounding to 9 places
            // removes the floating error of the bulge calculation.
            Assert.Equal(5, arc.Length);
            Assert.Equal(new[] { 1.0, 0, 0, 0, 1 }, arc.Select(v => Math.Round(v, 9)));
        }

        [Fact]
        public void ClearanceProfile_3DPolylineAtAnElevationGivesStraightSides()
        {
            // Every vertex sits at z = 500 mm. The elevation is dropped and the points equal those
            // of the flat profile. This outline has no repeated closing vertex.
            var file = Save("profile3d.dxf", DrawingUnits.Millimeters, DxfVersion.AutoCad2000, new Polyline3D(new[]
            {
                new Vector3(-1000, 0, 500), new Vector3(1000, 0, 500), new Vector3(1000, 3000, 500), new Vector3(-1000, 3000, 500)
            }));

            Assert.Equal(new[] { new[] { -1.0, 0 }, new[] { 1.0, 0 }, new[] { 1.0, 3 }, new[] { -1.0, 3 } }, ClearanceProfileReader.Read(file).Points);
        }

        [Fact]
        public void ClearanceProfile_LooseLinesAreChainedInEitherDirection()
        {
            // The second line is drawn backwards, from (1, 1) to (1, 0), but it still links to the
            // first at (1, 0). The third closes the loop back to (0, 0).
            var file = Save("lines.dxf", DrawingUnits.Meters, DxfVersion.AutoCad2000,
                new Line(new Vector3(0, 0, 0), new Vector3(1, 0, 0)),
                new Line(new Vector3(1, 1, 0), new Vector3(1, 0, 0)),
                new Line(new Vector3(1, 1, 0), new Vector3(0, 0, 0)));

            Assert.Equal(new[] { new[] { 1.0, 0 }, new[] { 1.0, 1 }, new[] { 0.0, 0 } }, ClearanceProfileReader.Read(file).Points);

            // The two lines share no end point, so no chain can be formed and reading fails.
            var broken = Save("broken.dxf", DrawingUnits.Meters, DxfVersion.AutoCad2000,
                new Line(new Vector3(0, 0, 0), new Vector3(1, 0, 0)),
                new Line(new Vector3(5, 5, 0), new Vector3(6, 6, 0)));
            Assert.Throws<InvalidDataException>(() => ClearanceProfileReader.Read(broken));
        }

        [Fact]
        public void ClearanceProfile_ReaderIsChosenByExtension()
        {
            var csv = Path.Combine(_dir, "profile.csv");
            // The CSV reader skips the "#" line, splits fields on ";" and reads "," as the decimal
            // mark, so "-1,5" becomes -1.5.
            File.WriteAllLines(csv, new[] { "# x;y", "-1,5;0", "1,5;0", "0;4,25" });

            Assert.Equal(new[] { new[] { -1.5, 0 }, new[] { 1.5, 0 }, new[] { 0, 4.25 } }, ClearanceProfileReader.Read(csv).Points);
            var upper = Path.Combine(_dir, "upper.CSV");
            // The extension is matched without regard to case, so ".CSV" also picks the CSV
            // reader.
            File.Copy(csv, upper);
            Assert.Equal(3, ClearanceProfileReader.Read(upper).Points.Length);
            // profile.txt does not exist, yet the error is NotSupportedException, so the extension
            // is checked before any file is opened.
            Assert.Throws<NotSupportedException>(() => ClearanceProfileReader.Read(Path.Combine(_dir, "profile.txt")));
            Assert.Equal("DXF File|*.dxf|Comma Separated File|*.csv", ClearanceProfileReader.GetFilterString());
        }

        [Fact]
        public void RailGeometry_IsReadFromAnOpenPolylineOfANewerDrawing()
        {
            var outline = new[] { new Vector3(0, 0, 0), new Vector3(0, 20, 0), new Vector3(70, 20, 0) };
            // The open outline is 70 mm wide in mm units, so the left bounds span about 0.07 m.
            // The rail name is the file name without its extension.
            var file = Save("rail.dxf", DrawingUnits.Millimeters, DxfVersion.AutoCad2004, new Polyline3D(outline));

            var rail = RailGeometryReader.Read(file);

            Assert.Equal("rail", rail.Name);
            Assert.InRange(rail.BoundsLeft.MaxX - rail.BoundsLeft.MinX, 0.069, 0.0701);
            // A closed polyline is rejected, and so is the same open outline saved as an
            // AutoCad2000 drawing.
            Assert.Throws<InvalidDataException>(() => RailGeometryReader.Read(Save("closed.dxf", DrawingUnits.Millimeters, DxfVersion.AutoCad2004, new Polyline3D(outline, true))));
            Assert.Throws<InvalidDataException>(() => RailGeometryReader.Read(Save("old.dxf", DrawingUnits.Millimeters, DxfVersion.AutoCad2000, new Polyline3D(outline))));
        }

        [Fact]
        public void RailGeometry_3DPolylineAtAnElevationKeepsItsHeight()
        {
            // Raising the outline to z = 100 mm leaves its 20 mm height in y unchanged at 0.02 m.
            var outline = new[] { new Vector3(0, 0, 100), new Vector3(0, 20, 100), new Vector3(70, 20, 100) };
            var rail = RailGeometryReader.Read(Save("rail3d.dxf", DrawingUnits.Millimeters, DxfVersion.AutoCad2004, new Polyline3D(outline)));

            Assert.InRange(rail.BoundsLeft.MaxY - rail.BoundsLeft.MinY, 0.019, 0.0201);
        }

        [Fact]
        public void PlatformGeometry_TakesTheOutlineAndTheOffsetPoint()
        {
            // The open outline is the platform shape. The separate point entity at (1500, 760) mm
            // becomes the point of interest in metres.
            var file = Save("platform.dxf", DrawingUnits.Millimeters, DxfVersion.AutoCad2004,
                new Polyline2D(new[] { new Polyline2DVertex(0, 0), new Polyline2DVertex(0, 760), new Polyline2DVertex(1500, 760) }),
                new Point(1500, 760, 0));

            var platform = PlatformGeometryReader.Read(file);

            Assert.Equal(new Point2D(1.5, 0.76), platform.PointOfInterest);
            Assert.True(platform.RasterPoints().Count() > 1000);
            // A drawing without the point entity cannot give a point of interest and is rejected.
            Assert.Throws<InvalidDataException>(() => PlatformGeometryReader.Read(Save("nopoint.dxf", DrawingUnits.Millimeters, DxfVersion.AutoCad2004,
                new Polyline2D(new[] { new Polyline2DVertex(0, 0), new Polyline2DVertex(0, 760) }))));
        }

        [Fact]
        public void BadUnitsCorrection_RewritesInsUnitsToMetres()
        {
            var file = Save("units.dxf", DrawingUnits.Millimeters, DxfVersion.AutoCad2000, new Point(1, 2, 0));
            // Before the correction, the INSUNITS value of the drawing reads as millimetres.
            Assert.Equal(Unit.Millimeter, DxfDocument.Load(file).GetDistanceUnit());

            Assert.True(BadUnitsCorrection.ConvertAnyUnitToMeters(file));

            var doc = DxfDocument.Load(file);
            Assert.Equal(Unit.Meter, doc.GetDistanceUnit());
            // Only the unit header changes: the point keeps X = 1, so the coordinates are not
            // rescaled.
            Assert.Equal(1, doc.Entities.Points.Single().Position.X);
            // A file that does not exist returns false instead of throwing.
            Assert.False(BadUnitsCorrection.ConvertAnyUnitToMeters(Path.Combine(_dir, "missing.dxf")));
        }
    }
}
