/*
 * The geodetic library's coordinate-system model (the library itself is absent from the repo; written
 * from its callers): EPSG code, ellipsoid, datum, geoid, the coordinate-system record (Csib) and the
 * coordinate system with its system/zone grouping.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Brimeto.Rw.TGL.CoordinateSystems;

public readonly struct EPSG : IEquatable<EPSG>
{
    public EPSG(uint code) => Code = code;

    public uint Code { get; }

    public bool IsValid => Code != 0;

    public static explicit operator EPSG(uint code) => new(code);

    public bool Equals(EPSG other) => Code == other.Code;
    public override bool Equals(object? obj) => obj is EPSG other && Equals(other);
    public override int GetHashCode() => (int)Code;
    public override string ToString() => IsValid ? $"EPSG:{Code}" : string.Empty;
}

public enum GeodeticDatumType
{
    WGS84,
    ThreeP,
    SevenP,
    MultiRegression,
    GridDatum,
    RTCMDatum,
}

public sealed class Ellipsoid
{
    public Ellipsoid(string name, double semiMajorAxis, double inverseFlattening)
    {
        Name = name;
        SemiMajorAxis = semiMajorAxis;
        InverseFlattening = inverseFlattening;
    }

    public string Name { get; }
    public double SemiMajorAxis { get; }
    public double InverseFlattening { get; }
    public double Flattening => 1.0 / InverseFlattening;
    /// <summary>First eccentricity squared.</summary>
    public double EccentricitySquared => Flattening * (2.0 - Flattening);

    public override string ToString() => Name;
}

/// <summary>
/// Datum with its shift to WGS84 as a seven-parameter (position vector) Helmert transformation:
/// translations in metres, rotations in arc seconds, scale in ppm.
/// </summary>
public sealed class GeodeticDatum
{
    public GeodeticDatum(string name, GeodeticDatumType type, Ellipsoid ellipsoid, double[] toWgs84)
    {
        Name = name;
        Type = type;
        Ellipsoid = ellipsoid;
        ToWgs84 = toWgs84;
    }

    public string Name { get; }
    public GeodeticDatumType Type { get; }
    public Ellipsoid Ellipsoid { get; }
    /// <summary>dx, dy, dz [m], rx, ry, rz [arc seconds], scale [ppm].</summary>
    public double[] ToWgs84 { get; }

    public override string ToString() => Name;
}

/// <summary>Height reference; a constant undulation stands for the geoid model (0: ellipsoidal heights).</summary>
public sealed class Geoid
{
    public Geoid(string name, double undulation)
    {
        Name = name;
        Undulation = undulation;
    }

    public string Name { get; }
    public double Undulation { get; }

    public override string ToString() => Name;
}

/// <summary>
/// The coordinate-system record. Its text form is one line of the database file
/// (fields separated by ';'); <see cref="Base64"/> carries that line as UTF-8.
/// </summary>
public sealed class Csib
{
    // System;Zone;Record;EPSG;Datum;DatumType;Ellipsoid;a;1/f;dx;dy;dz;rx;ry;rz;ppm;Geoid;N;lat0;lon0;k0;FE;FN
    internal const int FieldCount = 23;

    private readonly string[] _fields;

    private Csib(string line)
    {
        var fields = line.Trim().Split(';');
        if (fields.Length != FieldCount)
            throw new FormatException($"coordinate-system record needs {FieldCount} fields, has {fields.Length}");
        _fields = fields;

        SystemName = fields[0];
        ZoneName = fields[1];
        RecordName = fields[2];
        EPSG = new EPSG(uint.Parse(fields[3], CultureInfo.InvariantCulture));
        var ellipsoid = new Ellipsoid(fields[6], Number(7), Number(8));
        Datum = new GeodeticDatum(fields[4], Enum.Parse<GeodeticDatumType>(fields[5]), ellipsoid,
            new[] { Number(9), Number(10), Number(11), Number(12), Number(13), Number(14), Number(15) });
        Geoid = new Geoid(fields[16], Number(17));
        LatitudeOfOrigin = Number(18);
        CentralMeridian = Number(19);
        ScaleFactor = Number(20);
        FalseEasting = Number(21);
        FalseNorthing = Number(22);
        Text = string.Join(";", fields);
    }

    private double Number(int index) => double.Parse(_fields[index], NumberStyles.Float, CultureInfo.InvariantCulture);

    internal static Csib Parse(string line) => new(line);

    /// <summary>Parses a record from its Base64 form.</summary>
    public static Csib Create(string base64) => new(Encoding.UTF8.GetString(Convert.FromBase64String(base64)));

    internal string Text { get; }
    public string Base64 => Convert.ToBase64String(Encoding.UTF8.GetBytes(Text));

    public string SystemName { get; }
    public string ZoneName { get; }
    public string RecordName { get; }
    public EPSG EPSG { get; }
    public GeodeticDatum Datum { get; }
    public Geoid Geoid { get; }
    /// <summary>Transverse Mercator parameters: degrees, scale, metres.</summary>
    public double LatitudeOfOrigin { get; }
    public double CentralMeridian { get; }
    public double ScaleFactor { get; }
    public double FalseEasting { get; }
    public double FalseNorthing { get; }
}

public sealed class GeodeticCoordinateSystem : IEquatable<GeodeticCoordinateSystem>
{
    private GeodeticCoordinateSystem(Csib csib) => Csib = csib;

    public static GeodeticCoordinateSystem Create(Csib csib) => new(csib ?? throw new ArgumentNullException(nameof(csib)));

    public Csib Csib { get; }

    public string SystemName => Csib.SystemName;
    public string ZoneName => Csib.ZoneName;
    public string RecordName => Csib.RecordName;
    public EPSG EPSG => Csib.EPSG;
    public GeodeticDatum Datum => Csib.Datum;
    public Ellipsoid Ellipsoid => Csib.Datum.Ellipsoid;
    public Geoid Geoid => Csib.Geoid;

    /// <summary>Writes the record to a .csib file (its text line).</summary>
    public void Serialize(string fileName) => File.WriteAllText(fileName, Csib.Text + Environment.NewLine, Encoding.UTF8);

    public static GeodeticCoordinateSystem Deserialize(string fileName) => new(Csib.Parse(File.ReadAllText(fileName, Encoding.UTF8)));

    public bool Equals(GeodeticCoordinateSystem? other) => other is not null && other.Csib.Text == Csib.Text;
    public override bool Equals(object? obj) => Equals(obj as GeodeticCoordinateSystem);
    public override int GetHashCode() => Csib.Text.GetHashCode();

    public override string ToString() => EPSG.IsValid ? $"{RecordName} ({EPSG})" : RecordName;
}

/// <summary>A zone of a geodetic system, e.g. zone 32 of UTM; its first record is the default.</summary>
public sealed class GeodeticSystemZone
{
    private readonly GeodeticCoordinateSystem[] _records;

    internal GeodeticSystemZone(string systemName, string zoneName, GeodeticCoordinateSystem[] records)
    {
        SystemName = systemName;
        ZoneName = zoneName;
        _records = records;
    }

    public string SystemName { get; }
    public string ZoneName { get; }

    public GeodeticCoordinateSystem GetDefaultCoordinateSystem() => _records[0];

    public override string ToString() => ZoneName;
}

/// <summary>A geodetic system (e.g. UTM/ETRS89, Gauss-Krueger) grouping its zones.</summary>
public sealed class GeodeticSystem
{
    private readonly GeodeticSystemZone[] _zones;

    internal GeodeticSystem(string name, GeodeticSystemZone[] zones)
    {
        Name = name;
        _zones = zones;
    }

    public string Name { get; }

    public GeodeticSystemZone[] GetZones() => _zones;

    public override string ToString() => Name;
}
