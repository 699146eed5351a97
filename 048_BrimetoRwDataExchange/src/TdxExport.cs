/*
 * Converts the point-cloud database's geometry, scale and colour types to and from the exchange
 * library's types, and writes a list of scans into one new exchange file. Export deletes any
 * existing output file, optionally creates a sibling ".tdf" folder, then calls ProcessItem once
 * per item in order. ProcessItem resolves the scan file under the item's database directory,
 * optionally copies it, and adds a station holding a single terrestrial scan. Copied files are
 * tracked in CreatedFiles, so a cancelled run can delete them before the file is serialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using log4net;

using Brimeto.Tdx;
using Brimeto.Sde;
using Brimeto.Sde.Ext;
using Point3D = Brimeto.Sde.Ext.Point3D;
using Vector3D = Brimeto.Sde.Ext.Vector3D;
using TdxPoint3D = Brimeto.Tdx.Point3D;
using TdxVector3D = Brimeto.Tdx.Vector3D;

namespace Brimeto.Rw.DataExchange;

/// <summary>
/// One-to-one conversions used by both export and import; position, orientation and scale are moved
/// component by component, and colour carries only R, G and B.
/// </summary>
internal static class Extensions
{
    internal static TdxPoint3D ToTdx( this Point3D p) => new TdxPoint3D(p.X, p.Y, p.Z);
    internal static TdxVector3D ToTdx( this Vector3D v) => new TdxVector3D(v.X, v.Y, v.Z);
    
    /// <summary>
    /// Scale factors travel in the exchange file as a vector (x, y, z factor), and ToSdeScale below
    /// reverses this.
    /// </summary>
    internal static TdxVector3D ToTdx( this SdeScaleFactors s) => new TdxVector3D(s.xFactor, s.yFactor, s.zFactor);

    internal static Brimeto.Tdx.Color ToTdx( this Sde.Ext.Color c) => Brimeto.Tdx.Color.FromRgb(c.R, c.G, c.B);
    
    internal static Point3D ToSde( this TdxPoint3D p) => new Point3D(p.X, p.Y, p.Z);
    internal static Vector3D ToSde( this TdxVector3D v) => new Vector3D(v.X, v.Y, v.Z);
    
    internal static SdeScaleFactors ToSdeScale( this TdxVector3D v) => 
        new SdeScaleFactors {
            xFactor = v.X, 
            yFactor = v.Y, 
            zFactor = v.Z
        };

    internal static Sde.Ext.Color ToSde( this Brimeto.Tdx.Color c) => Sde.Ext.Color.FromRgb(c.R, c.G, c.B);
}

public class TdxExport
{
    private static readonly ILog Logger = LogManager.GetLogger("TdxExport");
    public const string ApplicationWriterName = "GEDO Scan Office 2";

    /// <summary>
    /// Copied to an array once in the constructor, so Export can use its Length for progress
    /// without enumerating the caller's sequence again.
    /// </summary>
    private readonly TdxExportItem[] _items;
    private readonly string _filename;

    /// <summary>
    /// Exports the specified items to a TDX file.
    /// </summary>
    /// <param name="filename">The path and filename of the TDX file to be created.</param>
    /// <param name="items">A collection of TdxExportItem objects to be exported.</param>
    /// <param name="copyScans">If true, the scans will be copied to the TDX folder.</param>
    public TdxExport(string filename, IEnumerable<TdxExportItem> items, bool copyScans)
    {
        // Runs before the filename check, so a null items sequence makes ToArray throw first.
        _items = items.ToArray();
        _filename = filename ?? throw new ArgumentNullException(nameof(filename));
        CreatedFiles = new List<FileInfo>();
        CopyScans = copyScans;
    }

    /// <summary>
    /// A collection of files that have been created while exporting the data.
    /// </summary>
    public List<FileInfo> CreatedFiles { get; }

    public bool CopyScans { get; }

    /// <summary>
    /// Exports the data to TDX.
    /// </summary>
    /// <param name="progressCallback">Progress callback that accepts integers from 0..100.</param>
    /// <param name="ct">External cancellation token.</param>
    public void Export(IProgress<int> progressCallback, CancellationToken ct)
    {
        Logger.Info($"TDX Export of {_items.Length} scans to '{_filename}'");

        var file = new FileInfo(_filename);
        // Removed before any other work, so a cancelled run leaves no exchange file at this path,
        // old or new.
        if (file.Exists) file.Delete();
        var targetDirectory = file.Directory;
        if (!targetDirectory.Exists)
            Directory.CreateDirectory(targetDirectory.FullName);

        DirectoryInfo scanTargetDirectory = null;
        if (CopyScans)
        {
            // For "C:\out\job.tdx" the scans go into "C:\out\job.tdf".
            var newDirName = Path.GetFileNameWithoutExtension(_filename) + ".tdf";
            scanTargetDirectory = targetDirectory.CreateSubdirectory(newDirName);
        }
        progressCallback?.Report(0);

        var tdxFile = TdxFile.NewTdxFile();
        tdxFile.ApplicationWriterName = ApplicationWriterName;
        tdxFile.CreationDate = DateTime.Now;

        var current = 0;
        foreach ( var item in _items)
        {
            // Checked only between items, so a scan that is being processed or copied always
            // finishes first.
            if (ct.IsCancellationRequested) break;
            ProcessItem(item, tdxFile, scanTargetDirectory);
            // With 4 items the reports are 25, 50, 75 and 100; integer truncation turns 1 of 3
            // into 33.
            var percentage = (int) (100.0 * (++current) / _items.Length);
            progressCallback?.Report(percentage);
        }

        if (ct.IsCancellationRequested)
        {
            // At this point the list holds only scan copies, because the exchange file itself is
            // added only after it has been serialized.
            foreach (var createdFile in CreatedFiles)
                createdFile.Delete();
            return;
        }

        tdxFile.Serialize(_filename);
        CreatedFiles.Add(new FileInfo(_filename));
    }

    /// <summary>
    /// Processes one scan item.
    /// </summary>
    /// <param name="item">Item ot process</param>
    /// <param name="tdxFile">The TDX file to add the item to</param>
    private void ProcessItem(TdxExportItem item, TdxFile tdxFile, DirectoryInfo targetDirectory)
    {
        var sdeScanId = item.SdeScanId;
        var scanName = item.ScanName;
        var scanFile = GetScanFile(sdeScanId, item.DatabaseDirectory);
        Logger.Info($" + {scanName} with {((SdeObject)sdeScanId).PointCount} points @ {scanFile.Name}");

        // The scan will be included in the TDX file. If scans are copied
        // the path is relative to the tdx file.
        string scanFilePath;
        // targetDirectory is non-null only when Export created the ".tdf" folder.
        if (CopyScans && targetDirectory != null)
        {
            scanFilePath = CopyAndGetRelativeLocation(scanFile, targetDirectory);
        }
        else
        {
            scanFilePath = scanFile.FullName;
        }

        var station = tdxFile.AddStation();
        station.Name = item.ScanName;
        // The station and scan dates come from the scan file's file-system creation time, not from
        // the time of export.
        station.CreationDate = scanFile.CreationTime;
        // The position and the three orientation axes are stored on the station; import builds one
        // CoordinateSystem from these same three axes for every scan in the station.
        station.Transformation.Position = sdeScanId.PositionInMeter.ToTdx();
        station.Transformation.OrientationXAxis = sdeScanId.Orientation.XDirection.ToTdx();
        station.Transformation.OrientationYAxis = sdeScanId.Orientation.YDirection.ToTdx();
        station.Transformation.OrientationZAxis = sdeScanId.Orientation.ZDirection.ToTdx();
        var scan = station.AddTerrestrialScan();
        scan.Name = scanName;
        scan.CreationDate = scanFile.CreationTime; 
        scan.Color = sdeScanId.Color.ToTdx();
        scan.PointCount = (ulong)((SdeObject)sdeScanId).PointCount;
        scan.FilePath = scanFilePath;
        scan.Scale = sdeScanId.Scale.ToTdx();
    }

    /// <summary>
    /// Returns the file of the scan.
    /// </summary>
    private static FileInfo GetScanFile(Sde.ScanId scan, DirectoryInfo databaseDirectory)
    {
        // A missing database directory or scan file throws here, which ends Export with no
        // exchange file written.
        if (!databaseDirectory.Exists)
            throw new DirectoryNotFoundException(databaseDirectory.FullName);
        
        // Remove any leading directory separators like \ and /
        var relativePath = scan.FilePath.TrimStart('\\', '/');
        var scanFile = new FileInfo(Path.Combine(databaseDirectory.FullName, relativePath));
        if (!scanFile.Exists)
            throw new FileNotFoundException(scanFile.FullName);
        return scanFile;
    }

    private string CopyAndGetRelativeLocation(FileInfo sourceFile, DirectoryInfo target)
    {
        var targetFilename = sourceFile.Name;
        var destinationPath = Path.Combine(target.FullName, targetFilename);
        // Overwrites an existing file of the same name in the target folder.
        var scanFileCopy = sourceFile.CopyTo(destinationPath, true);
        CreatedFiles.Add(scanFileCopy);
        // Returns "job.tdf\name", which is relative to the folder holding the exchange file;
        // import resolves a relative path against that folder.
        return Path.Combine(target.Name, targetFilename);
    }
}
