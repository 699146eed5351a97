// Stand-in for the netDxf package (not served by any registry): writes a DxfDocument as DXF text in the
// AutoCAD 2000+ layout (handles, subclass markers, symbol tables, model space block, objects).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;

namespace netDxf.IO
{
    internal class DxfWriter
    {
        readonly TextWriter _w;
        readonly DxfDocument _doc;
        readonly Dictionary<ImageDefinition, string> _imageDefinitions = new Dictionary<ImageDefinition, string>();
        readonly Dictionary<string, string> _blockRecords = new Dictionary<string, string>();
        readonly Dictionary<Dimension, Block> _dimensionBlocks = new Dictionary<Dimension, Block>();
        int _handle = 0x20;

        public DxfWriter(TextWriter writer, DxfDocument doc) { _w = writer; _doc = doc; }

        string NewHandle() => (_handle++).ToString("X", CultureInfo.InvariantCulture);

        void P(int code, string value) { _w.WriteLine(code.ToString(CultureInfo.InvariantCulture).PadLeft(3)); _w.WriteLine(value); }
        void P(int code, double value) => P(code, value.ToString("R", CultureInfo.InvariantCulture));
        void P(int code, int value) => P(code, value.ToString(CultureInfo.InvariantCulture));
        void P(int code, Vector3 v) { P(code, v.X); P(code + 10, v.Y); P(code + 20, v.Z); }
        void P(int code, Vector2 v) { P(code, v.X); P(code + 10, v.Y); P(code + 20, 0.0); }

        public void Write()
        {
            var entities = _doc.Entities.All.ToList();
            foreach (var dimension in entities.OfType<Dimension>())
                _dimensionBlocks[dimension] = RenderDimension(dimension, "*D" + (_dimensionBlocks.Count + 1));
            var blocks = entities.OfType<Insert>().Select(i => i.Block)
                .Where(b => b != null && !string.IsNullOrEmpty(b.Name)).GroupBy(b => b.Name).Select(g => g.First())
                .Concat(_dimensionBlocks.Values).ToList();
            var styles = entities.Select(e => (e as Text)?.Style ?? (e as MText)?.Style).Where(s => s != null)
                .Prepend(TextStyle.Default).GroupBy(s => s.Name).Select(g => g.First()).ToList();
            var dimStyles = entities.OfType<Dimension>().Select(d => d.Style)
                .Prepend(DimensionStyle.Default).GroupBy(s => s.Name).Select(g => g.First()).ToList();
            foreach (var image in entities.OfType<Image>().Where(i => i.Definition != null))
                if (!_imageDefinitions.ContainsKey(image.Definition))
                    _imageDefinitions[image.Definition] = NewHandle();

            P(0, "SECTION"); P(2, "HEADER");
            // A version older than AutoCAD 2000 is written as AutoCAD 2000 here, whereas netDxf
            // refuses to save a document set to such a version.
            P(9, "$ACADVER"); P(1, "AC" + (int)(_doc.DrawingVariables.AcadVer < DxfVersion.AutoCad2000 ? DxfVersion.AutoCad2000 : _doc.DrawingVariables.AcadVer));
            // The handle seed is a fixed value in this stub; netDxf writes the document's actual
            // next handle.
            P(9, "$HANDSEED"); P(5, "FFFFF");
            P(9, "$INSUNITS"); P(70, (int)_doc.DrawingVariables.InsUnits);
            P(9, "$LUNITS"); P(70, (int)_doc.DrawingVariables.LUnits);
            P(9, "$LUPREC"); P(70, (int)_doc.DrawingVariables.LUprec);
            P(9, "$AUNITS"); P(70, (int)_doc.DrawingVariables.AUnits);
            P(0, "ENDSEC");

            P(0, "SECTION"); P(2, "TABLES");
            Table("VPORT", 1, owner =>
            {
                Record("VPORT", owner, "AcDbViewportTableRecord"); P(2, "*ACTIVE"); P(70, 0);
                P(10, 0.0); P(20, 0.0); P(11, 1.0); P(21, 1.0);
                P(12, _doc.Viewport.ViewCenter.X); P(22, _doc.Viewport.ViewCenter.Y);
                P(40, 1000.0); P(41, 1.0);
            });
            // The linetype table always holds these three entries, unlike netDxf, which writes the
            // linetypes of the document.
            Table("LTYPE", 3, owner =>
            {
                foreach (var name in new[] { "ByBlock", "ByLayer", "Continuous" })
                {
                    Record("LTYPE", owner, "AcDbLinetypeTableRecord"); P(2, name); P(70, 0);
                    P(3, name == "Continuous" ? "Solid line" : ""); P(72, 65); P(73, 0); P(40, 0.0);
                }
            });
            Table("LAYER", _doc.Layers.Count(), owner =>
            {
                foreach (var layer in _doc.Layers)
                {
                    Record("LAYER", owner, "AcDbLayerTableRecord"); P(2, layer.Name); P(70, 0);
                    P(62, (int)(layer.Color?.Index ?? 7)); P(6, layer.Linetype?.Name ?? "Continuous"); P(370, (int)layer.Lineweight);
                }
            });
            Table("STYLE", styles.Count, owner =>
            {
                foreach (var style in styles)
                {
                    Record("STYLE", owner, "AcDbTextStyleTableRecord"); P(2, style.Name); P(70, 0);
                    P(40, 0.0); P(41, 1.0); P(50, 0.0); P(71, 0); P(42, 2.5); P(3, style.FontFamilyName ?? ""); P(4, "");
                }
            });
            Table("VIEW", 0, owner => { });
            Table("UCS", 0, owner => { });
            Table("APPID", 1, owner => { Record("APPID", owner, "AcDbRegAppTableRecord"); P(2, "ACAD"); P(70, 0); });
            Table("DIMSTYLE", dimStyles.Count, owner =>
            {
                foreach (var style in dimStyles)
                {
                    P(0, "DIMSTYLE"); P(105, NewHandle()); P(330, owner); P(100, "AcDbSymbolTableRecord"); P(100, "AcDbDimStyleTableRecord");
                    P(2, style.Name); P(70, 0);
                    P(40, style.DimScaleOverall); P(41, style.ArrowSize); P(42, style.ExtLineOffset); P(44, style.ExtLineExtend);
                    P(77, (int)style.TextVerticalPlacement); P(78, style.SuppressLinearTrailingZeros ? 8 : 0);
                    P(140, style.TextHeight); P(147, style.TextOffset); P(172, style.FitDimLineForce ? 1 : 0);
                    P(178, (int)(style.TextColor?.Index ?? 256));
                }
            }, "AcDbDimStyleTable");
            var spaces = new[] { "*Model_Space", "*Paper_Space" }.Concat(blocks.Select(b => b.Name)).ToList();
            Table("BLOCK_RECORD", spaces.Count, owner =>
            {
                foreach (var name in spaces)
                {
                    var handle = NewHandle();
                    _blockRecords[name] = handle;
                    P(0, "BLOCK_RECORD"); P(5, handle); P(330, owner); P(100, "AcDbSymbolTableRecord"); P(100, "AcDbBlockTableRecord"); P(2, name);
                }
            });
            P(0, "ENDSEC");

            P(0, "SECTION"); P(2, "BLOCKS");
            foreach (var name in spaces)
            {
                var owner = _blockRecords[name];
                P(0, "BLOCK"); P(5, NewHandle()); P(330, owner); P(100, "AcDbEntity"); P(8, "0"); P(100, "AcDbBlockBegin");
                P(2, name); P(70, name.StartsWith("*D", StringComparison.Ordinal) ? 1 : 0); P(10, new Vector3()); P(3, name); P(1, "");
                foreach (var entity in blocks.FirstOrDefault(b => b.Name == name)?.Entities ?? new List<EntityObject>())
                    WriteEntity(entity, owner);
                P(0, "ENDBLK"); P(5, NewHandle()); P(330, owner); P(100, "AcDbEntity"); P(8, "0"); P(100, "AcDbBlockEnd");
            }
            P(0, "ENDSEC");

            P(0, "SECTION"); P(2, "ENTITIES");
            foreach (var entity in entities)
                WriteEntity(entity, _blockRecords["*Model_Space"]);
            P(0, "ENDSEC");

            P(0, "SECTION"); P(2, "OBJECTS");
            var root = NewHandle();
            var group = NewHandle();
            P(0, "DICTIONARY"); P(5, root); P(330, "0"); P(100, "AcDbDictionary"); P(281, 1); P(3, "ACAD_GROUP"); P(350, group);
            P(0, "DICTIONARY"); P(5, group); P(330, root); P(100, "AcDbDictionary"); P(281, 1);
            foreach (var pair in _imageDefinitions)
            {
                P(0, "IMAGEDEF"); P(5, pair.Value); P(330, root); P(100, "AcDbRasterImageDef"); P(90, 0); P(1, pair.Key.FileName);
                P(10, (double)pair.Key.Width); P(20, (double)pair.Key.Height); P(11, 1.0); P(21, 1.0); P(280, 1); P(281, 0);
            }
            P(0, "ENDSEC");
            P(0, "EOF");
        }

        void Table(string name, int count, Action<string> entries, string subclass = null)
        {
            var handle = NewHandle();
            P(0, "TABLE"); P(2, name); P(5, handle); P(330, "0"); P(100, "AcDbSymbolTable"); P(70, count);
            if (subclass != null) P(100, subclass);
            entries(handle);
            P(0, "ENDTAB");
        }

        void Record(string kind, string owner, string subclass)
        {
            P(0, kind); P(5, NewHandle()); P(330, owner); P(100, "AcDbSymbolTableRecord"); P(100, subclass);
        }

        void Head(EntityObject entity, string owner, string handle = null)
        {
            P(0, entity.CodeName == "POLYLINE" ? "POLYLINE" : entity.CodeName);
            P(5, handle ?? NewHandle()); P(330, owner); P(100, "AcDbEntity"); P(8, entity.Layer?.Name ?? "0");
            if (entity.Color != null && entity.Color.Index != 256) P(62, (int)entity.Color.Index);
        }

        void WriteEntity(EntityObject entity, string owner)
        {
            // Entity types without a case here write nothing, while netDxf writes many more, such
            // as circles, arcs, ellipses and hatches.
            switch (entity)
            {
                case Line line:
                    Head(line, owner); P(100, "AcDbLine"); P(10, line.StartPoint); P(11, line.EndPoint);
                    break;
                case Point point:
                    Head(point, owner); P(100, "AcDbPoint"); P(10, point.Position);
                    break;
                case Polyline2D polyline:
                    Head(polyline, owner); P(100, "AcDbPolyline"); P(90, polyline.Vertexes.Count); P(70, polyline.IsClosed ? 1 : 0);
                    P(38, polyline.Elevation);
                    foreach (var v in polyline.Vertexes)
                    {
                        P(10, v.Position.X); P(20, v.Position.Y);
                        if (v.StartWidth != 0 || v.EndWidth != 0) { P(40, v.StartWidth); P(41, v.EndWidth); }
                        if (v.Bulge != 0) P(42, v.Bulge);
                    }
                    break;
                case Polyline3D polyline:
                    var handle = NewHandle();
                    Head(polyline, owner, handle); P(100, "AcDb3dPolyline"); P(66, 1); P(10, new Vector3()); P(70, 8 | (polyline.IsClosed ? 1 : 0));
                    foreach (var v in polyline.Vertexes)
                    {
                        P(0, "VERTEX"); P(5, NewHandle()); P(330, handle); P(100, "AcDbEntity"); P(8, polyline.Layer?.Name ?? "0");
                        P(100, "AcDbVertex"); P(100, "AcDb3dPolylineVertex"); P(10, v); P(70, 32);
                    }
                    P(0, "SEQEND"); P(5, NewHandle()); P(330, handle); P(100, "AcDbEntity"); P(8, polyline.Layer?.Name ?? "0");
                    break;
                case Text text:
                    Head(text, owner); P(100, "AcDbText"); P(10, text.Position); P(40, text.Height); P(1, text.Value ?? "");
                    P(7, text.Style?.Name ?? "Standard"); P(100, "AcDbText");
                    break;
                case MText mtext:
                    Head(mtext, owner); P(100, "AcDbMText"); P(10, mtext.Position); P(40, mtext.Height); P(41, mtext.RectangleWidth);
                    var value = mtext.Value ?? "";
                    for (; value.Length > 250; value = value.Substring(250)) P(3, value.Substring(0, 250));
                    P(1, value); P(7, mtext.Style?.Name ?? "Standard");
                    break;
                case Insert insert:
                    Head(insert, owner); P(100, "AcDbBlockReference"); P(2, insert.Block?.Name ?? ""); P(10, insert.Position);
                    P(41, insert.Scale.X); P(42, insert.Scale.Y); P(43, insert.Scale.Z);
                    break;
                case Dimension dimension:
                    WriteDimension(dimension, owner);
                    break;
                case Image image:
                    var pixels = image.Definition == null ? new Vector2(1, 1) : new Vector2(Math.Max(1, image.Definition.Width), Math.Max(1, image.Definition.Height));
                    Head(image, owner); P(100, "AcDbRasterImage"); P(90, 0); P(10, image.Position);
                    P(11, new Vector3(image.Width / pixels.X, 0, 0)); P(12, new Vector3(0, image.Height / pixels.Y, 0));
                    P(13, pixels.X); P(23, pixels.Y);
                    if (image.Definition != null) P(340, _imageDefinitions[image.Definition]);
                    P(70, 7); P(280, 0); P(281, 50); P(282, 50); P(283, 0);
                    break;
            }
        }

        // The geometry block a DIMENSION refers to: the dimension line between the two measured points
        // (moved by the offset) and its text at the text reference point.
        static Block RenderDimension(Dimension dimension, string name)
        {
            var block = new Block(name);
            // The block gets only this one line plus the text, and dimensions other than aligned
            // and linear get the text alone; netDxf's dimension blocks also hold extension lines
            // and arrowheads.
            if (dimension is AlignedDimension a || dimension is LinearDimension)
            {
                var (first, second, offset, angle) = dimension is AlignedDimension al
                    ? (al.FirstReferencePoint, al.SecondReferencePoint, al.Offset, Math.Atan2(al.SecondReferencePoint.Y - al.FirstReferencePoint.Y, al.SecondReferencePoint.X - al.FirstReferencePoint.X))
                    : (((LinearDimension)dimension).FirstReferencePoint, ((LinearDimension)dimension).SecondReferencePoint, ((LinearDimension)dimension).Offset, ((LinearDimension)dimension).Rotation * Math.PI / 180);
                var direction = new Vector2(Math.Cos(angle), Math.Sin(angle));
                var start = new Vector3(first.X - direction.Y * offset, first.Y + direction.X * offset, 0);
                var length = (second.X - first.X) * direction.X + (second.Y - first.Y) * direction.Y;
                var end = new Vector3(start.X + direction.X * length, start.Y + direction.Y * length, 0);
                block.Entities.Add(new Line(start, end));
            }
            var style = dimension.Style ?? DimensionStyle.Default;
            var text = dimension.UserText ?? dimension.Measurement.ToString("0.###", CultureInfo.InvariantCulture);
            block.Entities.Add(new MText(text, new Vector3(dimension.TextReferencePoint.X, dimension.TextReferencePoint.Y, 0), style.TextHeight, 0));
            return block;
        }

        void WriteDimension(Dimension dimension, string owner)
        {
            var (first, second, aligned, rotation) = dimension switch
            {
                AlignedDimension a => (a.FirstReferencePoint, a.SecondReferencePoint, true, 0.0),
                LinearDimension l => (l.FirstReferencePoint, l.SecondReferencePoint, false, l.Rotation),
                _ => (new Vector2(), new Vector2(), true, 0.0)
            };
            Head(dimension, owner); P(100, "AcDbDimension"); P(2, _dimensionBlocks[dimension].Name);
            P(10, second); P(11, dimension.TextReferencePoint); P(70, (aligned ? 1 : 0) | 128);
            P(1, dimension.UserText ?? "<>"); P(3, dimension.Style?.Name ?? "Standard");
            P(100, "AcDbAlignedDimension"); P(13, first); P(14, second);
            if (!aligned) { P(50, rotation); P(100, "AcDbRotatedDimension"); }
        }
    }
}
