/*
 * Stand-in for IxMilia.Dxf (outside package, not served): a drawing held as header, tables, blocks
 * and entities, saved as an ASCII DXF file with handles, owners and subclass markers, so that CAD
 * programs read it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IxMilia.Dxf.Blocks;
using IxMilia.Dxf.Entities;

namespace IxMilia.Dxf
{
    public class DxfFile
    {
        private const string ModelSpaceName = "*Model_Space";
        private const string PaperSpaceName = "*Paper_Space";

        public DxfFile()
        {
            Header = new DxfHeader();
            Layers = new List<DxfLayer> { new DxfLayer("0", DxfColor.FromIndex(7)) };
            DimensionStyles = new List<DxfDimStyle> { new DxfDimStyle("STANDARD") };
            BlockRecords = new List<DxfBlockRecord>();
            Blocks = new List<DxfBlock>();
            Entities = new List<DxfEntity>();
            ActiveViewPort = new DxfViewPort();
            Normalize();
        }

        public DxfHeader Header { get; private set; }
        public List<DxfLayer> Layers { get; private set; }
        public List<DxfDimStyle> DimensionStyles { get; private set; }
        public List<DxfBlockRecord> BlockRecords { get; private set; }
        public List<DxfBlock> Blocks { get; private set; }
        public List<DxfEntity> Entities { get; private set; }
        public DxfViewPort ActiveViewPort { get; private set; }

        /// <summary>
        /// Adds what a DXF file must hold: layer 0, the model and paper space block records, a
        /// record for every block, and a definition for every layer an entity names.
        /// </summary>
        public void Normalize()
        {
            EnsureLayer("0");
            EnsureBlockRecord(ModelSpaceName);
            EnsureBlockRecord(PaperSpaceName);
            foreach (var block in Blocks)
            {
                EnsureBlockRecord(block.Name);
                EnsureLayer(block.Layer);
                foreach (var entity in block.Entities) EnsureLayer(entity.Layer);
            }
            foreach (var entity in Entities) EnsureLayer(entity.Layer);
        }

        private void EnsureLayer(string name)
        {
            if (string.IsNullOrEmpty(name) || Layers.Any(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase))) return;
            Layers.Add(new DxfLayer(name, DxfColor.FromIndex(7)));
        }

        private void EnsureBlockRecord(string name)
        {
            if (BlockRecords.Any(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase))) return;
            BlockRecords.Add(new DxfBlockRecord(name));
        }

        /// <summary>
        /// Writes the drawing as text DXF (UTF-8, as the 2007 and later versions read it). Binary
        /// DXF is not written.
        /// </summary>
        public void Save(Stream stream, bool asText)
        {
            // Binary output throws NotSupportedException in this stub, unlike IxMilia.Dxf, which
            // writes binary DXF when asText is false.
            if (!asText) throw new NotSupportedException("binary DXF is not written");
            Normalize();
            var text = new StringWriter();
            var writer = new DxfWriter(text);
            WriteBody(writer);
            // The handle seed is only known once every object has its handle.
            var header = new StringWriter();
            var headerWriter = new DxfWriter(header);
            headerWriter.BeginSection("HEADER");
            Header.Write(headerWriter, writer.HandleSeed);
            headerWriter.EndSection();

            var output = new StreamWriter(stream, new UTF8Encoding(false));
            output.Write(header.ToString());
            output.Write(text.ToString());
            output.Flush();
        }

        private void WriteBody(DxfWriter writer)
        {
            writer.BeginSection("CLASSES");
            writer.EndSection();

            // Block record handles are needed by the tables, the blocks and the entities.
            var recordHandles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var record in BlockRecords) recordHandles[record.Name] = writer.NextHandle();
            var rootDictionary = writer.NextHandle();

            writer.BeginSection("TABLES");
            WriteViewPortTable(writer);
            WriteLineTypeTable(writer);
            var table = writer.BeginTable("LAYER", Layers.Count);
            foreach (var layer in Layers) layer.Write(writer, writer.NextHandle(), table);
            writer.EndTable();
            table = writer.BeginTable("STYLE", 1);
            writer.BeginTableEntry("STYLE", writer.NextHandle(), table, "AcDbTextStyleTableRecord", "Standard", 0);
            writer.Write(40, 0.0);
            writer.Write(41, 1.0);
            writer.Write(50, 0.0);
            writer.Write(71, 0);
            writer.Write(42, 2.5);
            writer.Write(3, "txt");
            writer.Write(4, "");
            writer.EndTable();
            writer.BeginTable("VIEW", 0);
            writer.EndTable();
            writer.BeginTable("UCS", 0);
            writer.EndTable();
            table = writer.BeginTable("APPID", 1);
            writer.BeginTableEntry("APPID", writer.NextHandle(), table, "AcDbRegAppTableRecord", "ACAD", 0);
            writer.EndTable();
            table = writer.BeginTable("DIMSTYLE", DimensionStyles.Count, "AcDbDimStyleTable");
            foreach (var style in DimensionStyles) style.Write(writer, writer.NextHandle(), table);
            writer.EndTable();
            table = writer.BeginTable("BLOCK_RECORD", BlockRecords.Count);
            foreach (var record in BlockRecords)
            {
                writer.BeginTableEntry("BLOCK_RECORD", recordHandles[record.Name], table, "AcDbBlockTableRecord", record.Name, 0);
                writer.Write(70, 0);
                writer.Write(280, 1);
                writer.Write(281, 0);
            }
            writer.EndTable();
            writer.EndSection();

            writer.BeginSection("BLOCKS");
            WriteBlock(writer, new DxfBlock { Name = ModelSpaceName }, recordHandles[ModelSpaceName]);
            WriteBlock(writer, new DxfBlock { Name = PaperSpaceName }, recordHandles[PaperSpaceName]);
            foreach (var block in Blocks) WriteBlock(writer, block, recordHandles[block.Name]);
            writer.EndSection();

            writer.BeginSection("ENTITIES");
            foreach (var entity in Entities) entity.Write(writer, recordHandles[ModelSpaceName]);
            writer.EndSection();

            writer.BeginSection("OBJECTS");
            var groups = writer.NextHandle();
            writer.Write(0, "DICTIONARY");
            writer.Write(5, rootDictionary);
            writer.Write(330, "0");
            writer.Write(100, "AcDbDictionary");
            writer.Write(281, 1);
            writer.Write(3, "ACAD_GROUP");
            writer.Write(350, groups);
            writer.Write(0, "DICTIONARY");
            writer.Write(5, groups);
            writer.Write(330, rootDictionary);
            writer.Write(100, "AcDbDictionary");
            writer.Write(281, 1);
            writer.EndSection();

            writer.Write(0, "EOF");
        }

        private void WriteViewPortTable(DxfWriter writer)
        {
            var table = writer.BeginTable("VPORT", 1);
            writer.BeginTableEntry("VPORT", writer.NextHandle(), table, "AcDbViewportTableRecord", "*ACTIVE", 0);
            ActiveViewPort.Write(writer);
            writer.EndTable();
        }

        private static void WriteLineTypeTable(DxfWriter writer)
        {
            var table = writer.BeginTable("LTYPE", 3);
            foreach (var name in new[] { "ByBlock", "ByLayer", "Continuous" })
            {
                writer.BeginTableEntry("LTYPE", writer.NextHandle(), table, "AcDbLinetypeTableRecord", name, 0);
                writer.Write(3, name == "Continuous" ? "Solid line" : "");
                writer.Write(72, 65);
                writer.Write(73, 0);
                writer.Write(40, 0.0);
            }
            writer.EndTable();
        }

        private static void WriteBlock(DxfWriter writer, DxfBlock block, string recordHandle)
        {
            writer.Write(0, "BLOCK");
            writer.Write(5, writer.NextHandle());
            writer.Write(330, recordHandle);
            writer.Write(100, "AcDbEntity");
            writer.Write(8, block.Layer ?? "0");
            writer.Write(100, "AcDbBlockBegin");
            writer.Write(2, block.Name);
            writer.Write(70, 0);
            writer.Write(10, block.BasePoint);
            writer.Write(3, block.Name);
            writer.Write(1, "");
            if (!string.IsNullOrEmpty(block.Description)) writer.Write(4, block.Description);
            foreach (var entity in block.Entities) entity.Write(writer, recordHandle);
            writer.Write(0, "ENDBLK");
            writer.Write(5, writer.NextHandle());
            writer.Write(330, recordHandle);
            writer.Write(100, "AcDbEntity");
            writer.Write(8, block.Layer ?? "0");
            writer.Write(100, "AcDbBlockEnd");
        }
    }
}
