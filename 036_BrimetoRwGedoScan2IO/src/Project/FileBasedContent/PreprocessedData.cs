/*
 * Recognises a folder of preprocessed scan data and gives access to its .scp scans, its trolley
 * CSV files and its optional preprocessing settings. TryGetPreprocessedData checks the folder, the
 * scan geometry file and at least one preprocessed trolley CSV, then accepts the folder only if it
 * contains at least one .scp file. Trolley CSV names carry the device id after a '#';
 * TrolleyCsvFilename builds them and TryGetDeviceIdFromTrolleyCsvFilename reads the id back.
 * Settings are read lazily on first access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent
{
    public sealed class PreprocessedData : ScanDataBase
    {
        public const string ScanGeometryFilename = "scan.geo";

        public const string SettingsFilename = "PreprocessingSettings.js";

        private readonly Lazy<PreprocessingSettings> _settings;

        /// <summary>
        /// Example: device 3 gives Trolley-preprocessed#3.csv.
        /// </summary>
        public static string TrolleyCsvFilename(int deviceId)
        {
            return $"Trolley-preprocessed#{deviceId}.csv";
        }

        /// <summary>
        /// The run of digits after the last '#' is read: Trolley-preprocessed#3.csv gives
        /// 3. A name ending in '#', or with a non-digit after it, returns false with deviceId -1.
        /// </summary>
        public static bool TryGetDeviceIdFromTrolleyCsvFilename(string filename, out int deviceId)
        {
            deviceId = -1;
            if (string.IsNullOrEmpty(filename))
            {
                return false;
            }

            var idx = filename.LastIndexOf('#');
            if (idx < 0 || idx >= filename.Length - 1)
            {
                return false;
            }

            var c = filename[idx + 1];
            if (!char.IsNumber(c))
            {
                return false;
            }

            deviceId = 0;
            for (var i = idx + 1; i < filename.Length && char.IsNumber(filename[i]); i++)
            {
                deviceId = deviceId * 10 + (int)char.GetNumericValue(filename[i]);
            }

            return true;
        }

        public static bool TryGetPreprocessedData(string path, out PreprocessedData preprocessedData)
        {
            preprocessedData = null;
            if (!Directory.Exists(path))
            {
                return false;
            }

            var scanGeometryFilename = Path.Combine(path, ScanGeometryFilename);
            if (!File.Exists(scanGeometryFilename))
            {
                return false;
            }

            // Any number of matching files is accepted, unlike raw data, and all of them are
            // passed on as trolley files.
            var trolleyCsvFiles = Directory.GetFiles(path, "Trolley-preprocessed*.csv");
            if (trolleyCsvFiles.Length == 0)
            {
                return false;
            }

            // The settings file does not need to exist; in that case Settings is null.
            var prepocessingSettingsFilename = Path.Combine(path, SettingsFilename);

            // preprocessedData stays assigned even when no .scp file is found, so callers must
            // rely on the return value; IMU and GNSS metadata names are passed to the base as
            // null.
            preprocessedData = new PreprocessedData(path, trolleyCsvFiles, scanGeometryFilename, prepocessingSettingsFilename);
            return preprocessedData.EnumeratePreprocessedScans().Any();
        }

        /// <summary>
        /// PreprocessedData constructor. For internal use only.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="trolleyCsvFiles">Trolley file names.</param>
        /// <param name="scanGeometryFilename">Scan geometry file name.</param>
        /// <param name="preprocessingSettingsFilename">Preprocessing settings file name.</param>
        private PreprocessedData(string path, string[] trolleyCsvFiles, string scanGeometryFilename,
            string preprocessingSettingsFilename) : base(path, scanGeometryFilename, trolleyCsvFiles, null, null)
        {
            PreprocessingSettingsFilename = preprocessingSettingsFilename;
            // The default Lazy mode loads the settings once, thread-safely, on the first read of
            // Settings.
            _settings = new Lazy<PreprocessingSettings>(LoadSettings);
        }

        public string PreprocessingSettingsFilename { get; }

        public PreprocessingSettings Settings => _settings.Value;

        private PreprocessingSettings LoadSettings()
        {
            // A missing file yields null rather than an exception.
            if (File.Exists(PreprocessingSettingsFilename))
            {
                return PreprocessingSettings.LoadSettings(PreprocessingSettingsFilename);
            }

            return null;
        }

        public IEnumerable<FileInfo> EnumeratePreprocessedScans()
        {
            var directoryInfo = new DirectoryInfo(Folder);
            if (!directoryInfo.Exists)
            {
                return Array.Empty<FileInfo>();
            }

            // Only the top folder is listed, and files are enumerated lazily as the sequence is
            // iterated.
            return directoryInfo.EnumerateFiles("*.scp");
        }
    }
}
