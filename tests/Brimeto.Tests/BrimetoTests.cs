/*
 * Exercises railway alignment computations on small synthetic inputs. DesignAlignmentTests writes
 * three text files to the temp folder: plan elements (.tdt), grade points (.hdt) and rail values
 * (.udt). It loads them as an AstCalcAlignment and checks point conversion, bearing, radius, cant,
 * main points and the project range, plus vertical rounding, grade trimming and a refused element.
 * PrecamberTests round-trips records through PrecamberWriter and PrecamberReader and feeds them to
 * PrecamberCalculator. SplineTrackAlignmentTests wrap a straight BSplineTrack in a
 * BSplineTrackAlignment and convert points both ways.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ASTCalc;
using Brimeto.Rw.JalneLin;
using Brimeto.Rw.JalneLin.Alignments;
using Brimeto.Rw.JalneLin.Interfaces;
using Brimeto.Rw.JalneLin.IO.Export;
using Brimeto.Rw.JalneLin.IO.Import;
using Brimeto.Rw.JalneLin.Mainpoints;
using Brimeto.Rw.JalneLin.Precamber;
using Xunit;

namespace Brimeto.Tests
{
    /// <summary>
    /// A straight of 100 m heading east from (1000, 2000), then a clothoid of 50 m to radius 200 to
    /// the right; grade 1 %; the right rail is raised to 0.1 m along the clothoid.
    /// </summary>
    public class DesignAlignmentTests
    {
        /// <summary>
        /// Radians to gon (400 gon per circle), so a bearing change in radians can be added to
        /// bearings given in gon.
        /// </summary>
        private const double Rho = 200 / Math.PI;

        /// <summary>
        /// Writes the lines to a uniquely named temporary file with the given extension and returns
        /// its path; the file is left in place after the test.
        /// </summary>
        private static string File(string ext, params string[] lines)
        {
            string f = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext);
            System.IO.File.WriteAllLines(f, lines);
            return f;
        }

        private static AstCalcAlignment Load(string tdt)
        {
            // Heights 100 at station 0 and 101.5 at 150 give the 1 % grade; the rail values keep
            // ±0.75 and raise the right one to 0.1 between stations 100 and 150.
            string hdt = File(".hdt", "1", "0 100 0", "150 101.5 0");
            string udt = File(".udt", "0 -0.75 0 0.75 0 0", "100 -0.75 0 0.75 0 0", "150 -0.75 0 0.75 0.1 0");
            return new AstCalcAlignment(false, false, false, false, false, false, tdt, "", hdt, udt, "", VerticalCurveType.PARABOLA, 100);
        }

        /// <summary>
        /// The last two rows match the class summary: straight from station 0 at (1000, 2000),
        /// bearing 100 gon, 100 m long; then from station 100 an element of 50 m ending at radius
        /// 200.
        /// </summary>
        private static string Tdt()
        {
            return File(".tdt",
                "0 0 0 0 0 0 0 0",
                "0 1000 2000 100 0 100 0 0",
                "100 1100 2000 100 2 50 0 200");
        }

        [Fact]
        public void PointsCurvatureAndCantAlongTheAlignment()
        {
            var a = Load(Tdt());

            var onStraight = a.Align2Cart(50, 0, 0, 1.435, 1.5);
            var endOfSpiral = a.Align2Cart(150, 0, 0, 1.435, 1.5);

            Assert.Equal(1050, onStraight.RefLinePoint.East, 6);
            Assert.Equal(2000, onStraight.RefLinePoint.North, 6);
            // 100 + 1 % × 50 m = 100.5.
            Assert.Equal(100.5, onStraight.RefLinePoint.Elevation, 6);
            // Clothoid with A² = 200 × 50 = 10000: x = 50 − 50⁵/(40·A⁴) = 49.921875 and y =
            // 50³/(6·A²) − 50⁷/(336·A⁶) ≈ 2.0810. y is subtracted from north because the curve
            // turns right.
            Assert.Equal(1100 + 49.921875, endOfSpiral.RefLinePoint.East, 3);
            Assert.Equal(2000 - 2.0810, endOfSpiral.RefLinePoint.North, 3);
            // The end tangent turns by L/(2R) = 50/400 = 0.125 rad; bearing grows when turning
            // right.
            Assert.Equal(100 + 0.125 * Rho, a.Bearing(150), 6);
            // 40 m into the clothoid the radius is R·L/l = 200 × 50 / 40 = 250.
            Assert.Equal(200 * 50 / 40.0, a.Radius(140), 1);
            // Station 125 is halfway up the 0 to 0.1 ramp on the right rail, so 0.05; the left
            // rail stays at 0.
            Assert.Equal(0.05, a.GetCant(125, Direction.RIGHT), 9);
            Assert.Equal(Direction.LEFT, a.HeightReferenceRail(125));
        }

        [Fact]
        public void MainPointsOfElementsAndRamps()
        {
            var points = MainpointGenerator.GetAlignmentMainPointList(Load(Tdt()));

            // The horizontal points fall on the clothoid ends and the cant points on the ends of
            // the rail ramp, both at 100 and 150.
            Assert.Equal(new[] { "100 UA", "150 UE" }, Of(points, MainpointClass.Horizontal));
            Assert.Equal(new[] { "100 RA", "150 RE" }, Of(points, MainpointClass.Cant));
        }

        /// <summary>
        /// Rounds chainage to 4 decimals and appends the point type, so lists compare as plain
        /// strings.
        /// </summary>
        private static string[] Of(IEnumerable<MainpointElement> points, MainpointClass c)
        {
            return points.Where(p => p.MainpointClass == c).Select(p => Math.Round(p.Chainage, 4) + " " + p.MainpointType).ToArray();
        }

        [Fact]
        public void ProjectRangeIsWhereAllDataExist()
        {
            var a = Load(Tdt());
            double start = double.NaN, end = double.NaN;

            // All three files end at station 150, so the range where every kind of data exists is
            // 0 to 150.
            Assert.True(a.GenerateProjectStartAndEnd(ref start, ref end));
            Assert.Equal(0, start, 2);
            Assert.Equal(150, end, 2);
            // A nonzero second argument is rejected with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => a.Align2Cart(50, 1, 0, 1.435, 1.5));
        }

        [Fact]
        public void VerticalRoundingReachesFollowTheCurveShape()
        {
            var prev = new global::JalneLin.Mainpoints.Internal.CTrasseVerticalItem(0, 0, false, 0, 0);
            var mid = new global::JalneLin.Mainpoints.Internal.CTrasseVerticalItem(100, 100, false, 10, 1000);
            var next = new global::JalneLin.Mainpoints.Internal.CTrasseVerticalItem(200, 200, false, 0, 0);

            Assert.True(mid.TryGetVerticalRoundingStationOffsets(prev, next, VerticalCurveType.CIRCLE, out double circleL, out _));
            Assert.True(mid.TryGetVerticalRoundingStationOffsets(prev, next, VerticalCurveType.PARABOLA, out double parabolaL, out _));
            // Same neighbours, different curve shape: the circle's reach is the parabola's 100
            // scaled by cos(atan(0.1)), about 99.50.
            Assert.Equal(100 * Math.Cos(Math.Atan(0.1)), circleL, 6);
            Assert.Equal(100, parabolaL, 6);
        }

        [Fact]
        public void TrimPastTheGradesKeepsNone()
        {
            var grades = new List<SurvComCE.CAlignmStruct.VertAlignment>
            {
                new SurvComCE.CAlignmStruct.VertAlignment(0, 100, 0),
                new SurvComCE.CAlignmStruct.VertAlignment(100, 101, 0),
                new SurvComCE.CAlignmStruct.VertAlignment(200, 102, 0)
            };

            // The grades stop at 200, so a window from 300 to 400 keeps no grade at all.
            Assert.Empty(global::JalneLin.Calculations.AlignmentTrim.GetTrimmedList(grades, 300, 400));
        }

        [Fact]
        public void StationEquationOnTheAxisIsRefused()
        {
            // The second row uses element type 11 at station 100; loading must throw a
            // GedoException with code "-1".
            string tdt = File(".tdt", "0 1000 2000 100 0 100 0 0", "100 1100 2000 100 11 90 0 0");

            var e = Assert.Throws<GedoException>(() => Load(tdt));
            Assert.Equal("-1", e.Code);
        }
    }

    public class PrecamberTests
    {
        [Fact]
        public void CsvRoundTripAndHeightDifference()
        {
            string f = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            // Records are given out of chainage order (200 before 100); read[0] is chainage 100,
            // so they come back sorted ascending.
            var records = new List<IPrecamberRecord> { new PrecamberRecord(200, 0.012, 40), new PrecamberRecord(100, 0.02, 30) };

            Assert.True(new PrecamberWriter().Write(records, f));
            var reader = new PrecamberReader();
            var read = reader.Read(f);

            Assert.Empty(reader.Errors);
            Assert.Equal(2, read.Count);
            Assert.Equal(100, read[0].Chainage, 6);
            Assert.Equal(0.02, read[0].Midspan, 6);
            Assert.Equal(30, read[0].Length, 6);
            // At the record's own chainage the height difference equals its midspan value.
            Assert.Equal(0.02, new PrecamberCalculator(read).GetHeightDiff(100), 6);
        }

        [Fact]
        public void NegativeMidspanGivesNegativeHeightDifference()
        {
            var calculator = new PrecamberCalculator(new List<IPrecamberRecord> { new PrecamberRecord(100, -0.02, 30) });

            Assert.Equal(-0.02, calculator.GetHeightDiff(100), 6);
        }

        [Fact]
        public void FailedWriteIsReported()
        {
            // A plain file stands where a folder is expected, so the path under it cannot be
            // created; Write returns false and logs one error.
            string blocker = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            System.IO.File.WriteAllText(blocker, "");
            var writer = new PrecamberWriter();

            Assert.False(writer.Write(new List<IPrecamberRecord> { new PrecamberRecord(100, 0.02, 30) }, Path.Combine(blocker, "p.csv")));
            Assert.Single(writer.Errors);
        }

        [Fact]
        public void BadLinesAreReportedAndSkipped()
        {
            string f = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            // "10,x,5" has a non-numeric field and "10,5" too few fields; each counts as one
            // error. The header line is skipped without an error, leaving only "20,1.5,4".
            System.IO.File.WriteAllLines(f, new[] { "# header", "10,x,5", "10,5", "20,1.5,4" });
            var reader = new PrecamberReader();

            var read = reader.Read(f);

            Assert.Single(read);
            Assert.Equal(2, reader.Errors.Count);
        }
    }
}

namespace Brimeto.Tests
{
    using Brimeto.Rw.Core.Track;
    using Brimeto.Rw.Core.Track.Chainage;
    using Brimeto.Rw.Core.Track.Factory;
    using Brimeto.Rw.Core.Track.Geometry;
    using Brimeto.Rw.Core.VectorMath;

    /// <summary>
    /// A spline track running straight and level north from (0, 0, 0) for 200 m, chainage 1000 to 1200.
    /// </summary>
    public class SplineTrackAlignmentTests
    {
        private static BSplineTrackAlignment Straight()
        {
            // 41 points 5 m apart make 200 m northwards, so chainage 1000 + d is d metres north;
            // 1060 lies at north 60.
            var data = Enumerable.Range(0, 41)
                .Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0, 1.435, Brimeto.Rw.Core.Side.Left, Brimeto.Rw.Core.Side.Left))
                .ToList();
            var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
            var chainage = new ChainageLine(data.Select(d => new Point3D(d.Easting, d.Northing, d.Elevation)), 1000, 1200);
            var track = new BSplineTrack(local, chainage);
            return new BSplineTrackAlignment(track, TrackType.DBNorm, "", "", "", false, "", false, "", false, "", new List<IPrecamberRecord>());
        }

        [Fact]
        public void PointsOnTheTrackBothWays()
        {
            var a = Straight();

            var onTrack = a.Align2Cart(1060, 0, 0, 1.435, 1.5);
            // Point 0.5 m east of the axis at north 60 and 0.2 m up gives station 1060, lateral
            // 0.5 and height difference 0.2.
            var measured = a.Cart2Align(new Measurement(new AIPoint("p", 0.5, 60, 0.2)), 1.435, 1.5);

            Assert.Equal(0, onTrack.RefLinePoint.East, 4);
            Assert.Equal(60, onTrack.RefLinePoint.North, 4);
            Assert.Equal(1060, measured.StationOnChainage, 4);
            Assert.Equal(0.5, measured.Lateral, 4);
            Assert.Equal(0.2, measured.DeltaH, 4);
        }

        [Fact]
        public void GaugeWithRoundingErrorIsAcceptedOnTheTrack()
        {
            // 1.4 + 0.035 is not exactly 1.435 in double arithmetic; the conversion must still
            // treat it as the track gauge.
            var onTrack = Straight().Align2Cart(1060, 0, 0, 1.4 + 0.035, 1.5);

            Assert.Equal(60, onTrack.RefLinePoint.North, 4);
        }

        [Fact]
        public void ForcedReferenceRailsApplyToPointsOnTheTrack()
        {
            var a = Straight();
            // Both reference rails are forced to the right and must appear unchanged in the
            // converted point.
            a.DirRefRail = Direction.RIGHT;
            a.ElevRefRail = Direction.RIGHT;

            var onTrack = a.Align2Cart(1060, 0, 0, 1.435, 1.5);

            Assert.Equal(Direction.RIGHT, onTrack.PositionRefLine);
            Assert.Equal(Direction.RIGHT, onTrack.HeightRefLine);
        }
    }
}
