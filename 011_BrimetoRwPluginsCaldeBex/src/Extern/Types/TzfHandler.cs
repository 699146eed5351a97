/*
 * Wraps the native file handle as a single pointer, passed by value to every TZF call.
 */
using System;
using System.Runtime.InteropServices;

namespace Brimeto.Rw.Plugins.CaldeBex.Extern.Types
{    /// <summary>Maps to a a native <c>TzfHandler</c></summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct TzfHandler
    {
        /// <summary>A void pointer.</summary>
        public IntPtr handler;
    }
}
