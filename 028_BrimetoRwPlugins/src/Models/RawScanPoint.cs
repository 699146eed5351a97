/*
 * Immutable point as read from a scanner file. Its 16-bit reflection can be read back as a byte or
 * as a 0-to-1 intensity, and a validity test rejects zero timestamps and all-zero coordinates.
 */
using System.Globalization;

namespace Brimeto.Rw.Plugins.Models
{
    /// <summary>
    /// Represents a scan point in raw format as captured by the scanner.
    /// </summary>
    public readonly struct RawScanPoint
    {
        public readonly long Timestamp;
        public readonly int ScanLine;
        public readonly double X;
        public readonly double Y;
        public readonly double Z;
        public readonly ushort ReflectionHiRes;

        private const ushort MinReflection = 4096; // corresponds to byte min reflection of one

        /// <summary>
        /// The byte goes into the high byte: 20 becomes 5120, and Reflection later returns 20.
        /// </summary>
        public RawScanPoint(long timestamp, int scanLine, double x, double y, double z, byte reflection)
            : this(timestamp, scanLine, x, y, z, (ushort) (reflection << 8))
        {
        }

        public RawScanPoint(long timestamp, int scanLine, double x, double y, double z, ushort reflection)
        {
            Timestamp = timestamp;
            ScanLine = scanLine;
            X = x;
            Y = y;
            Z = z;
            // Anything below 4096 is raised to 4096, so byte inputs under 16 read back as 16 and
            // Intensity never drops below about 0.0625.
            ReflectionHiRes = reflection < MinReflection ? MinReflection : reflection; // paranoia check
        }

        public byte Reflection => (byte) (ReflectionHiRes >> 8);

        public float Intensity => ReflectionHiRes / (float) ushort.MaxValue;

        public bool IsValid
        {
            get
            {
                // The DBX runtime explicitly checks against the following zero values
                if (Timestamp == 0L)
                {
                    return false;
                }

                // A point is invalid when its timestamp is zero or when X, Y and Z are all exactly
                // zero; any single nonzero coordinate makes it valid.
                if (X.Equals(0f))
                {
                    if (Y.Equals(0f))
                    {
                        return !Z.Equals(0f);
                    }
                }

                return true;
            }
        }

        public override string ToString()
        {
            if (!IsValid)
                return "INVALID SCAN POINT";

            return string.Format(CultureInfo.InvariantCulture,
                "[{0:F} {1:F} {2:F}] refl={3:F0}% line={4}", X, Y, Z, Intensity * 100f, ScanLine);
        }
    }
}
