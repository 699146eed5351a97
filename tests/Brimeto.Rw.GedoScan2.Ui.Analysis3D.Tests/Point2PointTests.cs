using System.Runtime.CompilerServices;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Point2PointMeasurement;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Tests
{
    /// <summary>
    /// The point-to-point tool measures between two typed points.
    /// </summary>
    public class Point2PointTests
    {
        [Fact]
        public void TypedPointsGiveDirectHorizontalAndHeightDistances()
        {
            // The dock base constructor localizes its title through WPF, which this runtime lacks;
            // the measuring itself needs no WPF, so the tool is made without running constructors.
            var tool = (Point2PointMeasurementTool)RuntimeHelpers.GetUninitializedObject(typeof(Point2PointMeasurementTool));
            tool.PointAEasting = 100; tool.PointANorthing = 200; tool.PointAElevation = 10;
            tool.PointBEasting = 103; tool.PointBNorthing = 204; tool.PointBElevation = 22;

            Assert.Equal(13, tool.Distance3D, 9);
            Assert.Equal(5, tool.DistanceHorizontal, 9);
            Assert.Equal(-12, tool.DistanceHeight, 9);   // A minus B
            // Typed points hold no track projection, so there is no distance across the track.
            Assert.True(double.IsNaN(tool.DistanceHorizontalPerpendicularToTrack));
        }
    }
}
