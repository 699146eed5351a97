/*
 * Recognises a folder of imported raw laser scans and exposes its scans through the scanner plugin
 * that matches the folder's scanner type. TryGetRawData is the only way to build an instance. It
 * checks the folder, the scan geometry file and the trolley CSV, builds the instance, and then
 * accepts the folder only if the plugin reader yields at least one raw scan. GetScanReader and
 * EnumerateRawScans rely on ScannerType, Scanner and Folder from ScanDataBase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Plugins;
using Brimeto.Rw.Plugins.ScannerPlugins;

namespace Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent
{
    public class ImportedRawData : ScanDataBase
    {
        private static readonly ILog Logger = LogManager.GetLogger("ImportedRawData");

        public const string ScanGeometryFilename = "scan.geo";

        public const string IMUDataFilename = "IMU-MetaData.js";

        public const string GnssDataFilename = "Gnss-MetaData.js";

        public static bool TryGetRawData(string path, out ImportedRawData rawData)
        {
            rawData = null;
            var directoryInfo = new DirectoryInfo(path);
            if (!directoryInfo.Exists)
            {
                return false;
            }

            var scanGeometryFilename = Path.Combine(path, ScanGeometryFilename);
            if (!File.Exists(scanGeometryFilename))
            {
                return false;
            }

            // Exactly one file ending in Trolley.csv is accepted: with none the folder is not raw
            // data, and two or more are logged as an error and also rejected.
            var trolleyCsvFiles = directoryInfo.EnumerateFiles("*Trolley.csv").ToArray();
            if (trolleyCsvFiles.Length == 0)
            {
                return false;
            }

            if (trolleyCsvFiles.Length > 1)
            {
                Logger.ErrorFormat("Too many '*Trolley.csv' files found in '{0}'", path);
                return false;
            }

            var trolleyDataFilename = trolleyCsvFiles[0].FullName;
            // The IMU and GNSS metadata paths are built without checking that the files exist, so
            // they may name absent files.
            var imuDataFilename = Path.Combine(path, IMUDataFilename);
            var gnssMetaDataFilename = Path.Combine(path, GnssDataFilename);

            // rawData stays assigned even when no scans are found, so callers must use the return
            // value, not a null check, to decide whether the folder qualifies.
            rawData = new ImportedRawData(path, scanGeometryFilename, trolleyDataFilename, imuDataFilename, gnssMetaDataFilename);
            return rawData.EnumerateRawScans().Any();
        }

        /// <summary>
        /// ImportedRawData constructor. For internal use only.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="scanGeometryFilename">Scan geometry file name.</param>
        /// <param name="trolleyDataFilename">Trolley file name.</param>
        /// <param name="imuDataFilename">IMU meta data name.</param>
        /// <param name="gnssMetaDataFilename">Gnss meta data name.</param>
        private ImportedRawData(string path, string scanGeometryFilename, string trolleyDataFilename, string imuDataFilename,
            string gnssMetaDataFilename)
            : base(path, scanGeometryFilename, new[] { trolleyDataFilename }, imuDataFilename, gnssMetaDataFilename)
        { }

        public IScanReader GetScanReader()
        {
            // An unknown scanner type returns null instead of throwing, so callers such as
            // EnumerateRawScans must check for null.
            var scannerType = ScannerType;
            if (scannerType == ScannerType.UnknownScanner)
            {
                Logger.ErrorFormat("Unknown scanner type from scanner.ini: '{0}'", Scanner.ScannerType);
                return null;
            }

            return PluginBroker.Instance.GetScanReaderFor(scannerType);
        }

        public IEnumerable<IRawScan> EnumerateRawScans()
        {
            var reader = GetScanReader();
            // A missing reader, or one that is not properly installed, yields an empty sequence,
            // which makes TryGetRawData reject the folder.
            if (reader is null || !reader.IsProperlyInstalled)
            {
                return Array.Empty<IRawScan>();
            }

            return reader.EnumerateScans(Folder);
        }
    }
}
