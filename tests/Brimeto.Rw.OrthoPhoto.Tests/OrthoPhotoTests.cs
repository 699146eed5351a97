/*
 * Tests the orthophoto pipeline: reading and writing image metadata as text, parsing two kinds of
 * camera calibration file, the camera pose taken from a track annotation, and projecting an image
 * onto a plane with an external program. Each test gets a fresh temporary directory that Dispose
 * deletes; the metadata reader resolves relative image paths against it, and the file-based tests
 * write their inputs there. The projection tests set the static EyeWayTool.Exe, and LoggingAction
 * where the command line is checked, then check the written output or the thrown message.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices.Cameras;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Metadata;
using Brimeto.Rw.Core.Track.Metadata.ChainageData;
using Brimeto.Rw.Core.Track.Metadata.Generic;
using Brimeto.Rw.Core.Track.Metadata.Generic.Annotations;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.OrthoPhoto;
using Brimeto.Rw.OrthoPhoto.Gedo;
using Brimeto.Rw.OrthoPhoto.IO;
using Brimeto.Rw.OrthoPhoto.Riegl;
using Brimeto.Rw.OrthoPhoto.Terra;
using Xunit;

namespace Brimeto.Rw.OrthoPhoto.Tests
{
    public sealed class OrthoPhotoTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own directory.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("orthophoto").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Fixed metadata with a single tangential distortion coefficient; the read-back test
        /// expects it padded with a zero to two values.
        /// </summary>
        private ImageMetadata Metadata(string imageFile, bool isPanorama = true) => new(
            imageFile, new Size(4000, 3000), new Point2D(2012.5, 1492), 3.45e-6, new Vector2D(0.0085, 0.0086),
            new[] { 0.1, -0.02, 0.003 }, new[] { 1e-4 }, new Point3D(1000.25, 2000.5, 301.125),
            new Vector3D(0, 1, 0), new Vector3D(0, 0, 1), false, isPanorama);

        [Fact]
        public void ImageMetadata_WrittenAndReadBack_KeepsEveryValue()
        {
            var written = Metadata(Path.Combine(_dir, "img 1.jpg"));
            var text = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after disposing the writer flushes it, so it
            // can be rewound and read.
            using (var w = new StreamWriter(text, leaveOpen: true))
                ImageMetadataSerializer.Write(new[] { written, written.CloneWithNewPath("img2.jpg") }, w);
            text.Position = 0;

            var read = ImageMetadataSerializer.Read(new StreamReader(text), _dir).ToArray();

            Assert.Equal(2, read.Length);
            var m = read[0];
            Assert.Equal(written.ImageFile, m.ImageFile);
            Assert.Equal(written.ImageDimensions, m.ImageDimensions);
            Assert.Equal(written.PrincipalPoint, m.PrincipalPoint);
            Assert.Equal(written.PixelSize, m.PixelSize);
            Assert.Equal(written.FocalLength, m.FocalLength);
            Assert.Equal(written.RadialDistortion, m.RadialDistortion);
            // The single written coefficient comes back as two values, the second one zero.
            Assert.Equal(new[] { 1e-4, 0 }, m.TangentialDistortion);
            Assert.Equal(written.CameraPosition, m.CameraPosition);
            Assert.Equal(written.CameraDirectionForward, m.CameraDirectionForward);
            Assert.Equal(written.CameraDirectionUp, m.CameraDirectionUp);
            Assert.True(m.IsPanorama);
            Assert.False(m.IsAutomaticImageDuringMovement);
            // a relative image path is resolved against the project directory
            Assert.Equal(Path.Combine(_dir, "img2.jpg"), read[1].ImageFile);
        }

        [Fact]
        public void ImageMetadata_Read_StopsAtTheFirstMalformedLine()
        {
            // Three data lines after a header comment line; the second has "ten" in a numeric
            // field, and the third is valid but comes after it.
            var text = "#ImageFile;...\n" +
                       "\"a.jpg\";10;20;5;10;0.001;0.01;0.01;0;0;1;2;3;0;1;0;0;0;1\n" +
                       "\"b.jpg\";ten;20;5;10;0.001;0.01;0.01;0;0;1;2;3;0;1;0;0;0;1\n" +
                       "\"c.jpg\";10;20;5;10;0.001;0.01;0.01;0;0;1;2;3;0;1;0;0;0;1\n";

            var read = ImageMetadataSerializer.Read(new StreamReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text))), _dir).ToArray();

            // Only a.jpg comes back: reading ends at the bad line, so the valid c.jpg after it is
            // never returned.
            var m = Assert.Single(read);
            Assert.Equal(Path.Combine(_dir, "a.jpg"), m.ImageFile);
            Assert.False(m.IsPanorama);
        }

        /// <summary>
        /// A straight track running north along the Y axis with the given cant, and one image
        /// annotation at local station 50.
        /// </summary>
        private static BSplineTrack AnnotatedTrack(double inclination)
        {
            // Every point gets the same inclination, so the whole track has a constant cant.
            var data = Enumerable.Range(0, 41)
                .Select(i => new TrackDataPoint(0, 5.0 * i, 0, inclination, 1.435, Side.Left, Side.Left))
                .ToList();
            var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
            var chainage = new ChainageLine(data.Select(d => new Point3D(d.Easting, d.Northing, d.Elevation)), 1000, 1200);
            var metadata = new TrackMetadata(new ChainageMetadataItemBase[0], new IntervalMetadataItemBase[0],
                new GenericMetadata[] { new TrackAnnotationMetadata(new TrackAnnotation[] { new TrackImageAnnotation(50, "img.jpg", false, null) }) });
            return new BSplineTrack(local, chainage, metadata);
        }

        [Fact]
        public void GedoCameraCalculator_KeepsTheCameraFixedToTheTrackOnACantedSection()
        {
            var camGeo = new CameraGeometry { RotationX = 0.3, RotationY = 0.2, RotationZ = 0.5 };
            var scanGeo = ScanGeometry.FromTemplate(ScannerType.BrimetoTX8);
            // Works out the camera view and up directions for the annotation and expresses them in
            // the track frame as dot products with the track's right, forward and up vectors at
            // that station.
            double[] PoseInTrackFrame(BSplineTrack track)
            {
                Assert.True(GedoCameraCalculator.TryCreate(track, camGeo, scanGeo, out var calc));
                Assert.True(calc.TryGetAnnotation("img.jpg", out var annotation));
                // The first out value, the camera position, is not needed for the orientation
                // check.
                Assert.True(calc.TryCalculate(annotation, out _, out var dir, out var up));
                Assert.True(track.TryEvaluateAtLocalStation(annotation.LocalStation, out var t));
                return new[]
                {
                    dir.DotProduct(t.DirectionRight), dir.DotProduct(t.DirectionForward), dir.DotProduct(t.DirectionUpwards),
                    up.DotProduct(t.DirectionRight), up.DotProduct(t.DirectionForward), up.DotProduct(t.DirectionUpwards)
                };
            }

            var level = PoseInTrackFrame(AnnotatedTrack(0));
            var canted = PoseInTrackFrame(AnnotatedTrack(0.1));

            // Equal components to nine decimals on the level and the canted track show that the
            // camera turns with the track.
            for (int i = 0; i < level.Length; i++)
                Assert.Equal(level[i], canted[i], 9);
        }

        [Fact]
        public void RieglCamFile_ReadsParametersInTheirOrder()
        {
            var file = Path.Combine(_dir, "cam.cam");
            File.WriteAllLines(file, new[]
            {
                "[GENERAL]", "model=EOS", "serial=42", "",
                "[PARAMETERS]", "fx=1234.5", "fy=1235.5", "k0=0.1", "k1=0.2", "k2=0.3", "k3=0.4",
                "cx=2000", "cy=1500", "p0=0.01", "p1=0.02"
            });

            // fx and fy form FocalLength, cx and cy the principal point, k0 to k3 the radial terms
            // and p0 and p1 the tangential terms, each list in file order.
            Assert.True(RieglCamFile.TryParseRieglCamFile(file, out var cam));
            Assert.Equal("EOS", cam.Model);
            Assert.Equal("42", cam.Serial);
            Assert.Equal(new Vector2D(1234.5, 1235.5), cam.FocalLength);
            Assert.Equal(new Point2D(2000, 1500), cam.PrincipalCenter);
            Assert.Equal(new[] { 0.1, 0.2, 0.3, 0.4 }, cam.RadialDistortions);
            Assert.Equal(new[] { 0.01, 0.02 }, cam.TangentialDistortions);

            // A file that stops at an empty fy value must not parse.
            File.WriteAllLines(file, new[] { "[GENERAL]", "model=EOS", "serial=42", "", "[PARAMETERS]", "fx=1234.5", "fy=" });
            Assert.False(RieglCamFile.TryParseRieglCamFile(file, out _));
        }

        [Fact]
        public void TerraCamFile_ConvertsPixelSizeAndDistortion()
        {
            var file = Path.Combine(_dir, "cam.csv");
            File.WriteAllLines(file, new[]
            {
                string.Join(';', Enumerable.Range(0, 16).Select(i => "h" + i)),
                "cam;0.1;0.2;1.5;90;0;-45;0.0085;2464;12;-8;0.01;-0.02;0.003;x;3.45"
            });

            // The parse turns pixel size 3.45 into 0.00345 (divided by 1000) and negates the three
            // radial terms, so 0.01 becomes -0.01.
            Assert.True(TerraCamFile.TryParse(file, out var cam));
            Assert.Equal(new Vector3D(0.1, 0.2, 1.5), cam.RelativeCameraPosition);
            Assert.Equal(90, cam.Omega.Deg, 9);
            Assert.Equal(-45, cam.Kappa.Deg, 9);
            Assert.Equal(2464, cam.FocalLengthPx);
            Assert.Equal(new Vector2D(12, -8), cam.PrincipalPointOffset);
            Assert.Equal(new[] { -0.01, 0.02, -0.003 }, cam.RadialDistortion);
            Assert.Equal(0.00345, cam.PixelSize, 12);

            // A file with only two columns is rejected.
            File.WriteAllLines(file, new[] { "a;b", "1;2" });
            Assert.False(TerraCamFile.TryParse(file, out _));
        }

        [Fact]
        public void Project_RunsTheRectificationProgramAndWritesTheOrthoPhoto()
        {
            var image = Path.Combine(_dir, "img.jpg");
            File.WriteAllBytes(image, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            var output = Path.Combine(_dir, "ortho.jpg");
            string log = null;
            // Exe is static, so each test sets the path of the program beside the test assembly,
            // with the .exe suffix only on Windows.
            EyeWayTool.Exe = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "eyeway_standalone.exe" : "eyeway_standalone");
            // Keeps the last logged text, which holds the command line given to the program.
            EyeWayTool.LoggingAction = s => log = s;

            EyeWayTool.Project(Metadata(image), new OrthoPhotoTargetPlane(new Point3D(1000, 2010, 300), new Vector3D(0, 1, 0), new Vector3D(0, 0, 1)),
                new OrthoPhotoDimensions(-2, 2, -0.5, 1.5, 0.01), output);

            // The bounds -2, 2, -0.5, 1.5 are passed as one quoted, semicolon-separated -r
            // argument.
            Assert.Contains(" -r \"-2;2;-0.5;1.5\"", log);
            var png = File.ReadAllBytes(output);
            // 0x89 is the first byte of the PNG signature.
            Assert.Equal(0x89, png[0]);
            // The PNG header stores width and height big-endian in bytes 16 to 23: (2 - (-2)) /
            // 0.01 = 400 pixels wide and (1.5 - (-0.5)) / 0.01 = 200 pixels high.
            Assert.Equal(400, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
            Assert.Equal(200, (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
        }

        [Fact]
        public void Project_ProgramFailure_ThrowsWithItsMessage()
        {
            EyeWayTool.Exe = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "eyeway_standalone.exe" : "eyeway_standalone");
            var image = Path.Combine(_dir, "img.jpg");
            File.WriteAllBytes(image, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });

            // A negative pixel size of -0.01 makes the program fail, and its error text comes back
            // as the ApplicationException message.
            var ex = Assert.Throws<ApplicationException>(() => EyeWayTool.Project(Metadata(image),
                new OrthoPhotoTargetPlane(new Point3D(0, 0, 0), new Vector3D(0, 1, 0), new Vector3D(0, 0, 1)),
                new OrthoPhotoDimensions(-2, 2, -0.5, 1.5, -0.01), Path.Combine(_dir, "ortho.jpg")));
            Assert.Contains("pixel size", ex.Message);
        }
    }
}
