/*
 * Holds one native point in millimetres as three floats in sequential layout, and exposes it in
 * metres as doubles. For example, an Xmm of 1500 gives an X of 1.5. `ToString` prints metres with
 * three decimals using the invariant culture.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Brimeto.Rw.Plugins.CaldeBex.Extern.Types
{
    /// <summary>A struct for containing a unit measurement from a laser scanner (in millimeters along the X,Y,Z axes).</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct TzfXyzPoint
    {
        /// <summary>The X value in millimeters.</summary>
        public float Xmm;
        /// <summary>The Y value in millimeters.</summary>
        public float Ymm;
        /// <summary>The Z value in millimeters.</summary>
        public float Zmm;

        public double X => Xmm/1000f;

        public double Y => Ymm/1000f;

        public double Z => Zmm/1000f;

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "[{0:F3}m {1:F3}m {2:F3}m]", X, Y, Z);
        }
    }
}
