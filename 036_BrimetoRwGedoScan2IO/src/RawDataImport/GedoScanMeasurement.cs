/*
 * Holds one loaded scan measurement: its folder, name, scanner geometry and trolley data files,
 * and their parsed contents.
 */
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.IO.Trolley;

namespace Brimeto.Rw.GedoScan2.IO.RawDataImport;

public class GedoScanMeasurement
{
    public GedoScanMeasurement(
        string rootPath, 
        string name,
        string scannerFilename,
        string trolleyDataFilename,
        ScanGeometry scanner,
        TrolleyData trolleyData)
    {
        RootPath = rootPath;
        Name = name;
        ScannerFilename = scannerFilename;
        TrolleyDataFilename = trolleyDataFilename;
        Scanner = scanner;
        // ScannerType is read from scanner here, so scanner must not be null.
        ScannerType = scanner.ScannerType;
        TrolleyData = trolleyData;
    }

    public string RootPath { get; }
    public string Name { get; }
    public string ScannerFilename { get; }
    public string TrolleyDataFilename { get; }

    public ScanGeometry Scanner { get; }
    public ScannerType ScannerType { get; }
    public TrolleyData TrolleyData { get; }


    /// <summary>
    /// True when either part is missing, as when the trolley data failed to load and null was
    /// passed.
    /// </summary>
    public bool IsInvalid() => Scanner == null || TrolleyData == null;
}
