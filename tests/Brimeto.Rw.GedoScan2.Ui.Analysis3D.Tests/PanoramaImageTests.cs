/*
 * Checks PanoramaViewTool.FindClosest with a single image placed on the track axis at a chosen
 * northing, against the position at local station 10 of the straight test track.
 */
using System;
using System.Drawing;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PanoramaViewTool;
using Brimeto.Rw.OrthoPhoto;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Tests
{
    /// <summary>
    /// The panorama tool picks the image nearest the track position, within 1 m of local station.
    /// </summary>
    public class PanoramaImageTests
    {
        /// <summary>
        /// Image metadata at (0, northing, 2) with its direction vectors along +Y and +Z; all other
        /// arguments are fixed.
        /// </summary>
        private static ImageMetadata ImageAt(double northing) =>
            new ImageMetadata("pano.jpg", new Size(100, 50), new Point2D(50, 25), 0.001, new Vector2D(1, 1),
                Array.Empty<double>(), Array.Empty<double>(), new Point3D(0, northing, 2),
                new Vector3D(0, 1, 0), new Vector3D(0, 0, 1), false, true);

        [Fact]
        public void LoneImageFarFromThePositionIsNotShown()
        {
            var track = ProfileTextOutputTests.StraightTrack();
            var position = track.EvaluateAtLocalStation(10);

            // An image at northing 10.5 is found and one at 60 is not, although each is the only
            // candidate.
            Assert.True(PanoramaViewTool.FindClosest(new[] { ImageAt(10.5) }, track, position, out _));
            Assert.False(PanoramaViewTool.FindClosest(new[] { ImageAt(60) }, track, position, out _));
        }
    }
}
