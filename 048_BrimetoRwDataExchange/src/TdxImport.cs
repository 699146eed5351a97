/*
 * Reads an exchange file and imports every terrestrial scan into the database, giving each scan
 * its station's position and orientation and its own scale and colour. ImportScans is a lazy
 * iterator, so each scan is imported only when the caller enumerates its item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using log4net;

using Brimeto.Sde;
using Brimeto.Sde.Ext;
using Brimeto.Tdx;
using Point3D = Brimeto.Sde.Ext.Point3D;

namespace Brimeto.Rw.DataExchange;

public class TdxImport
{
    private readonly Database _db;
    private readonly string _filename;
    private static readonly ILog Logger = LogManager.GetLogger("TdxImport");

    public TdxImport(Database db, string filename)
    {
        _db = db ?? throw new ArgumentNullException(nameof(db));
        _filename = filename ?? throw new ArgumentNullException(nameof(filename));
    }

    /// <summary>
    /// Because this method uses yield, even the file check and deserialization wait until the first
    /// MoveNext call, and stopping the enumeration early leaves later scans unimported.
    /// </summary>
    public IEnumerable<TdxImportItem> ImportScans(IProgress<int> progressCallback, CancellationToken ct)
    {
        Logger.InfoFormat("Reading TDX file '{0}'", Path.GetFileNameWithoutExtension(_filename));

        if (!File.Exists(_filename))
            throw new FileNotFoundException(_filename, _filename);
        
        var tdxFile = TdxFile.Deserialize(_filename);
        var index = 0;
        var stations = tdxFile.GetStationList();
        // This total is used only inside the scan loop, so a file with no scans never divides by
        // zero.
        var totalScans = stations.Sum(s => (int)s.ScanCount);
        foreach (var station in stations)
        {
            var stationName = station.Name;
            var transformation = station.Transformation;
            var scans = station.GetTerrestrialScanList();
            // Converted once per station and shared by all of that station's scans.
            var stationPosition = transformation.Position.ToSde();
            var stationOrientation = new ScanId.CoordinateSystem(
                transformation.OrientationXAxis.ToSde(),
                transformation.OrientationYAxis.ToSde(),
                transformation.OrientationZAxis.ToSde());

            foreach (var scan in scans)
            {
                // Checked before each scan; scans already yielded have already gone through
                // ImportRwcx.
                if (ct.IsCancellationRequested)
                {
                    Logger.Info("cancellation requested");
                    yield break;
                }

                var item = ImportScan(scan, stationName, stationPosition, stationOrientation);
                var percentage = (int) (100.0 * (++index) / totalScans);
                progressCallback?.Report(percentage);
                yield return item;
            }
        }
    }

    private TdxImportItem ImportScan(TerrestrialScan scan, string stationName,
        Point3D stationPosition, ScanId.CoordinateSystem stationOrientation)
    {
        var name = scan.Name;
        var filepath = scan.FilePath;
        Logger.Info($" + {name} with {scan.PointCount} points @ {filepath}");
        // The path may be absolute or relative to the TDX file.
        if (!File.Exists(filepath))
        {
            // Falls back to resolving the path against the exchange file's folder, which matches
            // the relative paths that export writes for copied scans.
            filepath = Path.Combine(Path.GetDirectoryName(_filename), scan.FilePath);
            if (!File.Exists(filepath))
                throw new FileNotFoundException(filepath, filepath);
        }
        var scanId = _db.ImportRwcx(filepath);
        // These are set on the ScanId returned by ImportRwcx, so they replace whatever values it
        // held after the import.
        scanId.Orientation = stationOrientation;
        scanId.Scale = scan.Scale.ToSdeScale();
        scanId.PositionInMeter = stationPosition;
        scanId.Color = scan.Color.ToSde();
        return new TdxImportItem(stationName, name, scanId);
    }
}

/// <summary>
/// Result of one imported scan, keeping the station name next to the scan name because one station
/// can hold several scans.
/// </summary>
public class TdxImportItem
{
    public string StationName { get; }
    public string Name { get; }
    public ScanId ScanId { get; }

    public TdxImportItem(string stationName, string name, ScanId scanId)
    {
        StationName = stationName;
        Name = name;
        ScanId = scanId;
    }
}
