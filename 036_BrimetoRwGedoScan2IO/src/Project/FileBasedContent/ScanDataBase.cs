/*
 * Describes one scan measurement source kept in a folder: a scanner geometry file, optional
 * trolley CSVs, and optional IMU and GNSS metadata files. The constructor only checks that the
 * geometry file exists and records the paths. Each dataset is read by a Lazy<T> on first access of
 * its property, and the trolley loader may itself read Scanner to get device ids. IMU and GNSS
 * presence depends on whether the file exists at the moment of the call.
 */
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.IO.IniFiles.Scanners;
using Brimeto.Rw.IO.Trolley;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent.GNSS;

namespace Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent
{
    // ------------------------------------------------------------------------------
    // Base class for all scan measurement sources
    // ------------------------------------------------------------------------------

    public abstract class ScanDataBase
    {
        /// <summary>
        /// These are created in the constructor. In the default Lazy mode each loader runs once
        /// even under concurrent access, and an exception it throws is cached and rethrown on every
        /// later access.
        /// </summary>
        private readonly Lazy<ScanGeometry> _scanner;
        private readonly Lazy<IReadOnlyDictionary<int, TrolleyData>> _trolleyData;
        private readonly Lazy<IMUMeasurementMetaData> _imuMetaData;
        private readonly Lazy<GnssMetaData> _gnssData;

        /// <summary>
        /// Abstract constructor for derived classes
        /// </summary>
        /// <param name="path">folder containing the files, must exist</param>
        /// <param name="scanGeometryFilename">file for reader, must exist</param>
        /// <param name="trolleyCsvFiles">trolley files</param>
        /// <param name="imuMetaDataFilename">imu csv, must not necessarily exist</param>
        /// <param name="gnssMetaDataFilename">gnss csv, must not necessarily exist</param>
        protected ScanDataBase(string path, string scanGeometryFilename, string[] trolleyCsvFiles,
            string imuMetaDataFilename, string gnssMetaDataFilename)
        {
            // Fails early on a missing geometry file, but its format is only checked when Scanner
            // is first read.
            if (!File.Exists(scanGeometryFilename))
            {
                throw new FileNotFoundException(scanGeometryFilename);
            }

            Folder = path;
            // Takes the last path segment, e.g. a folder path ending in Run07 gives "Run07".
            Name = Path.GetFileName(path);
            ScanGeoFilename = scanGeometryFilename;
            TrolleyCsvFilenames = trolleyCsvFiles;
            IMUMetaDataFilename = imuMetaDataFilename;
            GnssMetaDataFilename = gnssMetaDataFilename;

            _scanner = new Lazy<ScanGeometry>(LoadScanner);
            _trolleyData = new Lazy<IReadOnlyDictionary<int, TrolleyData>>(LoadTrolleyData);
            _imuMetaData = new Lazy<IMUMeasurementMetaData>(LoadIMUMetaData);
            _gnssData = new Lazy<GnssMetaData>(LoadGnssMetaData);
        }

        /// <summary>
        /// Path to the measurement source, must exist.
        /// </summary>
        public string Folder { get; }

        /// <summary>
        /// Name of the measurement source, set at creation.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Path to the scan geometry file, must exist.
        /// </summary>
        public string ScanGeoFilename { get; }

        /// <summary>
        /// Optional path to the trolley file.
        /// </summary>
        public string[] TrolleyCsvFilenames { get; }

        /// <summary>
        /// Optional paths to imu csv.
        /// </summary>
        public string IMUMetaDataFilename { get; }

        /// <summary>
        /// Determines if the source has imu data, this is the case if the respective file exists.
        /// </summary>
        public bool HasImuData => File.Exists(IMUMetaDataFilename);

        /// <summary>
        /// Determines if the source has gnss data, this is the case if the respective file exists.
        /// </summary>
        public bool HasGnssData => File.Exists(GnssMetaDataFilename);

        /// <summary>
        /// HasGnssData and LoadGnssMetaData test this path for existence. A null path counts as
        /// absent because File.Exists returns false for null.
        /// </summary>
        public string GnssMetaDataFilename { get; }

        /// <summary>
        /// The first read runs LoadScanner, which throws NotSupportedException for any extension
        /// other than .geo.
        /// </summary>
        public ScanGeometry Scanner => _scanner.Value;

        public ScannerType ScannerType => Scanner.ScannerType;

        /// <summary>
        /// Provides access to the trolley data.
        /// </summary>
        public IReadOnlyDictionary<int, TrolleyData> TrolleyData => _trolleyData.Value;

        /// <summary>
        /// Optional imu meta data.
        /// </summary>
        public IMUMeasurementMetaData IMUData => _imuMetaData.Value;

        /// <summary>
        /// Optional gnss meta data.
        /// </summary>
        public GnssMetaData GnssData => _gnssData.Value;

        /// <summary>
        /// Returns DateTime.MinValue if file does not exist or the last modify date/time.
        /// </summary>
        /// <returns></returns>
        public DateTime GetScannerFileLastWriteTime()
        {
            // Reports local time, or DateTime.MinValue when the file no longer exists.
            FileInfo fi = new FileInfo(ScanGeoFilename);

            if (!fi.Exists)
            {
                return DateTime.MinValue;
            }

            return fi.LastWriteTime;
        }

        /// <summary>
        /// Loads the scanner geometry, called when needed (on first access) 
        /// </summary>
        /// <returns></returns>
        private ScanGeometry LoadScanner()
        {
            FileInfo scaFile = new FileInfo(ScanGeoFilename);

            //try and load the scanner configuration (human readable format (.geo))
            if (scaFile.Extension.Equals(".geo", StringComparison.InvariantCultureIgnoreCase))
            {
                // Also reached for .GEO or .Geo, because the extension comparison ignores case.
                return ScanGeometryReader.Read(scaFile.FullName);
            }

            throw new NotSupportedException("Unsupported extension: " + scaFile.Extension);
        }

        /// <summary>
        /// Loads the trolley meas data, called when accessed first.
        /// </summary>
        /// <returns>Returns a Dictionary with the deviceId as key and the corresponding trolley meas data as value. </returns>
        private Dictionary<int, TrolleyData> LoadTrolleyData()
        {
            var trolleyDataDict = new Dictionary<int, TrolleyData>();
            foreach (var trolleyCsvPath in TrolleyCsvFilenames)
            {
                TrolleyData trolleyData;
                // One unreadable file discards everything read so far: the error is logged and the
                // whole property becomes null, which Lazy then keeps for the object's lifetime.
                try
                {
                    trolleyData = new TrolleyData(trolleyCsvPath);
                }
                catch (Exception e)
                {
                    LogManager.GetLogger(typeof(ScanDataBase)).Error($"Failed to read '{trolleyCsvPath}'", e);
                    return null;
                }

                // A device id in the filename binds the data to that device only. A later file
                // with the same id replaces this entry.
                if (PreprocessedData.TryGetDeviceIdFromTrolleyCsvFilename(trolleyCsvPath, out var id))
                {
                    trolleyDataDict[id] = trolleyData;
                }
                else
                {
                    // Without an id in the name, every device in the geometry gets the same
                    // TrolleyData instance. This loads Scanner if it was not loaded yet, e.g.
                    // devices 1 and 2 both map to one object.
                    foreach (var deviceId in Scanner.Devices.Select(s => s.DeviceId))
                    {
                        trolleyDataDict[deviceId] = trolleyData;
                    }
                }
            }

            return trolleyDataDict;
        }

        /// <summary>
        /// Loads the IMU data, called when accessed first.
        /// </summary>
        /// <returns></returns>
        private IMUMeasurementMetaData LoadIMUMetaData()
        {
            // Returns null when the file is absent. The result is cached, so a file created later
            // is not picked up by IMUData even though HasImuData becomes true.
            if (!HasImuData)
            {
                return null;
            }

            return IMUMeasurementMetaData.LoadMetaData(IMUMetaDataFilename);
        }

        /// <summary>
        /// Loads the GNSS data, called when accessed first.
        /// </summary>
        /// <returns></returns>
        private GnssMetaData LoadGnssMetaData()
        {
            // Follows the same caching rule as the IMU loader. LoadMetaData also returns null for
            // a missing file, so this check just avoids the call.
            if (!HasGnssData)
            {
                return null;
            }

            return GnssMetaData.LoadMetaData(GnssMetaDataFilename);
        }
    }
}
