/*
 * The geodetic library's coordinate transformer (absent from the repo; written from its callers in
 * 005, 010 and 021): grid coordinates of a coordinate system (easting, northing, elevation above the
 * geoid) <-> global WGS84 latitude, longitude (radians) and ellipsoidal height.
 */
using System;
using Brimeto.Rw.TGL.CoordinateSystems;
using Brimeto.Rw.TGL.Model;

namespace Brimeto.Rw.TGL.Transforms;

/// <summary>
/// The constructor checks no ranges. TryGlobalToGrid is what rejects non-finite values and
/// latitudes beyond ±π/2.
/// </summary>
public readonly struct GeodeticCoordinateLLH
{
    /// <param name="latitude">radians</param>
    /// <param name="longitude">radians</param>
    /// <param name="height">ellipsoidal height in metres</param>
    public GeodeticCoordinateLLH(double latitude, double longitude, double height)
    {
        Latitude = latitude;
        Longitude = longitude;
        Height = height;
    }

    public double Latitude { get; }
    public double Longitude { get; }
    public double Height { get; }
    /// <summary>
    /// Degree views of the radian values; a Latitude of π/4 reads as 45.
    /// </summary>
    public double LatitudeDegree => Latitude * 180.0 / Math.PI;
    public double LongitudeDegree => Longitude * 180.0 / Math.PI;
}

/// <summary>
/// Elevation is measured above the geoid. TryGridToGlobal adds the system's constant undulation to
/// get the ellipsoidal height, and TryGlobalToGrid subtracts it again.
/// </summary>
public readonly struct GeodeticCoordinateENE
{
    public GeodeticCoordinateENE(double easting, double northing, double elevation)
    {
        Easting = easting;
        Northing = northing;
        Elevation = elevation;
    }

    public double Easting { get; }
    public double Northing { get; }
    public double Elevation { get; }
}

/// <summary>
/// Only two results exist. Each access to Success or InvalidInput builds a new value; callers test
/// IsSuccess, and Message is for display.
/// </summary>
public readonly struct GeodeticReturnCode
{
    private GeodeticReturnCode(bool success, string message)
    {
        IsSuccess = success;
        Message = message;
    }

    public static GeodeticReturnCode Success => new(true, "success");
    public static GeodeticReturnCode InvalidInput => new(false, "coordinate out of range");

    public bool IsSuccess { get; }
    public string Message { get; }

    public override string ToString() => Message;
}

public sealed class GeodeticCoordinateTransformer : IDisposable
{
    /// <summary>
    /// The ellipsoid of the global side: semi-major axis 6378137 m and inverse flattening
    /// 298.257223563.
    /// </summary>
    private static readonly Ellipsoid Wgs84 = new("WGS 84", 6378137.0, 298.257223563);

    private readonly GeodeticCoordinateSystem _system;
    private readonly TransverseMercator _projection;

    /// <summary>
    /// The projection is built once, on the system's own ellipsoid, from the record's transverse
    /// Mercator parameters, so each transformer serves exactly one coordinate system.
    /// </summary>
    private GeodeticCoordinateTransformer(GeodeticCoordinateSystem system)
    {
        _system = system;
        var csib = system.Csib;
        _projection = new TransverseMercator(system.Ellipsoid, csib.LatitudeOfOrigin, csib.CentralMeridian,
            csib.ScaleFactor, csib.FalseEasting, csib.FalseNorthing);
    }

    public static GeodeticCoordinateTransformer Create(GeodeticCoordinateSystem system) =>
        new(system ?? throw new ArgumentNullException(nameof(system)));

    /// <summary>
    /// Runs the chain in this order: inverse projection to local latitude and longitude, cartesian
    /// coordinates on the local ellipsoid, Helmert shift to WGS84, then geodetic coordinates on
    /// WGS84. On failure the out value stays default.
    /// </summary>
    public GeodeticReturnCode TryGridToGlobal(in GeodeticCoordinateENE grid, out GeodeticCoordinateLLH global)
    {
        global = default;
        if (!double.IsFinite(grid.Easting) || !double.IsFinite(grid.Northing) || !double.IsFinite(grid.Elevation))
            return GeodeticReturnCode.InvalidInput;

        _projection.Inverse(grid.Easting, grid.Northing, out double lat, out double lon);
        // Adds the undulation to get the ellipsoidal height; for example an elevation of 100 m
        // with an undulation of 48 m gives 148 m.
        Geocentric.FromGeodetic(_system.Ellipsoid, lat, lon, grid.Elevation + _system.Geoid.Undulation,
            out double x, out double y, out double z);
        Geocentric.ShiftToWgs84(_system.Datum, false, ref x, ref y, ref z);
        Geocentric.ToGeodetic(Wgs84, x, y, z, out lat, out lon, out double h);
        // Catches NaN or infinity that arose anywhere along the chain; only latitude and longitude
        // are tested here.
        if (!double.IsFinite(lat) || !double.IsFinite(lon))
            return GeodeticReturnCode.InvalidInput;

        global = new GeodeticCoordinateLLH(lat, lon, h);
        return GeodeticReturnCode.Success;
    }

    /// <summary>
    /// Runs the chain of TryGridToGlobal backwards: WGS84 to cartesian, the inverse Helmert shift,
    /// local geodetic coordinates, then the forward projection.
    /// </summary>
    public GeodeticReturnCode TryGlobalToGrid(in GeodeticCoordinateLLH global, out GeodeticCoordinateENE grid)
    {
        grid = default;
        // A latitude beyond ±π/2 is not on the ellipsoid. Longitude has no limit because the
        // trigonometric functions wrap it.
        if (!double.IsFinite(global.Latitude) || !double.IsFinite(global.Longitude) || !double.IsFinite(global.Height)
            || Math.Abs(global.Latitude) > Math.PI / 2)
            return GeodeticReturnCode.InvalidInput;

        Geocentric.FromGeodetic(Wgs84, global.Latitude, global.Longitude, global.Height, out double x, out double y, out double z);
        Geocentric.ShiftToWgs84(_system.Datum, true, ref x, ref y, ref z);
        Geocentric.ToGeodetic(_system.Ellipsoid, x, y, z, out double lat, out double lon, out double h);
        _projection.Forward(lat, lon, out double easting, out double northing);
        // Only the projected values are tested. A non-finite easting or northing gives
        // InvalidInput and leaves grid at default.
        if (!double.IsFinite(easting) || !double.IsFinite(northing))
            return GeodeticReturnCode.InvalidInput;

        // The projection yields no height, so the elevation is the local ellipsoidal height minus
        // the undulation.
        grid = new GeodeticCoordinateENE(easting, northing, h - _system.Geoid.Undulation);
        return GeodeticReturnCode.Success;
    }

    /// <summary>The transformer holds no unmanaged resources here; callers release it when the system changes.</summary>
    public void Dispose()
    {
    }
}
