/*
 * Stand-in for the SDE engine binding's value types in Brimeto.Sde.Ext (point, vector, axis-aligned
 * box, colour). Only the members the project calls.
 */
using System;

namespace Brimeto.Sde.Ext
{
    public struct Point3D
    {
        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    public struct Vector3D
    {
        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    /// <summary>Axis-aligned box: corner X, Y, Z and the sizes along the axes.</summary>
    public struct Rect3D
    {
        public Rect3D(double x, double y, double z, double sizeX, double sizeY, double sizeZ)
        {
            X = x;
            Y = y;
            Z = z;
            SizeX = sizeX;
            SizeY = sizeY;
            SizeZ = sizeZ;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double SizeX { get; set; }
        public double SizeY { get; set; }
        public double SizeZ { get; set; }

        public override string ToString() => $"({X}, {Y}, {Z}) + ({SizeX}, {SizeY}, {SizeZ})";
    }

    /// <summary>RGB colour, channels 0 to 255.</summary>
    public struct Color
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public byte A { get; set; }

        public static Color FromRgb(byte r, byte g, byte b) => new Color { R = r, G = g, B = b, A = 255 };
    }
}
