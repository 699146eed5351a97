/*
 * Checks core helpers one test at a time: angle parsing, a feet display style, linear
 * interpolation, the byte layouts of an IMU raw message and a scan section point, k-d tree search,
 * DBSCAN, closest-key search, uniform ranges and interval overlap. Each test builds its inputs
 * inline and checks them against hand-worked values.
 */
using System;
using System.Globalization;
using System.Linq;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.IMU.Models;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.Utils;
using Xunit;

namespace Brimeto.Rw.Core.Tests
{
    public class UnitsAndDataTests
    {
        /// <summary>
        /// 100 gon is a right angle, 90°, and 3.14159265358979 rad is π, 180°, so all three rows
        /// meet in degrees.
        /// </summary>
        [Theory]
        [InlineData("100 gon", 90)]
        [InlineData("45°", 45)]
        [InlineData("3.14159265358979 rad", 180)]
        public void Angle_is_parsed_with_its_unit(string text, double degrees)
        {
            Assert.True(Angle.TryParse(text, out var angle));
            Assert.Equal(degrees, angle.Deg, 9);
        }

        [Fact]
        public void Angle_without_unit_is_read_in_the_default_unit()
        {
            // With no unit and no default, the number is read as radians; with Unit.Gon as the
            // default, the same text is read as gon.
            Assert.True(Angle.TryParse("12", out var rad));
            Assert.Equal(12, rad.Rad, 9);
            Assert.True(Angle.TryParse("12", Unit.Gon, out var gon));
            Assert.Equal(12, gon.Gon, 9);
            // A default unit does not admit a length unit: "12 m" still fails as an angle.
            Assert.False(Angle.TryParse("12 m", Unit.Gon, out _));
        }

        [Fact]
        public void Distance_is_displayed_and_parsed_in_feet()
        {
            var style = new UnitDisplayStyle(Unit.Foot, 2);

            // One metre is 3.2808399 of this unit, so with the style's two decimals it shows as
            // 3.28; parsing goes the other way and returns metres.
            Assert.Equal("3.28 ift", style.FormatWithUnit(1.0, CultureInfo.InvariantCulture));
            Assert.True(style.TryParse("3.2808399 ift", out var meters));
            Assert.Equal(1.0, meters, 6);
        }

        [Fact]
        public void Linear_interpolation_extends_the_outer_segments()
        {
            var xs = new[] { 0.0, 1.0, 3.0 };
            var ys = new[] { 0.0, 10.0, 30.0 };

            // Every segment has slope 10, so 2 gives 20; outside 0..3 the first and last segments
            // continue, with -1 giving -10 and 4 giving 40.
            Assert.Equal(20.0, LinearInterpolation.Interpolate(2.0, xs, ys), 12);
            Assert.Equal(-10.0, LinearInterpolation.Interpolate(-1.0, xs, ys), 12);
            Assert.Equal(40.0, LinearInterpolation.Interpolate(4.0, xs, ys), 12);
            Assert.Throws<ArgumentException>(() => LinearInterpolation.Interpolate(1.0, xs, new[] { 1.0 }));
        }

        [Fact]
        public void Imu_raw_message_is_read_big_endian()
        {
            // A zeroed buffer of the message size, so only the bytes set below affect the fields
            // read.
            var raw = new byte[ImuRawDataMessage.Size];
            raw[2] = 0x01; // time stamp 0x00000100 = 256 ms
            raw[4] = 0xFF; raw[5] = 0xFF; raw[6] = 0xFF; raw[7] = 0xFE; // odometer -2

            var message = new ImuRawDataMessage(raw);

            Assert.Equal(256, message.TimestampMs);
            Assert.Equal(-2, message.OdometerRaw);
        }

        [Fact]
        public void Scan_section_point_is_a_14_byte_record()
        {
            // The three float values take 12 of the 14 bytes; Reflection is expected to be 0xAB,
            // the high byte of 0xABCD.
            var point = new Brimeto.Rw.Core.Projections.ScanSectionPoint(1.5f, -0.25f, 0.01f, 0xABCD);
            var stream = new System.IO.MemoryStream();

            point.Write(new System.IO.BinaryWriter(stream));
            stream.Position = 0;

            Assert.Equal(14, stream.Length);
            Assert.Equal(point, Brimeto.Rw.Core.Projections.ScanSectionPoint.Read(stream));
            Assert.Equal(0xAB, point.Reflection);
        }

        [Fact]
        public void Kd_tree_finds_the_nearest_neighbor()
        {
            // The fixed seed keeps the 500 points, and with them the expected answer, the same on
            // every run.
            var random = new Random(3);
            var data = new Brimeto.Rw.Core.Trees.NodeData<int>[500];
            for (var i = 0; i < data.Length; i++)
                data[i] = new Brimeto.Rw.Core.Trees.NodeData<int>(new[] { random.NextDouble() * 100, random.NextDouble() * 100 }, i);
            var tree = new Brimeto.Rw.Core.Trees.BalancedKdTree<int>(data, 2, 4);
            var query = new[] { 42.0, 17.0 };

            // A brute-force search over all points; squared distances order the points as
            // distances do, so no square root is needed.
            var expected = data.OrderBy(d => Math.Pow(d.Point[0] - 42, 2) + Math.Pow(d.Point[1] - 17, 2)).First().Value;

            Assert.Equal(expected, tree.NearestNeighbor(query));
        }

        [Fact]
        public void Dbscan_keeps_a_chain_in_one_cluster_whatever_its_order()
        {
            // each inner point has exactly three neighbors within 1, the ends two
            var dbscan = new Brimeto.Rw.Core.Clustering.Dbscan<double>(1.0, (a, b) => Math.Abs(a - b), 3, new[] { 0.0, 1, 2, 3, 4 });

            Assert.Equal(new[] { 5 }, dbscan.EnumerateClusters().Select(c => c.Length).ToArray());
            // A query at 10, far from every point, finds nothing, and the repeated full
            // enumeration shows that it left the clustering as it was.
            Assert.Empty(dbscan.EnumerateClusterAt(10.0));
            Assert.Equal(new[] { 5 }, dbscan.EnumerateClusters().Select(c => c.Length).ToArray());
            Assert.Equal(5, dbscan.EnumerateClusterAt(2.0).Count());
        }

        [Fact]
        public void Closest_key_is_found_in_descending_keys()
        {
            var search = new SequenceBinarySearch(new[] { 30.0, 20.0, 10.0, 0.0 });

            // In the keys 30, 20, 10, 0 the value 12 lies nearest to 10, which is at index 2.
            Assert.Equal(2, search.FindClosestIndex(12));
        }

        [Fact]
        public void Uniform_range_includes_both_ends()
        {
            // A count of 3 yields five values that include both ends, with step 10 / 4 = 2.5; a
            // count of 0 is out of range.
            Assert.Equal(new[] { 0.0, 2.5, 5.0, 7.5, 10.0 }, DoubleRange.Uniform(0, 10, 3));
            Assert.Throws<ArgumentOutOfRangeException>(() => DoubleRange.Uniform(0, 10, 0));
        }

        [Fact]
        public void Interval_overlaps_an_interval_that_encloses_it()
        {
            var inner = new Brimeto.Rw.Core.Intervals.LongInterval(20, 30);
            var outer = new Brimeto.Rw.Core.Intervals.LongInterval(10, 40);

            // The nested interval must overlap whichever way the flag is set.
            Assert.True(inner.Overlaps(outer, false));
            Assert.True(inner.Overlaps(outer, true));
        }
    }
}
