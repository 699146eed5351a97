/*
 * Activates the registration-free COM manifest that ships with the VELNONOR SDK in the plug-in's
 * platform folder (x64 or x86), so that the SDK objects created on this thread come from the files
 * beside the plug-in rather than from the registry. Created and disposed on the dispatcher thread.
 * Win32 activation contexts exist on Windows only; elsewhere there is nothing to activate.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Brimeto.Rw.Plugins.VelnonorScannerPlugin.Impl.RegFreeCom
{
    /// <summary>
    /// Creates a Win32 activation context from a manifest in the x64 or x86 folder beside the
    /// assembly, activates it in the constructor, and deactivates and releases it in Dispose. When
    /// several manifests are there, the first in sorted order is used. _context holds the handle
    /// and _cookie holds the activation that Dispose undoes. A failed create or activate throws and
    /// leaves nothing active. Off Windows, _context stays invalid and Dispose does nothing.
    /// </summary>
    internal sealed class ManifestActivationContext : IDisposable
    {
        /// <summary>
        /// InvalidHandle means "nothing to release": it is the value before creation, off Windows
        /// and after release, so a repeated Dispose returns early.
        /// </summary>
        private IntPtr _context = InvalidHandle;
        /// <summary>
        /// DeactivateActCtx needs the cookie that ActivateActCtx returns.
        /// </summary>
        private IntPtr _cookie;

        /// <summary>
        /// CreateActCtxW signals failure with INVALID_HANDLE_VALUE, which is -1.
        /// </summary>
        private static readonly IntPtr InvalidHandle = new IntPtr(-1);

        /// <summary>
        /// If the assembly location has no directory, the path becomes just "x64" or "x86",
        /// relative to the current directory.
        /// </summary>
        public static string PlatformDependentPath =>
            Path.Combine(Path.GetDirectoryName(typeof(ManifestActivationContext).Assembly.Location) ?? string.Empty,
                Environment.Is64BitProcess ? "x64" : "x86");

        public ManifestActivationContext()
        {
            if (!OperatingSystem.IsWindows())
                return;

            // A missing folder is handled like a folder without manifests, and both end in
            // FileNotFoundException.
            var manifest = Directory.Exists(PlatformDependentPath)
                ? Directory.GetFiles(PlatformDependentPath, "*.manifest").OrderBy(f => f).FirstOrDefault()
                : null;
            if (manifest == null)
                throw new FileNotFoundException("No COM manifest found in " + PlatformDependentPath);

            // cbSize must be the marshalled struct size, and the flag makes Windows read
            // lpAssemblyDirectory.
            var actCtx = new ACTCTX
            {
                cbSize = Marshal.SizeOf<ACTCTX>(),
                lpSource = manifest,
                lpAssemblyDirectory = PlatformDependentPath,
                dwFlags = ACTCTX_FLAG_ASSEMBLY_DIRECTORY_VALID,
            };
            _context = CreateActCtx(ref actCtx);
            if (_context == InvalidHandle)
                throw new Win32Exception(Marshal.GetLastWin32Error(), "CreateActCtx failed for " + manifest);
            // On a failed activation the context is released and reset here, because a throwing
            // constructor returns no object that could be disposed.
            if (!ActivateActCtx(_context, out _cookie))
            {
                // The error code is read before any further native call.
                var error = Marshal.GetLastWin32Error();
                ReleaseActCtx(_context);
                _context = InvalidHandle;
                throw new Win32Exception(error, "ActivateActCtx failed for " + manifest);
            }
        }

        public void Dispose()
        {
            if (_context == InvalidHandle)
                return;
            DeactivateActCtx(0, _cookie);
            ReleaseActCtx(_context);
            _context = InvalidHandle;
        }

        private const uint ACTCTX_FLAG_ASSEMBLY_DIRECTORY_VALID = 0x004;

        /// <summary>
        /// Field order and Unicode strings follow ACTCTXW, and unset fields marshal as zero or
        /// null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ACTCTX
        {
            public int cbSize;
            public uint dwFlags;
            public string lpSource;
            public ushort wProcessorArchitecture;
            public ushort wLangId;
            public string lpAssemblyDirectory;
            public string lpResourceName;
            public string lpApplicationName;
            public IntPtr hModule;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CreateActCtxW")]
        private static extern IntPtr CreateActCtx(ref ACTCTX actctx);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ActivateActCtx(IntPtr hActCtx, out IntPtr lpCookie);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeactivateActCtx(uint dwFlags, IntPtr lpCookie);

        [DllImport("kernel32.dll")]
        private static extern void ReleaseActCtx(IntPtr hActCtx);
    }
}
