// Stand-in for the netDxf package (not served by any registry): reads DXF text (group code / value
// pairs) into a DxfDocument: header variables, layers, text styles, blocks and the entities the repo uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;
using netDxf.Units;

namespace netDxf.IO
{
    /// <summary>
    /// Reads only text DXF, as pairs of lines; netDxf also reads binary DXF, which this stub cannot
    /// parse.
    /// </summary>
    internal class DxfReader
    {
        readonly TextReader _reader;
        readonly DxfDocument _doc = new DxfDocument();
        readonly Dictionary<string, Block> _blocks = new Dictionary<string, Block>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, TextStyle> _styles = new Dictionary<string, TextStyle>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, DimensionStyle> _dimStyles = new Dictionary<string, DimensionStyle>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, ImageDefinition> _imageDefinitions = new Dictionary<string, ImageDefinition>();
        readonly List<(Image Image, string Handle)> _images = new List<(Image, string)>();
        (int Code, string Value) _pair;
        bool _pushedBack;

        public DxfReader(TextReader reader) { _reader = reader; }

        public static DxfVersion ReadVersion(TextReader reader)
        {
            var r = new DxfReader(reader);
            while (r.Next())
            {
                if (r._pair.Code == 9 && r._pair.Value == "$ACADVER" && r.Next())
                    return ParseVersion(r._pair.Value);
                if (r._pair.Code == 0 && r._pair.Value == "ENDSEC")
                    break;
            }
            return DxfVersion.Unknown;
        }

        static DxfVersion ParseVersion(string text)
        {
            return text.StartsWith("AC", StringComparison.Ordinal) && int.TryParse(text.Substring(2), out var number) &&
                   Enum.IsDefined(typeof(DxfVersion), number)
                ? (DxfVersion)number
                : DxfVersion.Unknown;
        }

        bool Next()
        {
            if (_pushedBack)
            {
                _pushedBack = false;
                return true;
            }
            var code = _reader.ReadLine();
            while (code != null && code.Trim().Length == 0)
                code = _reader.ReadLine();
            if (code == null)
                return false;
            var value = _reader.ReadLine() ?? throw new InvalidDataException("DXF group code without value");
            _pair = (int.Parse(code.Trim(), CultureInfo.InvariantCulture), value.Trim());
            return true;
        }

        void PushBack() { _pushedBack = true; }
        double D => double.Parse(_pair.Value, CultureInfo.InvariantCulture);
        int I => int.Parse(_pair.Value, CultureInfo.InvariantCulture);

        public DxfDocument Read()
        {
            var sawSection = false;
            while (Next())
            {
                if (_pair.Code != 0)
                    continue;
                if (_pair.Value == "EOF")
                    break;
                if (_pair.Value != "SECTION" || !Next())
                    continue;
                sawSection = true;
                switch (_pair.Value)
                {
                    case "HEADER": ReadHeader(); break;
                    case "TABLES": ReadTables(); break;
                    case "BLOCKS": ReadBlocks(); break;
                    case "ENTITIES":
                        foreach (var entity in ReadEntities("ENDSEC"))
                            _doc.Entities.Add(entity);
                        break;
                    case "OBJECTS": ReadObjects(); break;
                }
            }
            if (!sawSection)
                throw new InvalidDataException("No DXF section found");
            foreach (var (image, handle) in _images)
                if (handle != null && _imageDefinitions.TryGetValue(handle, out var definition))
                    image.Definition = definition;
            return _doc;
        }

        void ReadHeader()
        {
            string variable = null;
            while (Next() && !(_pair.Code == 0 && _pair.Value == "ENDSEC"))
            {
                if (_pair.Code == 9) { variable = _pair.Value; continue; }
                // Only these five header variables are kept and all others are skipped, whereas
                // netDxf reads many more header variables into the document.
                switch (variable)
                {
                    case "$ACADVER": _doc.DrawingVariables.AcadVer = ParseVersion(_pair.Value); break;
                    case "$INSUNITS": _doc.DrawingVariables.InsUnits = (DrawingUnits)I; break;
                    case "$LUNITS": _doc.DrawingVariables.LUnits = (LinearUnitType)I; break;
                    case "$AUNITS": _doc.DrawingVariables.AUnits = (AngleUnitType)I; break;
                    case "$LUPREC": _doc.DrawingVariables.LUprec = (short)I; break;
                }
            }
        }

        // Reads the group codes of one table entry or entity up to the next code 0.
        List<(int Code, string Value)> ReadGroup()
        {
            var group = new List<(int, string)>();
            while (Next())
            {
                if (_pair.Code == 0) { PushBack(); break; }
                group.Add(_pair);
            }
            return group;
        }

        static string S(List<(int Code, string Value)> g, int code, string fallback = null) =>
            g.Where(p => p.Code == code).Select(p => p.Value).DefaultIfEmpty(fallback).First();
        static double N(List<(int Code, string Value)> g, int code, double fallback = 0) =>
            g.Where(p => p.Code == code).Select(p => double.Parse(p.Value, CultureInfo.InvariantCulture)).DefaultIfEmpty(fallback).First();
        static Vector3 V3(List<(int Code, string Value)> g, int code) => new Vector3(N(g, code), N(g, code + 10), N(g, code + 20));
        static Vector2 V2(List<(int Code, string Value)> g, int code) => new Vector2(N(g, code), N(g, code + 10));

        void ReadTables()
        {
            while (Next() && !(_pair.Code == 0 && _pair.Value == "ENDSEC"))
            {
                if (_pair.Code != 0)
                    continue;
                var kind = _pair.Value;
                var g = ReadGroup();
                // Only LAYER, STYLE and DIMSTYLE entries are read here; other tables such as LTYPE
                // are passed over, unlike netDxf, which loads them into the document's tables.
                switch (kind)
                {
                    case "LAYER":
                        var layer = _doc.Layers.Add(new Layer(S(g, 2, "0")));
                        layer.Color = new AciColor((short)Math.Abs(N(g, 62, 7)));
                        layer.Lineweight = (Lineweight)(int)N(g, 370, (int)Lineweight.Default);
                        layer.Linetype = new Linetype(S(g, 6, "Continuous"));
                        break;
                    case "STYLE":
                        var name = S(g, 2, "Standard");
                        _styles[name] = new TextStyle(name, S(g, 3, ""));
                        break;
                    case "DIMSTYLE":
                        var style = new DimensionStyle(S(g, 2, "Standard"))
                        {
                            DimScaleOverall = N(g, 40, 1),
                            ArrowSize = N(g, 41, 0.18),
                            ExtLineOffset = N(g, 42, 0.0625),
                            ExtLineExtend = N(g, 44, 0.18),
                            TextHeight = N(g, 140, 0.18),
                            TextOffset = N(g, 147, 0.09),
                            TextVerticalPlacement = (DimensionStyleTextVerticalPlacement)(int)N(g, 77),
                            TextColor = new AciColor((short)N(g, 178, 256)),
                            FitDimLineForce = N(g, 172) != 0,
                            SuppressLinearTrailingZeros = ((int)N(g, 78) & 8) != 0
                        };
                        _dimStyles[style.Name] = style;
                        break;
                }
            }
        }

        void ReadBlocks()
        {
            while (Next() && !(_pair.Code == 0 && _pair.Value == "ENDSEC"))
            {
                if (_pair.Code != 0 || _pair.Value != "BLOCK")
                    continue;
                var g = ReadGroup();
                var block = Block(S(g, 2, ""));
                block.Entities.AddRange(ReadEntities("ENDBLK"));
            }
        }

        Block Block(string name)
        {
            if (!_blocks.TryGetValue(name, out var block))
                _blocks[name] = block = new Block(name);
            return block;
        }

        void ReadObjects()
        {
            while (Next() && !(_pair.Code == 0 && _pair.Value == "ENDSEC"))
            {
                // Only IMAGEDEF objects are read; netDxf also reads other objects such as
                // dictionaries, groups and layouts.
                if (_pair.Code != 0 || _pair.Value != "IMAGEDEF")
                    continue;
                var g = ReadGroup();
                _imageDefinitions[S(g, 5, "")] = new ImageDefinition(S(g, 1, ""), (int)N(g, 10), (int)N(g, 20));
            }
        }

        IEnumerable<EntityObject> ReadEntities(string end)
        {
            var entities = new List<EntityObject>();
            while (Next())
            {
                if (_pair.Code != 0)
                    continue;
                var kind = _pair.Value;
                if (kind == end)
                {
                    ReadGroup();
                    break;
                }
                if (kind == "ENDSEC" || kind == "EOF")
                {
                    PushBack();
                    break;
                }
                var g = ReadGroup();
                var entity = ReadEntity(kind, g);
                if (entity == null)
                    continue;
                // Each entity gets a new Layer object carrying the read name, rather than the
                // document's layer of that name, which netDxf assigns to entities.
                entity.Layer = new Layer(S(g, 8, "0"));
                entity.Color = new AciColor((short)N(g, 62, 256));
                entities.Add(entity);
            }
            return entities;
        }

        EntityObject ReadEntity(string kind, List<(int Code, string Value)> g)
        {
            switch (kind)
            {
                case "LINE":
                    return new Line(V3(g, 10), V3(g, 11));
                case "POINT":
                    var p = V3(g, 10);
                    return new Point(p.X, p.Y, p.Z);
                case "LWPOLYLINE":
                    return ReadLwPolyline(g);
                case "POLYLINE":
                    return ReadPolyline(g);
                case "TEXT":
                    return new Text(S(g, 1, ""), V3(g, 10), N(g, 40, 1)) { Style = Style(S(g, 7, "Standard")) };
                case "MTEXT":
                    var value = string.Concat(g.Where(x => x.Code == 3).Select(x => x.Value)) + S(g, 1, "");
                    return new MText(value, V3(g, 10), N(g, 40, 1), N(g, 41)) { Style = Style(S(g, 7, "Standard")) };
                case "INSERT":
                    return new Insert(Block(S(g, 2, "")), V3(g, 10)) { Scale = new Vector3(N(g, 41, 1), N(g, 42, 1), N(g, 43, 1)) };
                case "DIMENSION":
                    return ReadDimension(g);
                case "IMAGE":
                    var u = V3(g, 11);
                    var v = V3(g, 12);
                    var pixels = V2(g, 13);
                    var image = new Image(null, V3(g, 10), Length(u) * pixels.X, Length(v) * pixels.Y);
                    _images.Add((image, S(g, 340)));
                    return image;
                // Entity kinds other than those above, such as CIRCLE, ARC or HATCH, give null and
                // ReadEntities drops them, whereas netDxf reads them as entities.
                default:
                    return null;
            }
        }

        static double Length(Vector3 v) => Math.Sqrt(v.X * v.X + v.Y * v.Y + v.Z * v.Z);

        TextStyle Style(string name) => _styles.TryGetValue(name, out var style) ? style.Clone() : new TextStyle(name, "");

        static Polyline2D ReadLwPolyline(List<(int Code, string Value)> g)
        {
            var polyline = new Polyline2D { IsClosed = ((int)N(g, 70) & 1) != 0, Elevation = N(g, 38) };
            Polyline2DVertex vertex = null;
            double x = 0;
            foreach (var (code, value) in g)
            {
                var number = code >= 10 && code <= 42 ? double.Parse(value, CultureInfo.InvariantCulture) : 0;
                switch (code)
                {
                    case 10: x = number; break;
                    case 20:
                        vertex = new Polyline2DVertex(x, number);
                        polyline.Vertexes.Add(vertex);
                        break;
                    case 40: if (vertex != null) vertex.StartWidth = number; break;
                    case 41: if (vertex != null) vertex.EndWidth = number; break;
                    case 42: if (vertex != null) vertex.Bulge = number; break;
                }
            }
            return polyline;
        }

        // A POLYLINE is followed by its VERTEX entities and a SEQEND; flag 8 marks a 3D polyline.
        EntityObject ReadPolyline(List<(int Code, string Value)> g)
        {
            var flags = (int)N(g, 70);
            var vertices = new List<List<(int Code, string Value)>>();
            while (Next())
            {
                if (_pair.Code != 0)
                    continue;
                if (_pair.Value == "VERTEX")
                {
                    vertices.Add(ReadGroup());
                    continue;
                }
                if (_pair.Value == "SEQEND")
                    ReadGroup();
                else
                    PushBack();
                break;
            }
            if ((flags & 8) != 0)
                return new Polyline3D(vertices.Select(v => V3(v, 10)), (flags & 1) != 0);
            return new Polyline2D(vertices.Select(v => new Polyline2DVertex(N(v, 10), N(v, 20), N(v, 42))), (flags & 1) != 0)
            {
                Elevation = N(g, 30)
            };
        }

        EntityObject ReadDimension(List<(int Code, string Value)> g)
        {
            var styleName = S(g, 3, "Standard");
            var style = _dimStyles.TryGetValue(styleName, out var s) ? s.Clone() : new DimensionStyle(styleName);
            var first = V2(g, 13);
            var second = V2(g, 14);
            Dimension dimension = ((int)N(g, 70) & 7) == 1
                ? new AlignedDimension(first, second, 0, style)
                : new LinearDimension(first, second, 0, N(g, 50), style);
            dimension.TextReferencePoint = V2(g, 11);
            var text = S(g, 1);
            dimension.UserText = string.IsNullOrEmpty(text) || text == "<>" ? null : text;
            var blockName = S(g, 2);
            if (!string.IsNullOrEmpty(blockName))
                dimension.Block = Block(blockName);
            return dimension;
        }
    }
}
