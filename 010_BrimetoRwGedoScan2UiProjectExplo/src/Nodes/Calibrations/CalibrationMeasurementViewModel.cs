/*
 * Loads one scanner measurement folder into a record of its track file, scan geometry, trolley
 * data file and raw scans, and later attaches the synchronized data produced for it. TryLoad
 * checks the folder's files. TryLoadRawScans then pulls the scans through the scanner plugin and
 * may write serial numbers into the geometry before the constructor runs.
 * TryUpdateSynchronizedData and ClearSynchronizedData fill or empty the mutable pair DatabaseIds
 * and Track, and HasSyncData is true only when both are set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.LongRunningJobs;
using Brimeto.Rw.IO.IniFiles.Scanners;
using Brimeto.Rw.Plugins;
using Brimeto.Rw.Plugins.ScannerPlugins;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Calibrations
{
    public class CalibrationMeasurementViewModel : ViewModelBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(nameof(CalibrationMeasurementViewModel));

        /// <summary>
        /// Returns false with calibVm null on a missing file, a geometry read failure or a scan
        /// plugin failure, and each of these is logged. Only the geometry read exception is caught
        /// here, so exceptions from file enumeration, the plugin or the raw scans reach the caller.
        /// </summary>
        public static bool TryLoad(DirectoryInfo dir, out CalibrationMeasurementViewModel calibVm)
        {
            calibVm = null;
            if (dir == null || !dir.Exists)
            {
                return false;
            }

            var measName = dir.Name;
            Logger.Info($"TryLoad '{measName}'...");

            string trackFile = null;
            ScanGeometry geometry = null;
            string trolleyDataFile = null;

            foreach (var file in dir.EnumerateFiles())
            {
                // The string switch compares extensions ordinally, so upper-case extensions such
                // as .GTD are not recognized. When several files share an extension, the one
                // enumerated last is kept; for .csv only paths ending with Trolley.csv count.
                switch (file.Extension)
                {
                    case ".gtd":
                        trackFile = file.FullName;
                        break;

                    case ".geo":
                        try
                        {
                            geometry = ScanGeometryReader.Read(file.FullName);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error($"TryLoad '{measName}' failed when reading '{file.FullName}'", ex);
                            return false;
                        }

                        break;

                    case ".csv":
                        if (file.FullName.EndsWith("Trolley.csv", StringComparison.Ordinal))
                        {
                            trolleyDataFile = file.FullName;
                        }

                        break;
                }
            }

            if (trackFile == null)
            {
                Logger.Error($"TryLoad '{measName}' failed, *.gtd file not found");
                return false;
            }

            if (geometry == null)
            {
                Logger.Error($"TryLoad '{measName}' failed, *.geo file not found");
                return false;
            }

            // Only the last .csv whose path ends with Trolley.csv in exactly that case is kept.
            // A RunTrolley.csv passes; a Notes.csv is ignored.
            if (trolleyDataFile == null)
            {
                Logger.Error($"TryLoad '{measName}' failed, *Trolley.csv file not found");
                return false;
            }

            // load the raw data
            if (!TryLoadRawScans(geometry, dir, out var rawScans))
            {
                Logger.Error($"TryLoad '{measName}' failed to read raw scan data");
                return false;
            }

            calibVm = new CalibrationMeasurementViewModel(measName, trackFile, geometry, trolleyDataFile, rawScans);
            Logger.Info($"TryLoad '{measName}' done");
            return true;
        }

        /// <summary>
        /// Finds the scan reader for the geometry's scanner type through the plugin broker and
        /// reads all scans in the folder into an array at once. For RTCTrolley, Wpp and Gsi
        /// scanners it also copies each device's serial number into the geometry. rawScans stays
        /// null when no usable reader exists.
        /// </summary>
        private static bool TryLoadRawScans(ScanGeometry geometry,
                                           DirectoryInfo dir,
                                           out IRawScan[] rawScans)
        {
            rawScans = null;

            var scannerType = geometry.ScannerType;

            // get correct plugin
            var scanReader = PluginBroker.Instance.GetScanReaderFor(scannerType);
            if (scanReader == null)
            {
                Logger.Error($"IScanReader for '{scannerType}' not found!");
                return false;
            }

            if (!scanReader.IsProperlyInstalled)
            {
                Logger.Error($"IScanReader for '{scannerType}' not properly installed!");
                return false;
            }

            rawScans = scanReader.EnumerateScans(dir.FullName).ToArray();

            // read scanner serial numbers
            // and update the geometry file accordingly (if needed)
            if (scannerType != ScannerType.RTCTrolley && scannerType != ScannerType.Wpp && scannerType != ScannerType.Gsi)
            {
                return true;
            }

            // Taken before any serial number is written, so it reflects only modifications that
            // existed when the geometry was read.
            bool needsUpdate = geometry.CheckForModifications();

            foreach (var deviceConfiguration in geometry.Devices)
            {
                var deviceId = deviceConfiguration.DeviceId;
                // Devices with no matching raw scan, or whose serial number cannot be read, keep
                // the serial number already in the geometry.
                var devScan = rawScans.FirstOrDefault(f => f.DeviceId == deviceId);
                if (devScan == null)
                {
                    continue;
                }

                string serialNo;
                // TryGetSerialNo is queried while the scan loaded by LoadScan is open, and the
                // using block disposes it before the geometry is changed.
                using (scanReader.LoadScan(devScan, false))
                {
                    if (!scanReader.TryGetSerialNo(out serialNo))
                    {
                        continue;
                    }
                }

                deviceConfiguration.ScannerSerialNo = serialNo;

                // set the serial no in the configurations as well
                foreach (var config in (geometry.Configurations ?? Array.Empty<ScanGeometryDevice>()).Where(w => w.DeviceId == deviceId))
                {
                    config.ScannerSerialNo = serialNo;
                }
            }

            // update the geometry hash, otherwise the geo file is going to be rewritten at save
            if (!needsUpdate)
            {
                geometry.StoredHashCode = geometry.GetHashCode();
            }

            return true;
        }

        /// <summary>
        /// DateTime is the trolley file's local last write time, or default when that file no
        /// longer exists. DatabaseIds starts empty, so HasSyncData is false until synchronized data
        /// is loaded.
        /// </summary>
        public CalibrationMeasurementViewModel(string measurementName,
                                               string trackFileName,
                                               ScanGeometry geometry,
                                               string trolleyDataFileName,
                                               IRawScan[] rawScans)
        {
            MeasurementName = measurementName;
            TrackFileName = trackFileName;
            Geometry = geometry;
            TrolleyDataFileName = trolleyDataFileName;
            var finfo = new FileInfo(trolleyDataFileName);
            DateTime = finfo.Exists ? new DateTimeOffset(finfo.LastWriteTime) : default;
            RawScans = rawScans;
            DatabaseIds = new Dictionary<int, Guid>();
        }

        public string MeasurementName { get; }

        public string TrackFileName { get; }

        public ScanGeometry Geometry { get; }

        public string TrolleyDataFileName { get; }

        public DateTimeOffset DateTime { get; }

        public IRawScan[] RawScans { get; }

        /// <summary>
        /// Filling DatabaseIds raises no notification, so bindings learn that this changed only
        /// through the Track setter.
        /// </summary>
        public bool HasSyncData => DatabaseIds.Count > 0 && Track != null;

        public Dictionary<int, Guid> DatabaseIds { get; }

        private BSplineTrack _track;

        public BSplineTrack Track
        {
            get => _track;
            set
            {
                // The reference comparison avoids raising notifications when the same track
                // instance is assigned again.
                if (ReferenceEquals(_track, value))
                {
                    return;
                }

                _track = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasSyncData));
            }
        }

        /// <summary>
        /// Returns false without touching Track when the .track file is missing, and clears
        /// DatabaseIds if any device's guid file is missing. The track is read only after all ids
        /// are in. Example: measurement Run1 needs Run1.track in syncDir plus one guid file per
        /// device. IO and parse exceptions are not caught here and can leave DatabaseIds partly
        /// filled.
        /// </summary>
        public bool TryUpdateSynchronizedData(string syncDir)
        {
            var measurementName = MeasurementName;

            // load the sync data, there should be a track file and
            // guid files for every device
            var trackFile = Path.Combine(syncDir, measurementName + CalibrationPreprocessAndSyncJob.TrackFileExtension);
            if (!File.Exists(trackFile))
            {
                return false;
            }

            foreach (var device in Geometry.Devices)
            {
                var deviceId = device.DeviceId;

                var guidFile = CalibrationPreprocessAndSyncJob.GuidFilenameFor(syncDir, measurementName, deviceId);
                if (!File.Exists(guidFile))
                {
                    DatabaseIds.Clear();
                    return false;
                }

                using (var dbGuidFile = File.OpenRead(guidFile))
                {
                    // The whole file becomes the Guid, and the Guid(byte[]) constructor throws
                    // unless the file holds exactly 16 bytes.
                    var bytes = new byte[dbGuidFile.Length];
                    dbGuidFile.ReadFully(bytes, 0, bytes.Length);
                    var dbGuid = new Guid(bytes);
                    // The indexer overwrites an id already stored for this device, so calling this
                    // again does not fail on duplicate keys.
                    DatabaseIds[deviceId] = dbGuid;
                }
            }

            BSplineTrack track;
            using (var trackFs = File.OpenRead(trackFile))
            {
                track = BSplineTrack.FromStream(trackFs);
            }

            Track = track;
            return true;
        }

        /// <summary>
        /// Setting Track to null raises the HasSyncData change, which clearing the dictionary alone
        /// would not do.
        /// </summary>
        public void ClearSynchronizedData()
        {
            DatabaseIds.Clear();
            Track = null;
        }
    }
}
