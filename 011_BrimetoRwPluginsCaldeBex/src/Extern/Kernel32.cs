/*
 * Imports SetDllDirectory so that native DLLs load from a chosen folder.
 */
using System.Runtime.InteropServices;

namespace Brimeto.Rw.Plugins.CaldeBex.Extern
{
    internal static class Kernel32
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetDllDirectory(string lpPathName);
    }
}
