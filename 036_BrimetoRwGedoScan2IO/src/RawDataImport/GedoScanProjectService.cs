/*
 * Finds scan measurements in a project folder and loads them. EnumerateMeasurements walks each
 * subfolder of the project's ScanData folder and hands it to LoadMeasurement. LoadMeasurement
 * needs one *.geo file and exactly one *Trolley.csv file. It reads and validates the scanner
 * geometry, then reads the trolley data in strict mode. A missing file or a failed geometry read
 * skips the folder. A failed trolley read still yields a measurement whose trolley data is null.
 * GetImuDataBaseFileName separately picks one *.sie file in the project root.
 */
using log4net;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.IO.IniFiles.Scanners;
using Brimeto.Rw.IO.Trolley;

namespace Brimeto.Rw.GedoScan2.IO.RawDataImport;

public static class GedoScanProjectService
{
    public const string ScanDataFolder = "ScanData";
    private static readonly ILog Logger = LogManager.GetLogger("GedoScanMeasurement");

    /// <summary>
    /// This is an iterator, so the missing-folder exception is thrown only when enumeration starts,
    /// not when the method is called. It returns no measurements when ScanData is absent.
    /// </summary>
    public static IEnumerable<GedoScanMeasurement> EnumerateMeasurements(string projectRoot)
    {
        var di = new DirectoryInfo(projectRoot);
        if (!di.Exists)
        {
            throw new DirectoryNotFoundException(projectRoot);
        }
        var scanData = di.EnumerateDirectories(ScanDataFolder).FirstOrDefault();
        if (scanData == null)
        {
            Logger.Warn($"Folder {ScanDataFolder} not found! No measurements loaded.");
        }
        else
        {
            foreach (DirectoryInfo measurementDir in scanData.EnumerateDirectories())
            {
                var measurement = LoadMeasurement(projectRoot, measurementDir);
                if (measurement != null)
                {
                    // Folders that LoadMeasurement rejected return null and are left out.
                    yield return measurement;        
                }
            }
        }
    }

    /// <summary>
    /// Not an iterator, so a missing folder throws at once. It returns null for no *.sie file and
    /// the single file when there is one.
    /// </summary>
    public static FileInfo GetImuDataBaseFileName(string projectRoot)
    {
        var di = new DirectoryInfo(projectRoot);
        if (!di.Exists)
        {
            throw new DirectoryNotFoundException(projectRoot);
        }
        var files = di.EnumerateFiles("*.sie").ToList();
        if (files.Count == 0) return null;
        if (files.Count == 1) return files[0];

        // looks like some older files have different naming convention, try to find them
        foreach (var file in files)
        {
            // Only the project root is searched, so this matches a file named after the project
            // folder: in folder "Run1", "Run1.sie" wins over "other.sie".
            var expectedFolderName = Path.GetFileNameWithoutExtension(file.Name);
            if (string.Equals(file.Directory?.Name, expectedFolderName, StringComparison.OrdinalIgnoreCase)) return file;
        }

        // nah, just pick the first one
        return files.FirstOrDefault();
    }

    private static GedoScanMeasurement LoadMeasurement(string projectRoot, DirectoryInfo measurementDir)
    {
        Logger.InfoFormat(" Loading '{0}' measurement...", measurementDir.Name);
        var measurementName = measurementDir.Name;
        // Only the first *.geo file found is used; if several exist, the one chosen follows file
        // system order.
        var iniFile = measurementDir.EnumerateFiles("*.geo").FirstOrDefault();
        if (iniFile == null)
        {
            Logger.Error("Missing *.ini or *.geo file (Scanner.ini/scan.geo)!");
            return null;
        }

        var trolleyDataFiles = measurementDir.EnumerateFiles("*Trolley.csv").ToArray();
        if (trolleyDataFiles.Length == 0)
        {
            Logger.ErrorFormat($"Missing '*Trolley.csv' file");
            return null;
        }

        // Several trolley files reject the measurement instead of one being picked.
        if (trolleyDataFiles.Length > 1)
        {
            Logger.ErrorFormat("Too many '*Trolley.csv' files: {0}", string.Join(" ", trolleyDataFiles.Select(s => s.Name)));
            return null;
        }

        string trolleyDataFilename = trolleyDataFiles[0].FullName;
        string iniFilename = iniFile.FullName;
        ScanGeometry scanner;
        TrolleyData trolleyData;
        try
        {
            scanner = ScanGeometryReader.Read(iniFilename);
            var validationState = scanner.Validate();
            // A geometry that fails validation is only logged as a warning; the measurement still
            // loads.
            if (validationState != ScanGeometryState.Valid)
            {
                Logger.WarnFormat("'{0}' {1}", iniFilename, validationState);
            }
        }
        catch (Exception e)
        {
            Logger.Error($"Failed to read '{iniFilename}'", e);
            return null;
        }

        try
        {
            trolleyData = new TrolleyData(trolleyDataFilename, strictMode: true);
        }
        catch (Exception e)
        {
            Logger.Error($"Failed to read '{trolleyDataFilename}'", e);
            // The measurement is still returned with null trolley data, so it stays listed and
            // IsInvalid reports it.
            return new GedoScanMeasurement(projectRoot, measurementName, iniFilename, trolleyDataFilename, scanner, null);
        }

        
        return new GedoScanMeasurement(projectRoot, measurementName, iniFilename, trolleyDataFilename, scanner, trolleyData);
    }

}
