/*
 * Exports a GeoTIFF of a one-point scan over a 2 m station range and reads it back with LibTiff.
 * The first test checks the template tag, the pixel scale, the tie points, the image size and that
 * exactly one pixel is not white. The second checks that bounds with no extent across the track
 * write no file. Each instance uses its own temporary directory both for the SDE context and for
 * the output, and Dispose deletes it.
 */
using System;
using System.IO;
using System.Linq;
using BitMiracle.LibTiff.Classic;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.GeoTiffTool;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls;
using Brimeto.Sde;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Tests
{
    /// <summary>
    /// A top-down GeoTIFF of a scan along a straight track, read back with LibTiff.
    /// </summary>
    [Collection(SdeFixture.Name)]
    public class GeoTiffExportTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("a3dtif").FullName;

        [Fact]
        public void TileHoldsTiePointsPixelScaleTemplateTagsAndTheScannedPoint()
        {
            var track = ProfileTextOutputTests.StraightTrack();
            using var context = SdeFixture.Open(_dir);
            // One point on the track centre at internal station 1011, scanned at full brightness.
            var scan = SdeFixture.WriteScan(context.Database, (0, 11, 0));
            // The template tag should come back from the file under custom tag 45000.
            var tags = new[] { new GeoTiffTag { TagName = "Operator", TagValue = "Survey team" } };

            var exported = new GeoTiffExportHelper(_dir, track, tags).ExportFile(
                new IMergeablePointSet[] { scan },
                StationRangeSelectionViewModel.CreateTemporaryIndependentModel(track, 1010, 1012),
                new Bounds2D(-1, -0.5, 1, 0.5));

            Assert.True(exported);
            var file = Assert.Single(Directory.GetFiles(_dir, "*.tif"));
            using var tif = Tiff.Open(file, "r");
            // The ASCII value is read back with a trailing NUL, which is trimmed before comparing.
            Assert.Equal("Survey team", tif.GetField((TiffTag)45000).Last().ToString().TrimEnd((char)0));
            var scale = tif.GetField((TiffTag)33550).Last().ToDoubleArray();
            // The pixel scale is 0.002 m, so each pixel covers 2 mm.
            Assert.Equal(0.002, scale[0], 9);
            var tiePoints = tif.GetField((TiffTag)33922).Last().ToDoubleArray();
            // Each tie point takes six doubles, so 18 values mean three tie points.
            Assert.Equal(18, tiePoints.Length);
            int width = tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
            int height = tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
            Assert.Equal(1000, width);      // 2 m of track at 2 mm
            Assert.Equal(1000, height);     // 2 m of bounds width at 2 mm

            var dark = 0;
            // A row buffer of width bytes assumes one byte per pixel.
            var row = new byte[width];
            for (var i = 0; i < height; i++)
            {
                tif.ReadScanline(row, i);
                // The background is 255; any byte below it is a marked pixel.
                dark += row.Count(b => b < byte.MaxValue);
            }
            // The single scanned point shows up as exactly one dark pixel.
            Assert.Equal(1, dark);
        }

        [Fact]
        public void FlatBoundsWriteNothing()
        {
            var track = ProfileTextOutputTests.StraightTrack();
            using var context = SdeFixture.Open(_dir);
            var scan = SdeFixture.WriteScan(context.Database, (0, 11, 0));

            // The bounds run from -1 to 1 along one axis but from 0 to 0 across it, so there is no
            // image height: ExportFile returns false and no .tif exists afterwards.
            var exported = new GeoTiffExportHelper(_dir, track, Array.Empty<GeoTiffTag>()).ExportFile(
                new IMergeablePointSet[] { scan },
                StationRangeSelectionViewModel.CreateTemporaryIndependentModel(track, 1010, 1012),
                new Bounds2D(-1, 0, 1, 0));

            Assert.False(exported);
            Assert.Empty(Directory.GetFiles(_dir, "*.tif"));
        }

        public void Dispose() => Directory.Delete(_dir, true);
    }
}
