/*
 * Contract for reading recorded raw scans from disk. EnumerateScans finds IRawScan entries under a
 * folder, and LoadScan opens one and returns a handle. While that handle is undisposed, the count,
 * header and point methods describe the loaded scan. Disposing it frees the reader for the next
 * file, so one scan is loaded at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Brimeto.Rw.Plugins.Models;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Plugins.ScannerPlugins
{
    [InheritedExport]
    public interface IScanReader : IScannerPluginManagement
    {
        /// <summary>
        /// Enumerates for all scans in a given path. All results are sorted based the scan file index
        /// </summary>
        /// <param name="path">the path where to search for scans. The search is recursive, i.e. also subfolder are searched</param>
        /// <returns>All found scans, sorted by the scan file index</returns>
        IEnumerable<IRawScan> EnumerateScans(string path);

        /// <summary>
        /// Enumerates for all scans in a given path. All results are sorted based the scan file index
        /// </summary>
        /// <param name="path">the path where to search for scans. The search is recursive, i.e. also subfolder are searched</param>
        /// <param name="filenamePrefix">a filename prefix to use while searching</param>
        /// <returns>All found scans, sorted by the scan file index</returns>
        IEnumerable<IRawScan> EnumerateScans(string path, string filenamePrefix);

        /// <summary>
        /// Load a raw scan.  When this method returns a disposable instance, one MUST dispose it to free the resources. When the disposable
        /// (in a using block preferably is disposed) the plugin is also ready to load another file. Method may throw an exception if the initailization of the plugin fails.
        /// </summary>
        /// <param name="scan">The scan you got from EnumerateScans method</param>
        /// <returns>A disposable object used to free plugin resources</returns>
        [Obsolete("specify reflection resolution")]
        IDisposable LoadScan(IRawScan scan);

        /// <summary>
        /// hiResReflection picks the reflection resolution that the obsolete overload leaves
        /// unspecified; use this overload.
        /// </summary>
        IDisposable LoadScan(IRawScan scan, bool hiResReflection);

        /// <summary>
        /// These queries take no scan argument and act on the scan opened by LoadScan, so call them
        /// only while its handle is undisposed. The total point count is a long, while the line
        /// counts are int.
        /// </summary>
        long[] GetTriggerTimes();
        long GetNumberScanPoints();

        int GetNumberScanLines();
        int GetNumberScanPointsPerLine();

        /// <summary>
        /// Each returns whether its out value was obtained; use the value only on true.
        /// </summary>
        bool TryGetSerialNo(out string serial);
        bool TryGetFirmwareVersion(out string firmwareVersion);
        bool TryGetScannerType(out string scannerName);

        IEnumerable<RawScanPoint> EnumerateScanPoints();
    }
}
