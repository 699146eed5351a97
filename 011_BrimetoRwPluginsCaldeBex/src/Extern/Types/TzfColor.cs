/*
 * Three sequential floats holding one colour, matching the native layout.
 */
using System.Runtime.InteropServices;

namespace Brimeto.Rw.Plugins.CaldeBex.Extern.Types
{
    /// <summary>A struct for storing a TZF image color scalar.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct TzfColor
    {
        public float Red;
        public float Green;
        public float Blue;
    }
}
