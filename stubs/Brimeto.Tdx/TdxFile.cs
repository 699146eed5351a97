/*
 * Stand-in for the absent TDX exchange library (Brimeto.Tdx): an exchange file holds stations,
 * each with a transformation (position and three orientation axes) and terrestrial scans (name,
 * date, colour, point count, scan file path, scale). Only the members 048 calls. The layout on
 * disk is this stand-in's own plain XML, not the real TDX format, which its callers do not show;
 * Serialize and Deserialize write and read it for real.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Brimeto.Tdx
{
    public sealed class TdxFile
    {
        private readonly List<Station> _stations = new List<Station>();

        private TdxFile()
        {
        }

        public string ApplicationWriterName { get; set; }
        public DateTime CreationDate { get; set; }

        public static TdxFile NewTdxFile() => new TdxFile();

        public Station AddStation()
        {
            var station = new Station();
            _stations.Add(station);
            return station;
        }

        public IReadOnlyList<Station> GetStationList() => _stations;

        public void Serialize(string filename)
        {
            new XDocument(new XElement("tdx",
                new XAttribute("writer", ApplicationWriterName ?? string.Empty),
                new XAttribute("created", CreationDate),
                _stations.Select(s => new XElement("station",
                    new XAttribute("name", s.Name ?? string.Empty),
                    new XAttribute("created", s.CreationDate),
                    Write("position", s.Transformation.Position.X, s.Transformation.Position.Y, s.Transformation.Position.Z),
                    Write("xAxis", s.Transformation.OrientationXAxis),
                    Write("yAxis", s.Transformation.OrientationYAxis),
                    Write("zAxis", s.Transformation.OrientationZAxis),
                    s.GetTerrestrialScanList().Select(t => new XElement("terrestrialScan",
                        new XAttribute("name", t.Name ?? string.Empty),
                        new XAttribute("created", t.CreationDate),
                        new XAttribute("color", $"{t.Color.R} {t.Color.G} {t.Color.B}"),
                        new XAttribute("points", t.PointCount),
                        new XAttribute("file", t.FilePath ?? string.Empty),
                        Write("scale", t.Scale))))))).Save(filename);
        }

        public static TdxFile Deserialize(string filename)
        {
            var root = XDocument.Load(filename).Root;
            if (root?.Name != "tdx")
                throw new FormatException("not a TDX file: " + filename);

            var file = new TdxFile
            {
                ApplicationWriterName = (string)root.Attribute("writer"),
                CreationDate = (DateTime)root.Attribute("created")
            };
            foreach (var s in root.Elements("station"))
            {
                var station = file.AddStation();
                station.Name = (string)s.Attribute("name");
                station.CreationDate = (DateTime)s.Attribute("created");
                var p = Read(s, "position");
                station.Transformation.Position = new Point3D(p.X, p.Y, p.Z);
                station.Transformation.OrientationXAxis = Read(s, "xAxis");
                station.Transformation.OrientationYAxis = Read(s, "yAxis");
                station.Transformation.OrientationZAxis = Read(s, "zAxis");
                foreach (var t in s.Elements("terrestrialScan"))
                {
                    var scan = station.AddTerrestrialScan();
                    scan.Name = (string)t.Attribute("name");
                    scan.CreationDate = (DateTime)t.Attribute("created");
                    var rgb = ((string)t.Attribute("color")).Split(' ').Select(byte.Parse).ToArray();
                    scan.Color = Color.FromRgb(rgb[0], rgb[1], rgb[2]);
                    scan.PointCount = (ulong)t.Attribute("points");
                    scan.FilePath = (string)t.Attribute("file");
                    scan.Scale = Read(t, "scale");
                }
            }
            return file;
        }

        private static XElement Write(string name, Vector3D v) => Write(name, v.X, v.Y, v.Z);

        private static XElement Write(string name, double x, double y, double z) =>
            new XElement(name, string.Join(" ", new[] { x, y, z }.Select(d => d.ToString("R", CultureInfo.InvariantCulture))));

        private static Vector3D Read(XElement parent, string name)
        {
            var element = parent.Element(name) ?? throw new FormatException("missing " + name);
            var v = element.Value.Split(' ').Select(d => double.Parse(d, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3D(v[0], v[1], v[2]);
        }
    }

    public sealed class Station
    {
        private readonly List<TerrestrialScan> _scans = new List<TerrestrialScan>();

        public string Name { get; set; }
        public DateTime CreationDate { get; set; }
        public Transformation Transformation { get; } = new Transformation();
        public uint ScanCount => (uint)_scans.Count;

        public TerrestrialScan AddTerrestrialScan()
        {
            var scan = new TerrestrialScan();
            _scans.Add(scan);
            return scan;
        }

        public IReadOnlyList<TerrestrialScan> GetTerrestrialScanList() => _scans;
    }

    public sealed class Transformation
    {
        public Point3D Position { get; set; }
        public Vector3D OrientationXAxis { get; set; } = new Vector3D(1, 0, 0);
        public Vector3D OrientationYAxis { get; set; } = new Vector3D(0, 1, 0);
        public Vector3D OrientationZAxis { get; set; } = new Vector3D(0, 0, 1);
    }

    public sealed class TerrestrialScan
    {
        public string Name { get; set; }
        public DateTime CreationDate { get; set; }
        public Color Color { get; set; }
        public ulong PointCount { get; set; }
        public string FilePath { get; set; }
        public Vector3D Scale { get; set; } = new Vector3D(1, 1, 1);
    }

    public readonly struct Point3D
    {
        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public readonly struct Vector3D
    {
        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public readonly struct Color
    {
        private Color(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public static Color FromRgb(byte r, byte g, byte b) => new Color(r, g, b);
    }
}
