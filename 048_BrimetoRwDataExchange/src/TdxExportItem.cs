/*
 * Describes one scan to export; the database directory must exist when the item is built, and
 * GetScanFile checks it again during export.
 */
using System.IO;
using Brimeto.Sde;

namespace Brimeto.Rw.DataExchange;

public class TdxExportItem
{
    public TdxExportItem(string measurement, ScanId sdeScanId, string scanName, DirectoryInfo databaseDir)
    {
        if (databaseDir == null || !databaseDir.Exists)
            throw new DirectoryNotFoundException($"directory '{databaseDir}' not found");
        
        Measurement = measurement;
        SdeScanId = sdeScanId;
        ScanName = scanName;
        DatabaseDirectory = databaseDir;
    }

    public string Measurement { get; private set; }

    public ScanId SdeScanId { get; private set; }

    public string ScanName { get; private set; }
    public DirectoryInfo DatabaseDirectory { get; private set; }
}
