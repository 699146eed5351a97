/*
 * Checks coordinate conversions through the coordinate system database. Transform looks up both
 * systems by EPSG code and converts a grid point to global coordinates in the source system. It
 * then converts those to grid coordinates in the target system, asserting that both steps succeed.
 * Other tests cover non-finite input, text and EPSG search, the zone systems, and round trips of a
 * system through a file and through its base64 CSIB.
 */
using System;
using Brimeto.Rw.TGL.CoordinateSystems;
using Brimeto.Rw.TGL.Database;
using Brimeto.Rw.TGL.Transforms;
using Xunit;

namespace Brimeto.Rw.TGL.Wpf.Tests;

public class CoordinateTransformationTests
{
    /// <summary>
    /// The null-forgiving operator assumes the code exists; an unknown code gives null, as the
    /// search for 4711 below shows.
    /// </summary>
    private static GeodeticCoordinateSystem Epsg(uint code) =>
        CoordinateSystemDatabase.GetSingleton().SearchByEpsg((EPSG)code)!;

    private static GeodeticCoordinateENE Transform(uint from, uint to, GeodeticCoordinateENE point)
    {
        Assert.True(GeodeticCoordinateTransformer.Create(Epsg(from)).TryGridToGlobal(point, out var global).IsSuccess);
        Assert.True(GeodeticCoordinateTransformer.Create(Epsg(to)).TryGlobalToGrid(in global, out var grid).IsSuccess);
        return grid;
    }

    [Fact]
    public void GaussKruegerZone4ToEtrs89Utm32()
    {
        // reference values computed with PROJ for the same datum shift
        var grid = Transform(31468, 25832, new GeodeticCoordinateENE(4468000, 5333000, 100));
        // Both axes are checked to within 0.005 m.
        Assert.Equal(691103.575, grid.Easting, 0.005);
        Assert.Equal(5334409.999, grid.Northing, 0.005);
    }

    [Fact]
    public void BritishNationalGridToWgs84Utm31()
    {
        var grid = Transform(27700, 32631, new GeodeticCoordinateENE(577274.99, 69740.50, 0));
        Assert.Equal(322594.425, grid.Easting, 0.005);
        Assert.Equal(5597285.521, grid.Northing, 0.005);
    }

    [Fact]
    public void NonFiniteInputFails()
    {
        var transformer = GeodeticCoordinateTransformer.Create(Epsg(25832));
        // A NaN easting makes the conversion report failure instead of yielding a coordinate.
        Assert.False(transformer.TryGridToGlobal(new GeodeticCoordinateENE(double.NaN, 0, 0), out _).IsSuccess);
    }

    [Fact]
    public void DatabaseSearchAndZones()
    {
        var db = CoordinateSystemDatabase.GetSingleton();
        Assert.Contains(db.SearchByText("utm zone 32"), s => s.EPSG.Code == 25832);
        Assert.Null(db.SearchByEpsg((EPSG)4711));
        // Single requires exactly one zone system whose name starts with "Gauss".
        var gk = Assert.Single(db.GetZoneSystems(), s => s.Name.StartsWith("Gauss"));
        Assert.Equal(31467u, gk.GetZones()[0].GetDefaultCoordinateSystem().EPSG.Code);
    }

    [Fact]
    public void CsibFileAndBase64RoundTrip()
    {
        var system = Epsg(31468);
        var file = System.IO.Path.GetTempFileName();
        try
        {
            system.Serialize(file);
            // Assert.Equal uses Equals, so this passes only if the system's equality compares
            // content rather than references.
            Assert.Equal(system, GeodeticCoordinateSystem.Deserialize(file));
        }
        finally
        {
            System.IO.File.Delete(file);
        }
        Assert.Equal(system, GeodeticCoordinateSystem.Create(Csib.Create(system.Csib.Base64)));
    }
}
