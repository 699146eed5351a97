/*
 * Exports one prepared scan to a TDX exchange file and imports it back, using a scan database
 * built in a temporary folder. The constructor makes sure the engine has started, opens a
 * database, writes a two-point scan and gives it a position, orientation, scale and colour.
 * Dispose closes the database and removes the folder. The export tests check the files written and
 * read them back through TdxFile; the import test checks the error the engine raises for the
 * copied scan.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Brimeto.Sde;
using Brimeto.Sde.Exceptions;
using Brimeto.Tdx;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Brimeto.Rw.DataExchange.Tests;

// SdeContext holds one engine start-up and one open database per process, so these tests run
// one after another in one class.
public sealed class TdxExchangeTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so the Lazy limits engine start-up to a single
    /// call.
    /// </summary>
    private static readonly Lazy<bool> Initialized = new(() =>
    {
        SdeContext.Initialize(NullLoggerFactory.Instance);
        return true;
    });

    private readonly string _dir = Directory.CreateTempSubdirectory("tdx-tests").FullName;
    private readonly SdeContext _context;
    private readonly ScanId _scan;

    public TdxExchangeTests()
    {
        _ = Initialized.Value;
        Directory.CreateDirectory(Path.Combine(_dir, "db"));
        _context = SdeContext.OpenOrCreate(Path.Combine(_dir, "db", "scans.sdb"));
        // Closing the stream yields the scan's id; the properties set after it are what the export
        // must carry over.
        using (var stream = new ScanStream2(_context.Database, 16))
        {
            stream.AddPoint(0, 0, 0, 0.5f, 10, 20, 30);
            stream.AddPoint(1, 2, 3, 0.5f, 10, 20, 30);
            _scan = stream.Close();
        }
        _scan.PositionInMeter = new Sde.Ext.Point3D(100, 200, 30);
        // The second vector is the y axis that the export must report as (-1, 0); the z scale of 2
        // and the colour are checked the same way.
        _scan.Orientation = new ScanId.CoordinateSystem(new Sde.Ext.Vector3D(0, 1, 0), new Sde.Ext.Vector3D(-1, 0, 0), new Sde.Ext.Vector3D(0, 0, 1));
        _scan.Scale = new SdeScaleFactors { xFactor = 1, yFactor = 1, zFactor = 2 };
        _scan.Color = Sde.Ext.Color.FromRgb(200, 100, 50);
        _context.Database.Save();
    }

    public void Dispose()
    {
        _context.Dispose();
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// The item's third text becomes the station name, and the db folder holds the scan file that
    /// is copied when copyScans is set.
    /// </summary>
    private TdxExport Export(string file, bool copyScans) =>
        new(file, new[] { new TdxExportItem("run 1", _scan, "scan A", new DirectoryInfo(Path.Combine(_dir, "db"))) }, copyScans);

    [Fact]
    public void Export_WritesStationWithScanAndCopiesTheScanFile()
    {
        var file = Path.Combine(_dir, "out", "job.tdx");
        var export = Export(file, true);

        export.Export(null, CancellationToken.None);

        // The copy goes into a folder named after the exchange file, job.tdf beside job.tdx, and
        // it is listed before the exchange file itself.
        var copy = Path.Combine(_dir, "out", "job.tdf", "scans.sdb");
        Assert.True(File.Exists(copy));
        Assert.Equal(new[] { copy, file }, export.CreatedFiles.Select(f => f.FullName));
        var station = Assert.Single(TdxFile.Deserialize(file).GetStationList());
        Assert.Equal("scan A", station.Name);
        Assert.Equal((100.0, 200.0, 30.0), (station.Transformation.Position.X, station.Transformation.Position.Y, station.Transformation.Position.Z));
        Assert.Equal((-1.0, 0.0), (station.Transformation.OrientationYAxis.X, station.Transformation.OrientationYAxis.Y));
        var scan = Assert.Single(station.GetTerrestrialScanList());
        // The scan path is stored relative to the exchange file's folder.
        Assert.Equal(Path.Combine("job.tdf", "scans.sdb"), scan.FilePath);
        Assert.Equal(2ul, scan.PointCount);
        Assert.Equal(2.0, scan.Scale.Z);
        Assert.Equal((200, 100, 50), (scan.Color.R, scan.Color.G, scan.Color.B));
    }

    [Fact]
    public void Export_Cancelled_RemovesCopiesAndWritesNoFile()
    {
        var file = Path.Combine(_dir, "out", "job.tdx");
        var export = Export(file, true);

        // With an already cancelled token no exchange file is written. The copy folder must still
        // exist, since GetFiles would throw otherwise, but it is left empty.
        export.Export(null, new CancellationToken(true));

        Assert.False(File.Exists(file));
        Assert.Empty(Directory.GetFiles(Path.Combine(_dir, "out", "job.tdf")));
    }

    [Fact]
    public void Import_ResolvesTheCopiedScanBesideTheFileAndHandsItToTheEngine()
    {
        var file = Path.Combine(_dir, "out", "job.tdx");
        Export(file, true).Export(null, CancellationToken.None);
        var import = new TdxImport(_context.Database, file);

        // the scan path is found relative to the exchange file; the engine stand-in has no RWCX
        // import, so it refuses the scan it is handed
        var ex = Assert.Throws<SdeException>(() => import.ImportScans(null, CancellationToken.None).ToList());
        Assert.Contains("RWCX", ex.Message);
        // ToList enumerates the import, so errors raised during iteration occur inside
        // Assert.Throws; a missing exchange file raises FileNotFoundException.
        Assert.Throws<FileNotFoundException>(() => new TdxImport(_context.Database, Path.Combine(_dir, "none.tdx")).ImportScans(null, CancellationToken.None).ToList());
    }
}
