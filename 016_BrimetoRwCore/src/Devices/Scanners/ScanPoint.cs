/*
 * Defines compact 2D and 3D scan point structs whose coordinates can be read either as a whole
 * point or as separate doubles. Each also carries a 16-bit reflection value, exposed as a 0-to-1
 * intensity.
 */
using System.Globalization;
using System.Runtime.InteropServices;

using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.Scanners
{
    /// <summary>
    /// Explicit layout places Point2D at offset 0, the same as X, with Y at 8, so both views read
    /// the same bytes; Reflection sits after them at 16.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public readonly struct ScanPoint2D
    {
        /// <summary>
        /// Calling this() zeroes all fields first, so every field is definitely assigned even
        /// though only one of the overlapping views is written.
        /// </summary>
        public ScanPoint2D(Point2D point, ushort reflection)
            : this()
        {
            Point2D = point;
            Reflection = reflection;
        }

        /// <summary>
        /// Scales a 0-to-1 reflection to 0..65535 and truncates. For example, 0.5 gives 32767.5,
        /// which is stored as 32767 and read back by Intensity as about 0.49999.
        /// </summary>
        public ScanPoint2D(double x, double y, float reflection)
            : this(x, y, (ushort)(reflection * 65535f))
        {
            X = x;
            Y = y;
            Reflection = (ushort)(reflection * 65535f);
        }

        public ScanPoint2D(double x, double y, ushort reflection)
            : this()
        {
            X = x;
            Y = y;
            Reflection = reflection;
        }

        [field: FieldOffset(0)] public readonly Point2D Point2D;
        [field: FieldOffset(0)] public readonly double X;
        [field: FieldOffset(8)] public readonly double Y;

        [field: FieldOffset(16)] public readonly ushort Reflection;

        public float Intensity => Reflection / 65535f;

        /// <summary>
        /// For X 1.2, Y -0.5 and intensity 0.5 this prints "[+1.200 -0.500]  50%". The percentage
        /// is rounded, right-aligned to three characters and formatted with the invariant culture.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0:+0.000;-0.000} {1:+0.000;-0.000}] {2,3:F0}%", X, Y, Intensity * 100);
        }
    }

    [StructLayout(LayoutKind.Explicit)]
    public readonly struct ScanPoint3D
    {
        public ScanPoint3D(Point3D point, ushort reflection)
            : this()
        {
            Point = point;
            Reflection = reflection;
        }

        public ScanPoint3D(double x, double y, double z, float reflection)
            : this()
        {
            X = x;
            Y = y;
            Z = z;
            Reflection = (ushort)(reflection * 65535f);
        }

        public ScanPoint3D(double x, double y, double z, ushort reflection)
            : this()
        {
            X = x;
            Y = y;
            Z = z;
            Reflection = reflection;
        }

        /// <summary>
        /// Uses the same overlap as the 2D struct: Point starts at offset 0 with X, Y and Z follow
        /// at 8 and 16, and Reflection sits at 24.
        /// </summary>
        [field: FieldOffset(0)] public readonly Point3D Point;
        [field: FieldOffset(0)] public readonly double X;
        [field: FieldOffset(8)] public readonly double Y;
        [field: FieldOffset(16)] public readonly double Z;

        [field: FieldOffset(24)] public readonly ushort Reflection;

        public float Intensity => Reflection / 65535f;

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0:+0.000;-0.000} {1:+0.000;-0.000} {2:+0.000;-0.000}] {3,3:F0}%", X, Y, Z, Intensity * 100);
        }
    }
}
