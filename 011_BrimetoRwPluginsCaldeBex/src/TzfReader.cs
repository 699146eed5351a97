/*
 * Exposes the TZF format to the host as an exported scan reader. EnumerateScans walks the
 * subfolders of a root that hold a session file and lists each complete scan file with its
 * sequence number. LoadScan then opens one file through the 64-bit native wrapper and keeps it in
 * a single field. Every query (counts, instrument metadata, points, trigger times) goes through
 * SafeGetApi, so LoadScan must come first, and Dispose closes the scan and clears the field. A
 * 32-bit process can neither report a version nor load scans.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Plugins.Models;
using Brimeto.Rw.Plugins.MetadataAttributes;
using Brimeto.Rw.Plugins.CaldeBex.Extern;
using Brimeto.Rw.Plugins.ScannerPlugins;
using Brimeto.Rw.Plugins.CaldeBex.Internal;

namespace Brimeto.Rw.Plugins.CaldeBex
{
    [Export(typeof(IScanReader))]
    [ScanReaderMetadata(ScannerType.BrimetoTzf, FileExtension, 2)]
    public sealed class TzfReader : IScanReader
    {
        public const string FileExtension = ".tzf";
        public const string SessionFilename = "session.tim";

        /// <summary>
        /// IntPtr is 8 bytes only in a 64-bit process; this flag alone decides the installation
        /// status, the reported version and whether loading is allowed.
        /// </summary>
        private static readonly bool Is64Bit = IntPtr.Size == 8;
        private IBrimetoZippedScanFileApi _scan;

        #region interface IScanReader
        public ScannerType Type => ScannerType.BrimetoTzf;

        #region interface IScannerPluginManagement

        public bool IsProperlyInstalled => Is64Bit;

        public string InstalledVersion
        {
            get
            {
                if (!Is64Bit)
                {
                    return "?";
                }

                return Tzf64BitApi.ApiVersion;
            }
        }

        /// <summary>
        /// Installs nothing; it only reports whether the process is 64-bit.
        /// </summary>
        public bool Install()
        {
            return Is64Bit;
        }

        public void EnsureProperlyInstalled()
        {
            if (!Is64Bit)
            {
                throw new NotSupportedException("32 bit TZF not supported");
            }
        }

        #endregion

        public IEnumerable<IRawScan> EnumerateScans(string path)
        {
            return EnumerateScans(path, null);
        }


        /// <summary>
        /// Being an iterator, this checks the root only when enumeration starts, so a missing
        /// folder throws on the first MoveNext, not at the call.
        /// </summary>
        public IEnumerable<IRawScan> EnumerateScans(string path, string filenamePrefix)
        {
            var root = new DirectoryInfo(path);
            if (!root.Exists)
            {
                throw new DirectoryNotFoundException(path);
            }

            var prefix = filenamePrefix ?? string.Empty;
            // A null prefix becomes "*", which matches every direct subfolder; for example, prefix
            // "scan_5" becomes "scan_5*". Subfolders are visited in name order, and those without
            // the session file are skipped.
            prefix += "*";
            var scanDirectories = root.GetDirectories(prefix);
            foreach (var scanDir in scanDirectories.OrderBy(o => { return o.Name; }))
            {
                var sessionFile = scanDir.GetFiles(SessionFilename).FirstOrDefault();
                if (sessionFile == null)
                {
                    continue; ;
                }

                // TZF has "prfxyx_nnnnnn.tzf" file naming convention. X and Y are 1, except for multiresolution (360 3D Pro) zf file.
                // scanfilenames have format: prfx_nnnnnn.tzf
                // there's always an accompanying *.cal and a *.tim
                // there's always a start.tim which is shared with all scans in the directory
                // XYZ tzf - you can find x0.0z.0 and x0.1z.0
                foreach (var rawScan in EnumerateScanFiles(root, scanDir, sessionFile))
                {
                    yield return rawScan;
                }
            }
        }

        private static IEnumerable<IRawScan> EnumerateScanFiles(DirectoryInfo root, DirectoryInfo scanDir, FileInfo sessionFile)
        {
            // Only files directly in the folder whose names start with "prf" are considered.
            var scanFiles = scanDir.GetFiles("prf*.tzf");
            var firstScan = true;
            foreach (var file in scanFiles.OrderBy(o => { return o.Name; }))
            {
                var filename = file.Name;
                // cut away file extension
                filename = filename.Substring(0, filename.Length - FileExtension.Length);
                // example filename: prfx0z0_000000 -> 000000 ... 999999
                if (filename.Length >= 9)
                {
                    // Example: "prfx0z0_000000.tzf" loses its 4-character extension, leaving 14
                    // characters, and its last six, "000000", parse to sequence number 0; shorter
                    // names or a non-numeric tail are skipped silently.
                    if (int.TryParse(filename.Substring(filename.Length - 6), out var sequenceNumber))
                    {
                        var timfile = Path.Combine(scanDir.FullName, filename + ".tim");
                        var calfile = Path.Combine(scanDir.FullName, filename + ".cal");
                        // A scan counts only when its .tim and .cal siblings with the same base
                        // name both exist.
                        if (File.Exists(timfile) && File.Exists(calfile))
                        {
                            // The shared session file is attached only to the first accepted scan
                            // of the folder, so it appears in just one file list per folder.
                            var scanFileNames = firstScan ? new[] { sessionFile.FullName, file.FullName, timfile, calfile } : new[] { file.FullName, timfile, calfile };
                            yield return new RawScan(root.FullName, file.FullName, sequenceNumber, scanFileNames);
                            firstScan = false;
                        }
                    }
                }
            }
        }

        public IDisposable LoadScan(IRawScan scan)
        {
            return LoadScan(scan, false);
        }

        public IDisposable LoadScan(IRawScan scan, bool hiResReflection)
        {
            if (scan == null)
            {
                throw new ArgumentNullException(nameof(scan));
            }
            var stop = System.Diagnostics.Stopwatch.StartNew();
            Logger.Info("TZF Load scan '{0}'", scan.FileName);
            // Only one scan may be open at a time; a new one can load once the previous one has
            // been released through Dispose or reports IsDisposed.
            if (_scan != null && !_scan.IsDisposed)
            {
                throw new InvalidOperationException("The previous scan was not disposed, yet");
            }

            if (Is64Bit)
            {
                _scan = new Tzf64BitApi(scan.FileName);
            }
            else
            {
                throw new NotSupportedException("32 bit TZF reading is not supported");
            }
            stop.Stop();
            Logger.Info("TZF Scan loaded after {0}", stop.Elapsed);
            return _scan;
        }

        public long[] GetTriggerTimes()
        {
            // The session file is looked up in the folder of the loaded scan and parsed anew on
            // every call. The result holds this scan's start and/or stop trigger in microseconds,
            // and it is empty when the scan is neither the first nor the last file of an interval.
            var tzfFilename = SafeGetApi().Filename;
            var sessionFile = new Session(Path.GetDirectoryName(tzfFilename));
            return sessionFile.GetTriggerForScan(tzfFilename);
        }

        public long GetNumberScanPoints()
        {
            return SafeGetApi().NumPointsTotal;
        }

        public int GetNumberScanLines()
        {
            return SafeGetApi().NumberScanLines;
        }

        public int GetNumberScanPointsPerLine()
        {
            return SafeGetApi().NumberScanPointsPerLine;
        }

        #region Metadata
        /// <summary>
        /// The out value is set even when false is returned, which happens when the metadata string
        /// is null, empty or whitespace; the two methods below follow the same rule.
        /// </summary>
        public bool TryGetSerialNo(out string serial)
        {
            serial = SafeGetApi().Metadata.InstrumentSerial;
            return !string.IsNullOrWhiteSpace(serial);
        }

        public bool TryGetFirmwareVersion(out string firmwareVersion)
        {
            firmwareVersion = SafeGetApi().Metadata.InstrumentFirmwareVersion;
            return !string.IsNullOrWhiteSpace(firmwareVersion);
        }

        public bool TryGetScannerType(out string scannerName)
        {
            scannerName = SafeGetApi().Metadata.InstrumentName;
            return !string.IsNullOrWhiteSpace(scannerName);
        }
        #endregion

        /// <summary>
        /// Lines are flattened in order; because this is an iterator, the loaded-scan check runs
        /// only once enumeration starts.
        /// </summary>
        public IEnumerable<RawScanPoint> EnumerateScanPoints()
        {
            var scan = SafeGetApi();

            foreach (var scanLinePoints in scan.GetXyzScanPoints())
            {
                foreach (var point in scanLinePoints)
                {
                    yield return point;
                }
            }
        }


        #region interface IDisposable

        public void Dispose()
        {
            // _scan is cleared before the native object is disposed, so later queries fail with
            // "Load a scan, first" and a second Dispose does nothing.
            var scan = _scan;
            if (scan != null)
            {
                Logger.Info("TZF Closing scan '{0}'", scan.Filename);
                _scan = null;
                scan.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// Throws unless a scan is loaded and not yet disposed; every query method relies on this
        /// guard.
        /// </summary>
        private IBrimetoZippedScanFileApi SafeGetApi()
        {
            var localRef = _scan;
            if (localRef == null)
            {
                throw new InvalidOperationException("Load a scan, first");
            }
            if (localRef.IsDisposed)
            {
                throw new InvalidOperationException("Scan is already disposed");
            }

            return _scan;
        }
        #endregion
    }
}
