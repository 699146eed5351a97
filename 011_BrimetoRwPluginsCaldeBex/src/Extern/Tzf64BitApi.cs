/*
 * Opens a scanner file through the native 64-bit TZF library and turns it into scan lines of
 * points, each with coordinates in metres, an intensity byte and a timestamp. The constructor
 * points the DLL search path at the plugin folder before any native call. It then reads the scan
 * information by filename and loads an optional `.tim` file that sits next to the scan file. The
 * native file handle is opened lazily, on first use of `Tzf`. `GetXyzScanPoints` pulls coordinates
 * and intensities for each line through native callbacks and merges them with the line's
 * timestamps. `Dispose` closes the handle only if it was ever opened.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Brimeto.Rw.Plugins.CaldeBex.Extern.Types;
using Brimeto.Rw.Plugins.CaldeBex.Internal;
using Brimeto.Rw.Plugins.Models;

namespace Brimeto.Rw.Plugins.CaldeBex.Extern
{
    /// <summary>
    /// Binary wrapper for the 64bit <c>TZF_API_x64</c> dll
    /// </summary>
    internal sealed partial class Tzf64BitApi : IBrimetoZippedScanFileApi
    {
        /// <summary>
        /// Used by every DllImport below, and also as the file name searched for when reading the
        /// DLL's version resource.
        /// </summary>
        private const string TzfApiDll = "TZF_API_x64.dll";

        /// <summary>Enable initialization only once</summary>
        private static bool _isDllDirectorySet;

        /// <summary>
        /// Caches the DLL's file version across all instances once it has been read.
        /// </summary>
        private static string _tzfDllVersion;
        /// <summary>
        /// Guards the lazy open in `Tzf`, so concurrent first callers open the file only once.
        /// </summary>
        private readonly object _lock = new object();
        readonly string _filename;
        readonly TzfScanInformation _metadata;
        private readonly ScanLineTimeStamps _timeStamps;
        bool _isInitialized;
        /// <summary>
        /// Holds a value only after `_isInitialized` is set; read it only through `Tzf`.
        /// </summary>
        TzfHandler __tzf;
        bool _isDisposed;

        internal Tzf64BitApi(string tzfFilename)
        {
            // The file must exist before anything native runs; a missing file throws here rather
            // than failing inside the library.
            if (!File.Exists(tzfFilename))
                throw new FileNotFoundException(tzfFilename);

            // This must precede the first native call, so that `TZF_API_x64.dll` resolves from the
            // plugin folder.
            SetSearchPathForDllImportDependencies();
            _filename = tzfFilename;

            // Fills `_metadata` from the filename alone, without opening a handle; the library
            // expects a zero-terminated UTF-8 name.
            TZF_GetScanInformation(StringToUtf8Bytes(tzfFilename), ref _metadata);

            // Yields null when no `.tim` file exists, which changes how `NumberScanLines` and the
            // timestamps are worked out.
            _timeStamps = ReadTimestamps(tzfFilename);
        }

        /// <inheritdoc/>
        public string Filename => _filename;
        /// <summary>
        /// The `.tim` line count wins when that file is present. Otherwise the metadata column
        /// count is used, and only if that is not positive is the file opened to ask the library.
        /// Columns count scan lines here. The checked cast throws an OverflowException above
        /// int.MaxValue.
        /// </summary>
        public int NumberScanLines => _timeStamps != null ? _timeStamps.ScanLines : checked((int)(_metadata.ScanColumnCount > 0 ? _metadata.ScanColumnCount : TZF_GetScanColumnCount(Tzf)));

        /// <inheritdoc/>
        public int NumberScanPointsPerLine => checked((int)(_metadata.ScanRowCount > 0 ? _metadata.ScanRowCount : TZF_GetScanRowCount(Tzf)));

        /// <summary>
        /// Multiplies in long so that large scans do not overflow int; for example, 20000 lines of
        /// 50000 points gives 1,000,000,000.
        /// </summary>
        public long NumPointsTotal => (long)NumberScanPointsPerLine * NumberScanLines;

        /// <summary>Access to TzfHandler. Setup the file and handler when required, initialize only first time.</summary>
        private TzfHandler Tzf
        {
            get
            {
                // Fast path without the lock once the file has been opened.
                if (_isInitialized)
                {
                    return __tzf;
                }
                lock (_lock)
                {
                    // Checked again inside the lock, because another thread may have opened the
                    // file while this one waited.
                    if (_isInitialized)
                    {
                        return __tzf;
                    }

                    // The handle is stored before the flag is set, so no caller sees the flag
                    // without a handle.
                    __tzf = LoadFile(Filename);
                    _isInitialized = true;
                }

                return __tzf;
            }
        }

        public TzfScanInformation Metadata => _metadata;

        public bool IsDisposed => _isDisposed;

        private static string GetTzfDllVersion()
        {
            try
            {
                var assemblyFile = GetTzfAssemblyFile();
                if (!assemblyFile.Exists)
                {
                    Logger.Error("Failed to load TZF assembly version");
                    return null;
                }

                // Reached only for an existing file; ProductVersion is preferred and FileVersion
                // is the fallback.
                if (assemblyFile.Exists)
                {
                    var versionInfo = FileVersionInfo.GetVersionInfo(assemblyFile.FullName);
                    if (!string.IsNullOrEmpty(versionInfo.ProductVersion))
                    {
                        return versionInfo.ProductVersion;
                    }
                    if (!string.IsNullOrEmpty(versionInfo.FileVersion))
                    {
                        return versionInfo.FileVersion;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while reading the version resource is logged and reported as null
                // rather than thrown.
                Logger.Error("Failed to load assembly version from '{0}': {1} {2}", TzfApiDll, e.GetType().Name, e.Message);
            }

            return null;
        }

        public static string ApiVersion
        {
            get
            {
                // Queries the native library on every call; only the DLL file version is cached.
                var apiVersion = TZF_GetAPIVersion();
                if (string.IsNullOrEmpty(_tzfDllVersion))
                {
                    _tzfDllVersion = GetTzfDllVersion();
                    if (string.IsNullOrEmpty(_tzfDllVersion))
                    {
                        return apiVersion.ToString();
                    }
                }

                // Joins both parts, so a file version of 3.2 with API version 7 gives "3.2_7";
                // without a file version, only "7" is returned.
                return $"{_tzfDllVersion}_{apiVersion}";
            }
        }

        private static FileInfo GetTzfAssemblyFile()
        {
            // Looks first beside the plugin assembly; a null directory becomes an empty string, so
            // the bare DLL name is tried.
            var assemblyFile = new FileInfo(Path.Combine(Path.GetDirectoryName(typeof(Tzf64BitApi).Assembly.Location) ?? string.Empty, TzfApiDll));
            if (assemblyFile.Exists)
                return assemblyFile;
            else
            {
                // Falls back to the application base directory; this file may not exist, and the
                // caller checks.
                assemblyFile = new FileInfo(Path.Combine(AppContext.BaseDirectory, TzfApiDll));
                return assemblyFile;
            }
        }

        /// <summary>Access to the native TZF_API_X64 dll.</summary>
        private static void SetSearchPathForDllImportDependencies()
        {
            if (_isDllDirectorySet)
            {
                return;
            }

            var assemblyPath = new FileInfo(typeof(Tzf64BitApi).Assembly.Location).DirectoryName;
            if (assemblyPath == null)
                throw new InvalidOperationException("assembly location has no parent");
            // The flag is set only on success, so a failed call is retried by the next instance.
            _isDllDirectorySet = Kernel32.SetDllDirectory(assemblyPath);

            if (!_isDllDirectorySet)
            {
                throw new Exception("Kernel32.dll failed to set the DLL directory");
            }
        }

        private static ScanLineTimeStamps ReadTimestamps(string filename)
        {
            var folder = Path.GetDirectoryName(filename);
            if (folder == null)
                throw new DirectoryNotFoundException(filename);
            // The timestamp file shares the scan file's base name and folder, so `site1.tzf` pairs
            // with `site1.tim`.
            var timfile = Path.GetFileNameWithoutExtension(filename) + ".tim";
            var timpath = Path.Combine(folder, timfile);
            if (File.Exists(timpath))
            {
                return new ScanLineTimeStamps(timpath);
            }

            // Without timestamps, reading still proceeds; the points get the values of a zero
            // iterator.
            Logger.Warning("Timestamp file not found: {0}", timpath);
            return null;
        }

        /// <summary>TZF_GetXYZ has a callback output parameter with a signature like this: <c>C: void (*TzfGetXyzCallback)(const TzfXyzPoint*, long, long, void*)</c>.
        /// The fourth parameter is an unused reference to some user option.
        /// </summary>
        /// <param name="tzf"></param>
        /// <param name="rows"></param>
        /// <param name="scanLine"></param>
        /// <returns>the x/y/z for the scan line</returns>
        private static TzfXyzPoint[] ReadScanLineCoords(TzfHandler tzf, long rows, long scanLine)
        {
            // Sized to the expected points per line; the callback writes into this array by index.
            var scanPoints = new TzfXyzPoint[rows];
            unsafe
            {
                // The native pointer is valid only during the callback, so the points are copied
                // out before it returns.
                TzfGetXyzCallback cb = (xyzPoint, pointCount, scanLineIndex, option) =>
                {
                    for (var pointIndex = 0; pointIndex < pointCount; pointIndex++)
                    {
                        scanPoints[pointIndex] = xyzPoint[pointIndex];
                    }
                };

                // The zero `IntPtr` fills the unused user-option argument; the delegate stays
                // referenced until the call returns.
                long ret = TZF_GetXYZ(tzf, scanLine, cb, IntPtr.Zero);

                if (ret != 0)
                {
                    // Any nonzero code, see `TzfReturnValue`, becomes a `TzfException` carrying
                    // the function name and line index.
                    throw new TzfException(ret, nameof(TZF_GetXYZ), "scanline=" + scanLine);
                }
            }

            return scanPoints;
        }

        /// <summary>TZF_GetIntensity has a callback output parameter with a signature like this: <c>C: void (*TzfGetIntensityCallback)(const float*, long, long, void*)</c>.
        /// The fourth parameter is an unused reference to some user option.
        /// </summary>
        /// <param name="tzf"></param>
        /// <param name="rows"></param>
        /// <param name="scanLine"></param>
        /// <returns>the intensities for the scan line</returns>
        private static byte[] ReadScanLineIntensity(TzfHandler tzf, long rows, long scanLine)
        {
            var intensity = new byte[rows];
            unsafe
            {
                // As we are doing the callback, the data won't hang around after the function returns.
                // Therefore, we'll use float buffer and copy into a return array.

                TzfGetIntensityCallback cb = (floatPtr, pointCount, scanLineIndex, option) =>
                {
                    // The floats are valid only inside this callback, so each one is converted and
                    // stored immediately.
                    for (var pointIndex = 0; pointIndex < pointCount; pointIndex++)
                    {
                        float intValue = floatPtr[pointIndex]; // normalized between 0.0 and 1.0

                        // Scales the 0–1 value to a byte and truncates; for example, 0.5 gives
                        // 127.5, which is stored as 127.
                        intensity[pointIndex] = (byte)(255f * intValue);
                    }
                };

                long ret = TZF_GetIntensity(tzf, scanLine, cb, IntPtr.Zero);

                if (ret != 0)
                {
                    // Same error handling as for the coordinates, reported under
                    // `TZF_GetIntensity`.
                    throw new TzfException(ret, nameof(TZF_GetIntensity), "scanline=" + scanLine);
                }
            }

            return intensity;
        }
        /// <inheritdoc />
        public void Dispose()
        {
            // A second call, or the finalizer after an explicit call, returns at once.
            if (_isDisposed)
                return;
            _isDisposed = true;

            // If the file was never opened, this avoids opening it just to close it.
            if (!_isInitialized)
                return;

            // A zero handle is not passed to `TZF_CloseFile`.
            if (Tzf.handler != IntPtr.Zero)
            {
                TZF_CloseFile(Tzf);
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs `Dispose` so that an open native handle is closed even when the caller never
        /// disposes.
        /// </summary>
        ~Tzf64BitApi()
        {
            Dispose();
        }

        #region DLL access

        [DllImport(TzfApiDll, CallingConvention = CallingConvention.Cdecl)]
        static extern long TZF_GetAPIVersion();

        [DllImport(TzfApiDll, CallingConvention = CallingConvention.Cdecl)]
        static extern long TZF_GetScanInformation([MarshalAs(UnmanagedType.LPArray)] byte[] filename, [MarshalAs(UnmanagedType.Struct)] ref TzfScanInformation information);

        [DllImport(TzfApiDll, CallingConvention = CallingConvention.Cdecl)]
        static extern TzfHandler TZF_OpenFile([MarshalAs(UnmanagedType.LPArray)] byte[] filename, IntPtr tzfkey);

        [DllImport(TzfApiDll, CallingConvention = CallingConvention.Cdecl)]
        static extern void TZF_CloseFile(TzfHandler handler);

        [DllImport(TzfApiDll, CallingConvention = CallingConvention.Cdecl)]
        static extern long TZF_GetScanRowCount(TzfHandler handler);

        [DllImport(TzfApiDll, CallingConvention = CallingConvention.Cdecl)]
        static extern long TZF_GetScanColumnCount(TzfHandler handler);

        [DllImport(TzfApiDll, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern long TZF_GetXYZ(TzfHandler handler, long scanLineIndex, TzfGetXyzCallback cb, IntPtr userOption);

        [DllImport(TzfApiDll, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern long TZF_GetIntensity(TzfHandler handler, long scanLineIndex, TzfGetIntensityCallback cb, IntPtr userOption);

        /// <summary>low level callback signature: <c>C: void (*TzfGetIntensityCallback)(const float*, long, long, void*)</c></summary>
        unsafe delegate void TzfGetIntensityCallback(float* intensityPtr, long pointCount, long scanLineIndex, IntPtr userOption);

        /// <summary>low level callback signature: <c>C: void (*TzfGetXyzCallback)(const TzfXyzPoint*, long, long, void*)</c></summary>
        unsafe delegate void TzfGetXyzCallback(TzfXyzPoint* xyzPoint, long pointCount, long scanLineIndex, IntPtr userOption);

        /// Package the string as UTF-8
        private static byte[] StringToUtf8Bytes(string s)
        {
            // The name goes to native code as a byte array, so it is encoded as UTF-8 first.
            var bytes = Encoding.UTF8.GetBytes(s);
            var size = bytes.Length;
            // Growing the array by one adds a zero byte, since new elements are zeroed; "a.tzf"
            // becomes 6 bytes ending in 0.
            Array.Resize(ref bytes, size + 1);
            return bytes;
        }

        #endregion

        public IEnumerable<RawScanPoint[]> GetXyzScanPoints()
        {
            // Both counts are read once, when enumeration begins; the method is an iterator, so
            // nothing is read until it is enumerated.
            var scanLines = NumberScanLines;
            var pointsPerLine = NumberScanPointsPerLine;

            for (long scanLine = 0; scanLine < scanLines; ++scanLine)
            {
                // With no `.tim` file, a zero-based iterator built with 0d and 0d supplies the
                // timestamps.
                var timestampIterator = _timeStamps != null ? _timeStamps.GetTimestampIterator(scanLine) : new ScanLineTimeStampIterator(0d, 0d);
                // Coordinates and intensities for the same line come from two separate native
                // calls, both through the lazily opened handle.
                var coords = ReadScanLineCoords(Tzf, pointsPerLine, scanLine);
                var intensities = ReadScanLineIntensity(Tzf, pointsPerLine, scanLine);

                var scanLinePoints = new RawScanPoint[pointsPerLine];
                for (var pointIndex = 0; pointIndex < pointsPerLine; pointIndex++)
                {
                    var timestamp = timestampIterator[pointIndex];
                    var xyz = coords[pointIndex];
                    // Swaps the axes into the exchange system: a TZF point at (1, 2, 3) m becomes
                    // (2, -1, 3).
                    var x = xyz.Y;  // convert from tzf CS to Exchange CS
                    var y = -xyz.X; // convert from tzf CS to Exchange CS
                    var z = xyz.Z;
                    var intensity = intensities[pointIndex];
                    scanLinePoints[pointIndex] = new RawScanPoint(timestamp, (int)scanLine, x, y, z, intensity);
                }
                // Each line gets a new array, so the caller may keep earlier lines while
                // enumerating.
                yield return scanLinePoints;
            }
        }
    }
}
