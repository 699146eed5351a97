/*
 * Stand-in for IxMilia.Dxf (outside package, not served): the value types and enumerations the
 * drawing is built from. Enumeration values are the numbers DXF writes for them.
 */
using System;

namespace IxMilia.Dxf
{
    public enum DxfAcadVersion { R2013 }

    /// <summary>$MEASUREMENT</summary>
    public enum DxfDrawingUnits { English = 0, Metric = 1 }

    /// <summary>$LUNITS, DIMUNIT</summary>
    public enum DxfUnitFormat { Decimal = 2 }

    /// <summary>$INSUNITS</summary>
    public enum DxfUnits { Unitless = 0, Meters = 6 }

    /// <summary>DIMLUNIT</summary>
    public enum DxfNonAngularUnits { Decimal = 2 }

    public struct DxfPoint
    {
        public DxfPoint(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public struct DxfVector
    {
        public DxfVector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        internal static DxfVector ZAxis { get { return new DxfVector(0, 0, 1); } }
    }

    /// <summary>
    /// An AutoCAD colour index (1..255), or 256 for "by layer".
    /// </summary>
    public sealed class DxfColor
    {
        private DxfColor(short rawValue)
        {
            RawValue = rawValue;
        }

        internal short RawValue { get; private set; }

        public static DxfColor ByLayer { get { return new DxfColor(256); } }

        internal static DxfColor FromIndex(byte index)
        {
            if (index == 0) throw new ArgumentOutOfRangeException("index");
            return new DxfColor(index);
        }
    }

    /// <summary>
    /// A line weight in 1/100 mm, or -1 "by layer", -2 "by block", -3 "standard".
    /// </summary>
    public sealed class DxfLineWeight
    {
        private DxfLineWeight(short value)
        {
            Value = value;
        }

        public short Value { get; set; }

        public static DxfLineWeight ByLayer { get { return new DxfLineWeight(-1); } }

        public static DxfLineWeight Standard { get { return new DxfLineWeight(-3); } }
    }

    public static class DxfColorHelpers
    {
        private static readonly int[][] Palette = CreatePalette();

        /// <summary>
        /// The index colour (1..255) of the default palette nearest to the RGB colour.
        /// </summary>
        public static DxfColor GetClosestDefaultIndexColor(byte r, byte g, byte b)
        {
            var best = 1;
            var bestDistance = long.MaxValue;
            for (var i = 1; i < 256; i++)
            {
                long dr = Palette[i][0] - r, dg = Palette[i][1] - g, db = Palette[i][2] - b;
                var distance = dr * dr + dg * dg + db * db;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = i;
                }
            }
            return DxfColor.FromIndex((byte)best);
        }

        /// <summary>
        /// 1..9 are the named colours; 10..249 run through 24 hues in steps of 15 degrees, each
        /// with five brightness levels in a full and a half saturated form; 250..255 are greys.
        /// </summary>
        private static int[][] CreatePalette()
        {
            var result = new int[256][];
            result[0] = new[] { 0, 0, 0 };
            int[][] named =
            {
                new[] { 255, 0, 0 }, new[] { 255, 255, 0 }, new[] { 0, 255, 0 }, new[] { 0, 255, 255 },
                new[] { 0, 0, 255 }, new[] { 255, 0, 255 }, new[] { 255, 255, 255 }, new[] { 128, 128, 128 },
                new[] { 192, 192, 192 },
            };
            for (var i = 0; i < named.Length; i++) result[i + 1] = named[i];

            double[] brightness = { 1.0, 0.65, 0.5, 0.3, 0.15 };
            for (var i = 10; i < 250; i++)
            {
                var hue = (i - 10) / 10 * 15.0;
                var level = brightness[(i % 10) / 2];
                var saturation = i % 2 == 0 ? 1.0 : 0.5;
                result[i] = FromHsv(hue, saturation, level);
            }

            int[] greys = { 51, 91, 132, 173, 214, 255 };
            for (var i = 0; i < greys.Length; i++) result[250 + i] = new[] { greys[i], greys[i], greys[i] };
            return result;
        }

        private static int[] FromHsv(double hue, double saturation, double value)
        {
            var c = value * saturation;
            var x = c * (1 - Math.Abs(hue / 60 % 2 - 1));
            var m = value - c;
            double r, g, b;
            if (hue < 60) { r = c; g = x; b = 0; }
            else if (hue < 120) { r = x; g = c; b = 0; }
            else if (hue < 180) { r = 0; g = c; b = x; }
            else if (hue < 240) { r = 0; g = x; b = c; }
            else if (hue < 300) { r = x; g = 0; b = c; }
            else { r = c; g = 0; b = x; }
            return new[] { (int)Math.Round((r + m) * 255), (int)Math.Round((g + m) * 255), (int)Math.Round((b + m) * 255) };
        }
    }
}
