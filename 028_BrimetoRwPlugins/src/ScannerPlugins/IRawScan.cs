/*
 * Describes one recorded raw scan on disk: its name and index within a session, the device that
 * recorded it, where its files are, and their size. Scan readers yield these from EnumerateScans
 * and take them back in LoadScan. Sorting by ScanFileIndex gives session order.
 */
using System.ComponentModel.Composition;

namespace Brimeto.Rw.Plugins.ScannerPlugins
{
        public interface IRawScan
        {
            /// <summary>
            /// The unique name for the scan, a concatenation of the
            /// scan session name and the index. Example: Scan-013
            /// </summary>
            string Name { get; }

            /// <summary>
            /// Id of the device that recorded this scan, so scans from several devices of one unit
            /// can be told apart.
            /// </summary>
            int DeviceId { get; }

            /// <summary>
            /// The index of the scan within a scan session. This was
            /// deprecated but is need to sort a collection of scans
            /// </summary>
            int ScanFileIndex { get; }

            /// <summary>
            /// The path to where the data files are stored
            /// </summary>
            string RootPath { get; }

            /// <summary>
            /// The file name of the scan, without the absolute path.
            /// </summary>
            string FileName { get; }

            /// <summary>
            /// The collection of relative file paths for this scan, excludes
            /// the scan session path
            /// </summary>
            string[] RelativeFilePaths { get; }

            /// <summary>
            /// Represents the size of the raw scan file.
            /// </summary>
            long SizeInBytes { get; }
        }
}
