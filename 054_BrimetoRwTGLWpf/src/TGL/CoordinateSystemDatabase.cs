/*
 * The geodetic library's coordinate-system database (absent from the repo; written from its
 * callers). It reads the plain database file shipped beside the assembly (TGL/CoordinateSystems.csd,
 * one Csib record a line, '#' starts a comment); IsInstalled tells whether that file is there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.TGL.CoordinateSystems;

namespace Brimeto.Rw.TGL.Database;

public sealed class CoordinateSystemDatabase
{
    private static CoordinateSystemDatabase? _singleton;

    private readonly GeodeticCoordinateSystem[] _records;

    private static readonly string FileName = Path.Combine(
        Path.GetDirectoryName(typeof(CoordinateSystemDatabase).Assembly.Location) ?? AppContext.BaseDirectory,
        "TGL", "CoordinateSystems.csd");

    public static bool IsInstalled => File.Exists(FileName);

    private CoordinateSystemDatabase(string fileName)
    {
        _records = File.ReadLines(fileName)
            .Where(l => !string.IsNullOrWhiteSpace(l) && !l.TrimStart().StartsWith('#'))
            .Select(l => GeodeticCoordinateSystem.Create(Csib.Parse(l)))
            .ToArray();
    }

    public static CoordinateSystemDatabase GetSingleton() => _singleton ??= new CoordinateSystemDatabase(FileName);

    /// <summary>Records whose system, zone or record name holds the text (case-insensitive).</summary>
    public IEnumerable<GeodeticCoordinateSystem> SearchByText(string text) =>
        _records.Where(r => r.RecordName.Contains(text, StringComparison.OrdinalIgnoreCase)
                            || r.SystemName.Contains(text, StringComparison.OrdinalIgnoreCase)
                            || r.ZoneName.Contains(text, StringComparison.OrdinalIgnoreCase));

    public GeodeticCoordinateSystem? SearchByEpsg(EPSG epsg) =>
        epsg.IsValid ? _records.FirstOrDefault(r => r.EPSG.Equals(epsg)) : null;

    /// <summary>The systems with their zones, in file order.</summary>
    public IEnumerable<GeodeticSystem> GetZoneSystems() =>
        _records.GroupBy(r => r.SystemName).Select(s => new GeodeticSystem(s.Key,
            s.GroupBy(r => r.ZoneName).Select(z => new GeodeticSystemZone(s.Key, z.Key, z.ToArray())).ToArray()));
}
