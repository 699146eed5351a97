// Stand-in for the netDxf package (not served by any registry): vectors, colours, line weights and
// the header, unit and table types that the repo's DXF code calls.
using System;
using System.Collections.Generic;
using netDxf.Units;

namespace netDxf
{
    public struct Vector2
    {
        public Vector2(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Vector3
    {
        public Vector3(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    /// <summary>AutoCAD colour index: 0 = by block, 256 = by layer, 1..255 the palette.</summary>
    public class AciColor
    {
        public AciColor(short index) { Index = index; }
        public short Index { get; }
        /// <summary>
        /// In this stub Default is index 256, the by-layer value. In netDxf, AciColor.Default is
        /// index 7 (white), and by-layer is the separate ByLayer member.
        /// </summary>
        public static AciColor Default => new AciColor(256);
        public static AciColor Red => new AciColor(1);
        public static AciColor Yellow => new AciColor(2);
        public static AciColor Green => new AciColor(3);
        public static AciColor FromCadIndex(short index) => new AciColor(index);

        /// <summary>Index of the palette colour nearest to the given RGB value.</summary>
        public static byte RgbToAci(byte r, byte g, byte b)
        {
            byte best = 7;
            var bestDistance = double.MaxValue;
            for (var i = 1; i < 256; i++)
            {
                var (pr, pg, pb) = Palette(i);
                double d = (pr - r) * (pr - r) + (pg - g) * (pg - g) + (pb - b) * (pb - b);
                if (d < bestDistance) { bestDistance = d; best = (byte)i; }
            }
            return best;
        }

        // The standard palette: 1..9 named colours, 10..249 24 hues in steps of 15 degrees with five
        // brightness levels, full (even) and half (odd) saturation, 250..255 greys.
        static (int, int, int) Palette(int i)
        {
            switch (i)
            {
                case 1: return (255, 0, 0);
                case 2: return (255, 255, 0);
                case 3: return (0, 255, 0);
                case 4: return (0, 255, 255);
                case 5: return (0, 0, 255);
                case 6: return (255, 0, 255);
                case 7: return (255, 255, 255);
                case 8: return (128, 128, 128);
                case 9: return (192, 192, 192);
            }
            if (i >= 250)
            {
                var grey = 51 + (i - 250) * 40;
                return (grey, grey, grey);
            }
            var hue = (i / 10 - 1) * 15.0;
            var k = i % 10;
            var value = new[] { 1.0, 0.8, 0.6, 0.5, 0.3 }[k / 2];
            var saturation = k % 2 == 0 ? 1.0 : 0.5;
            var c = value * saturation;
            var x = c * (1 - Math.Abs(hue / 60 % 2 - 1));
            var m = value - c;
            (double r, double g, double b) = hue < 60 ? (c, x, 0d) : hue < 120 ? (x, c, 0d) : hue < 180 ? (0d, c, x)
                : hue < 240 ? (0d, x, c) : hue < 300 ? (x, 0d, c) : (c, 0d, x);
            return ((int)((r + m) * 255), (int)((g + m) * 255), (int)((b + m) * 255));
        }
    }

    /// <summary>Line weight in hundredths of a millimetre; negative values are the DXF specials.</summary>
    public enum Lineweight
    {
        /// <summary>
        /// The stub defines only the three special values. The netDxf enum also names each standard
        /// weight, from W0 up to W211.
        /// </summary>
        ByLayer = -1,
        ByBlock = -2,
        Default = -3
    }

    public class RasterVariables
    {
        public ImageUnits Units { get; set; } = ImageUnits.Millimeters;
    }

    public class Viewport
    {
        public Vector2 ViewCenter { get; set; }
    }
}

namespace netDxf.Header
{
    /// <summary>DXF file versions, ordered by age, with their $ACADVER names.</summary>
    public enum DxfVersion
    {
        Unknown = 0,
        AutoCad12 = 1009,
        AutoCad2000 = 1015,
        AutoCad2004 = 1018,
        AutoCad2007 = 1021,
        AutoCad2010 = 1024,
        AutoCad2013 = 1027,
        AutoCad2018 = 1032
    }

    public class HeaderVariables
    {
        public DxfVersion AcadVer { get; set; } = DxfVersion.AutoCad2000;
        public DrawingUnits InsUnits { get; set; } = DrawingUnits.Unitless;
        public LinearUnitType LUnits { get; set; } = LinearUnitType.Decimal;
        public AngleUnitType AUnits { get; set; } = AngleUnitType.DecimalDegrees;
        public short LUprec { get; set; } = 4;
    }
}

namespace netDxf.Units
{
    /// <summary>Values of the $INSUNITS header variable.</summary>
    public enum DrawingUnits
    {
        /// <summary>
        /// The stub leaves out several $INSUNITS codes that netDxf also names, such as 8 for
        /// microinches, 9 for mils, and 11 to 20, from angstroms to parsecs.
        /// </summary>
        Unitless = 0,
        Inches = 1,
        Feet = 2,
        Miles = 3,
        Millimeters = 4,
        Centimeters = 5,
        Meters = 6,
        Kilometers = 7,
        Yards = 10,
        USSurveyFeet = 21,
        USSurveyInch = 22,
        USSurveyYard = 23,
        USSurveyMile = 24
    }

    public enum ImageUnits
    {
        Unitless = 0,
        Millimeters = 1,
        Centimeters = 2,
        Meters = 3,
        Kilometers = 4,
        Inches = 5,
        Feet = 6,
        Yards = 7,
        Miles = 8
    }

    public enum LinearUnitType
    {
        Scientific = 1,
        Decimal = 2,
        Engineering = 3,
        Architectural = 4,
        Fractional = 5
    }

    public enum AngleUnitType
    {
        DecimalDegrees = 0,
        DegreesMinutesSeconds = 1,
        Gradians = 2,
        Radians = 3
    }
}

namespace netDxf.Tables
{
    public class Layer
    {
        public Layer(string name) { Name = name; }
        public string Name { get; }
        public AciColor Color { get; set; } = new AciColor(7);
        public Lineweight Lineweight { get; set; } = Lineweight.Default;
        public Linetype Linetype { get; set; } = Linetype.Continuous;
    }

    public class Linetype
    {
        public Linetype(string name) { Name = name; }
        public string Name { get; }
        public static Linetype Continuous => new Linetype("Continuous");
    }

    public class TextStyle
    {
        public TextStyle(string name, string fontFamilyName) { Name = name; FontFamilyName = fontFamilyName; }
        public string Name { get; }
        public string FontFamilyName { get; set; }
        public static TextStyle Default => new TextStyle("Standard", "simplex.shx");
        internal TextStyle Clone() => new TextStyle(Name, FontFamilyName);
    }

    public enum DimensionStyleTextVerticalPlacement
    {
        Centered = 0,
        Above = 1,
        Outside = 2,
        JIS = 3,
        Below = 4
    }

    public class DimensionStyle
    {
        public DimensionStyle(string name) { Name = name; }
        public string Name { get; }
        public double ArrowSize { get; set; } = 0.18;
        public double ExtLineExtend { get; set; } = 0.18;
        public double ExtLineOffset { get; set; } = 0.0625;
        public double TextHeight { get; set; } = 0.18;
        public double TextOffset { get; set; } = 0.09;
        public AciColor TextColor { get; set; } = AciColor.Default;
        public DimensionStyleTextVerticalPlacement TextVerticalPlacement { get; set; }
        public bool FitDimLineForce { get; set; }
        public double DimScaleOverall { get; set; } = 1;
        public bool SuppressLinearTrailingZeros { get; set; }
        public static DimensionStyle Default => new DimensionStyle("Standard");
        internal DimensionStyle Clone() => (DimensionStyle)MemberwiseClone();
    }
}

namespace netDxf.Blocks
{
    public class Block
    {
        public Block(string name) { Name = name; }
        public string Name { get; }
        public List<Entities.EntityObject> Entities { get; } = new List<Entities.EntityObject>();
    }
}
