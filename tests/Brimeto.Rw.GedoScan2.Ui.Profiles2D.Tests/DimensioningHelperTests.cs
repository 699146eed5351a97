using System.Linq;
using Brimeto.Rw.GedoScan2.Ui.Profiles2D.Helper;
using Brimeto.Rw.OxyPlotExtensions;
using Brimeto.Rw.OxyPlotExtensions.Annotations;
using OxyPlot;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Tests
{
    public class DimensioningHelperTests
    {
        // A 2 m wide, 4 m high clearance outline, given closed as the plot stores it.
        private static DimensioningHelper Helper(DimensioningDirection direction)
        {
            var clearance = new GedoScanOfficePolyLineAnnotation { EntityLayer = "Clearance" };
            clearance.Points.AddRange(new[]
            {
                new DataPoint(-1, 0), new DataPoint(1, 0), new DataPoint(1, 4), new DataPoint(-1, 4), new DataPoint(-1, 0)
            });
            return new DimensioningHelper(clearance)
            {
                DimensioningDirection = direction,
                OffsetHorizontalDimensioning = 1,
                OffsetVerticalDimensioning = 0.5
            };
        }

        [Fact]
        public void Nearest_point_dimension_between_outline_and_polyline_gives_their_distance()
        {
            var polyLine = new[] { new DataPoint(2, -1), new DataPoint(3, 5) };
            var distance = double.MaxValue;

            var points = Helper(DimensioningDirection.NearestPointAutomatic).GetAbsoluteNearestDimensioningPoints(polyLine, ref distance);

            // The outline corner (1, 0) is 7 / sqrt(37) from the slanted polyline.
            Assert.Equal(7 / System.Math.Sqrt(37), distance, 9);
            Assert.Equal(new DataPoint(1, 0), points[0]);
            Assert.Equal(distance, System.Math.Sqrt(System.Math.Pow(points[1].X - 1, 2) + System.Math.Pow(points[1].Y, 2)), 9);
        }

        // A vertical wall 2 m right of the outline and a horizontal one 2 m above it: the
        // perpendicular from an outline corner is shorter than any corner-to-corner distance.
        [Theory]
        [InlineData(3, -1, 3, 5, 1, 0, 3, 0)]
        [InlineData(-3, 6, 3, 6, 1, 4, 1, 6)]
        public void Nearest_point_dimension_to_a_vertical_or_horizontal_wall_is_perpendicular(
            double x1, double y1, double x2, double y2, double fromX, double fromY, double toX, double toY)
        {
            var distance = double.MaxValue;

            var points = Helper(DimensioningDirection.NearestPointAutomatic).GetAbsoluteNearestDimensioningPoints(new[] { new DataPoint(x1, y1), new DataPoint(x2, y2) }, ref distance);

            Assert.Equal(2, distance, 9);
            Assert.Equal(new[] { new DataPoint(fromX, fromY), new DataPoint(toX, toY) }, points);
        }

        [Fact]
        public void Horizontal_dimensioning_samples_both_sides_at_each_height_step()
        {
            var points = Helper(DimensioningDirection.HorizontalAutomatic).GetDimensioningPoints();

            // Heights 0, 1, 2 and 3 (the top is not reached); at 0 the bottom edge adds its ends.
            Assert.Equal(new[] { 0.0, 1, 2, 3 }, points.Select(p => p.Y).Distinct().OrderBy(y => y));
            Assert.All(points.Where(p => p.Y > 0), p => Assert.Equal(1, System.Math.Abs(p.X), 9));
            Assert.Equal(2, points.Count(p => p.Y == 2));
        }
    }
}
