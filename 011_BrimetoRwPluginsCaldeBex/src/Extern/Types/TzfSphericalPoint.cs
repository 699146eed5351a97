/*
 * One native point in spherical form, with range in millimetres, laid out sequentially.
 */
using System.Runtime.InteropServices;

namespace Brimeto.Rw.Plugins.CaldeBex.Extern.Types
{/// <summary>A struct representing a unit measurement from a laser scanner in spherical coordinates.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct TzfSphericalPoint
    {
        /// <summary>range in mm</summary>
        public float RangeMm;
        public float HorizontalAngle;
        public float VerticalAngle;
    }
}
