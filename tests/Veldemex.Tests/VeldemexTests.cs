/*
 * Unit tests for several libraries. They cover a Helmert transformation fitted from point pairs
 * matched by ID and a CRC32 hash fed block by block. They also cover a log reader that groups
 * continuation lines under a timestamp, distance and angle units with their text and config forms,
 * trolley measurement lists read from semicolon files, and track elements read from .tra files.
 * Each test builds its own inputs, writing them to GetTempFileName paths where a file is needed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Alignment;
using RenlaRex.Trafo;
using RenlaRex.TrolleyList;
using Veldemex.Hash;
using Veldemex.IO.Logging;
using Veldemex.Units;
using Xunit;

namespace Veldemex.Tests
{
    public class HelmertTrafoTests
    {
        /// <summary>
        /// Four points with IDs 1 to 4. A new list is built on each call, so each fit gets fresh
        /// objects.
        /// </summary>
        private static List<Point> Old()
        {
            return new List<Point>
            {
                new Point("1", 0, 0, 0, ""), new Point("2", 100, 0, 0, ""),
                new Point("3", 100, 50, 0, ""), new Point("4", 0, 80, 0, "")
            };
        }

        [Fact]
        public void FitOfPointPairsGivesTranslationScaleAndRotation()
        {
            // Builds the new points by a known similarity transform with scale 1.5 and rotation
            // 0.3: a = 1.5·cos 0.3 ≈ 1.4330 and b = 1.5·sin 0.3 ≈ 0.4433. For example, point 2 (Y
            // 100, X 0) maps to Y 100 + 143.30 = 243.30 and X 200 − 44.33 = 155.67.
            double s = 1.5, ori = 0.3, a = s * Math.Cos(ori), b = s * Math.Sin(ori);
            var neu = new List<Point>();
            foreach (var p in Old())
                neu.Add(new Point(p.ID, 100 + a * p.Y + b * p.X, 200 + a * p.X - b * p.Y, 0, ""));

            var t = new HelmertTrafo(Old(), neu);

            Assert.Equal(100, t.Y0, 6);
            Assert.Equal(200, t.X0, 6);
            Assert.Equal(s, t.Scale, 9);
            Assert.Equal(ori, t.Orientation, 9);
            // An exact transform leaves no residual, so the first residual of the third point must
            // be zero.
            Assert.Equal(0, t.Residuals[2, 0], 6);
        }

        [Fact]
        public void SecondFitOnTheSameListsGivesTheSameOffset()
        {
            var alt = Old();
            var neu = new List<Point>();
            foreach (var p in alt)
                neu.Add(new Point(p.ID, p.Y + 100, p.X + 200, 0, ""));

            // The first fit's result is discarded. The second fit on the same lists must still
            // find the offset of 100.
            new HelmertTrafo(alt, neu);
            var t = new HelmertTrafo(alt, neu);

            Assert.Equal(100, t.Y0, 6);
            // The fits must not have changed the input: point 2 keeps its Y of 100.
            Assert.Equal(100, alt[1].Y);
        }

        [Fact]
        public void PointsWithoutCommonIdsGiveNoParameters()
        {
            // IDs 9 and 8 match none of 1 to 4, so no pair is formed and the parameters come out
            // as NaN rather than an exception.
            var neu = new List<Point> { new Point("9", 1, 2, 0, ""), new Point("8", 3, 4, 0, "") };

            var t = new HelmertTrafo(Old(), neu);

            Assert.True(double.IsNaN(t.Y0));
        }
    }

    public class HashTests
    {
        [Fact]
        public void Crc32OfTwoBlocksEqualsCrc32OfTheWhole()
        {
            // Feeds the nine ASCII digits as a 4-byte block followed by a 5-byte final block. The
            // hash must still equal the expected four bytes.
            var crc = new CRC32();
            byte[] data = Encoding.ASCII.GetBytes("123456789");

            crc.TransformBlock(data, 0, 4, null, 0);
            crc.TransformFinalBlock(data, 4, 5);

            Assert.Equal(new byte[] { 0xCB, 0xF4, 0x39, 0x26 }, crc.Hash);
        }
    }

    public class LogReaderTests
    {
        [Fact]
        public void TimestampLogGivesEachEntryWithAllItsLines()
        {
            string f = Path.GetTempFileName();
            // Three header lines of //, then entries that each start with a bracketed timestamp.
            // The indented line without a timestamp belongs to the entry before it.
            File.WriteAllLines(f, new[] { "//****", "//   Feat:1   Version:1-1   Name:Log", "//****",
                "[05/03/2024 14:05:06]   first entry", "[05/03/2024 14:05:07]   second a", "                        second b" });
            var reader = new LogReader(f);

            // Entry lines come back without the timestamp and its padding. NextEntry returns null
            // after the last entry.
            Assert.Equal(new[] { "first entry" }, reader.NextEntry().Lines);
            Assert.Equal(new[] { "second a", "second b" }, reader.NextEntry().Lines);
            Assert.Null(reader.NextEntry());
        }
    }

    public class UnitTests
    {
        [Fact]
        public void DistanceTextRoundTripInFeet()
        {
            // Clone gives a writable copy, because the invariant culture's NumberFormatInfo is
            // read-only.
            var nfi = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            var um = new UnitManager(DistEnum.FEET, AngleEnum.DEGREE, nfi);

            // Formats 1.2345 metres in feet with four decimals and the unit extension. Reading the
            // text back must return the metric value to within 0.0001.
            string text = um.BigDistanceUnit.GetValueAsString(1.2345, 4, true);

            Assert.EndsWith(um.BigDistanceUnit.Extension, text);
            Assert.Equal(1.2345, um.BigDistanceUnit.GetMetricValue(text), 0.0001);
        }

        [Fact]
        public void DistanceFormatsWithAReadOnlyNumberFormat()
        {
            // Here the read-only invariant format is passed as it is. Formatting must still work,
            // giving a dot decimal and the m suffix.
            var unit = new MeterUnit { NumberFormatInfo = CultureInfo.InvariantCulture.NumberFormat };

            Assert.Equal("1.50m", unit.GetValueAsString(1.5, 2, true));
        }

        [Fact]
        public void NegativeDmsAngleKeepsItsSignInMinutesAndSeconds()
        {
            var dms = new DmsUnit();

            // −10.1 gon is −9.09 degrees, which is −9° 5′ 24″ and is written as −9.0524. The sign
            // must carry into the minutes and seconds so that the text reads back to −10.1 gon.
            Assert.Equal(-9.0524, dms.GetValue(-10.1), 9);
            Assert.Equal(-10.1, dms.GetAngleInGons(dms.GetValueAsString(-10.1, 4, true)), 9);
        }

        [Fact]
        public void ConfigStringRestoresUnits()
        {
            var nfi = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            var um = new UnitManager(DistEnum.US_FEET, AngleEnum.DMS, nfi);
            var other = new UnitManager(DistEnum.METRIC, AngleEnum.GON, nfi);

            // The config string of one manager, loaded into a manager with other units, must
            // reproduce the same string. Malformed text returns false.
            Assert.True(other.FromConfigString(um.ToConfigString()));
            Assert.Equal(um.ToConfigString(), other.ToConfigString());
            Assert.False(other.FromConfigString("A?B"));
        }
    }

    public class TrolleyListTests
    {
        private static string Write(params string[] lines)
        {
            string f = Path.GetTempFileName();
            File.WriteAllLines(f, lines);
            return f;
        }

        [Fact]
        public void ReadsMeasurementsAndComputesVelocity()
        {
            // The first record carries flag 1 and the sync name P1, and the rest are measurements.
            // The fourth field rises by 0.2 for each 100000 step of the third, so the expected
            // result is velocity 2.0 with sigma 0.
            string f = Write("1;P1;0;0.0;0;0", "0;;1000000;0.0;0.10;1.435", "0;;1100000;0.2;0.10;1.435", "0;;1200000;0.4;0.20;1.436");
            string err = "";

            var list = TrolleyItemList.ReadFromFile(f, ref err);
            double vel = 0, sigma = 0;

            Assert.Equal(4, list.Count);
            Assert.Equal(0, list.FindSyncPoint(SyncFlag.SyncPosition, "P1"));
            Assert.True(list.VelocityAndSigma(ref vel, ref sigma));
            Assert.Equal(2.0, vel, 6);
            Assert.Equal(0.0, sigma, 6);
        }

        [Fact]
        public void FileWithoutSemicolonsIsRefused()
        {
            string err = "";

            // Comma-separated lines are refused: the list comes back empty and the error text
            // names the ';' separator.
            var list = TrolleyItemList.ReadFromFile(Write("0,,1,2", "0,,3,4"), ref err);

            Assert.Empty(list);
            Assert.Contains("';'", err);
        }

        [Fact]
        public void InclinationFilterSmoothsAStepSymmetrically()
        {
            var lines = new List<string>();
            // Twenty records whose inclination steps from 0 to 1 between index 9 and index 10.
            for (int i = 0; i < 20; i++)
                lines.Add("0;;" + (i * 100000) + ";" + (i * 0.1).ToString(CultureInfo.InvariantCulture) + ";" + (i < 10 ? "0" : "1") + ";1.435");
            string err = "";
            var list = TrolleyItemList.ReadFromFile(Write(lines.ToArray()), ref err);

            // A window of 10 with three equal weights must keep the ends at 0 and 1 and blur the
            // step evenly: index 10 must mirror index 9 about 0.5, with index 9 strictly between
            // 0.01 and 0.99.
            var filtered = list.FilterInclination(10, new List<double> { 1, 1, 1 });

            Assert.Equal(0, filtered[0].Incl, 9);
            Assert.Equal(1, filtered[19].Incl, 9);
            Assert.Equal(1 - filtered[9].Incl, filtered[10].Incl, 9);
            Assert.InRange(filtered[9].Incl, 0.01, 0.99);
        }
    }

    public class RouteAlignmentTests
    {
        [Fact]
        public void ArcFromTraFileGivesPointAndDirection()
        {
            string f = Path.GetTempFileName();
            // One arc record whose last value is the length 50π, written with the round-trip
            // format so no digits are lost. The asserts below match a quarter circle of radius
            // 100.
            File.WriteAllLines(f, new[] { "# arc", "Formatversion 1 m", "B 100 0 0 0 0 " + (50 * Math.PI).ToString("R", CultureInfo.InvariantCulture) });
            TRSElem[] tra = MathFunc.ReadTra(f);
            MathFunc.PruefeTRA(tra, 0.01, 0.01, 0.01);
            double y = 0, x = 0, t = 0, r = 0;

            // Evaluated at station 50π, the end of the arc, the point lands at (100, 100) and the
            // direction value at 100.
            MathFunc.TraBerechnung(tra, 50 * Math.PI, 0, 0.001, ref y, ref x, ref t, ref r);

            Assert.Equal(100, y, 6);
            Assert.Equal(100, x, 6);
            Assert.Equal(100, t, 6);
            // Station 200 lies beyond the element's end at 50π ≈ 157.08, so the calculation throws
            // ArithmeticException.
            Assert.Throws<ArithmeticException>(() => MathFunc.TraBerechnung(tra, 200, 0, 0.001, ref y, ref x, ref t, ref r));
        }

        [Fact]
        public void ClothoidParameterGivesEndRadius()
        {
            char code = ' ';
            double r1 = 0, r2 = 0;

            // With radius 200, parameter 100 and length 50: 1/r2 = 1/200 + 50/100² = 0.005 + 0.005
            // = 0.01, so r2 = 100.
            MathFunc.KParamToRadius2(200, 100, 50, ref code, ref r1, ref r2);

            Assert.Equal(100, r2, 9);
            Assert.Equal('K', code);
        }

        [Fact]
        public void TraLineWithMissingValuesIsAFormatError()
        {
            string f = Path.GetTempFileName();
            File.WriteAllLines(f, new[] { "B 100 0 0" });

            // A record with too few values makes ReadTra throw FormatException instead of
            // returning a partial element.
            Assert.Throws<FormatException>(() => MathFunc.ReadTra(f));
        }
    }
}
