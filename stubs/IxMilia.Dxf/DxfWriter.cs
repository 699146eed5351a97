/*
 * Stand-in for IxMilia.Dxf (outside package, not served): writes DXF group code / value pairs as
 * ASCII lines and hands out the hexadecimal object handles.
 */
using System;
using System.Globalization;
using System.IO;

namespace IxMilia.Dxf
{
    /// <summary>
    /// Writes each group code right-aligned in three characters and its value on the next line,
    /// both ending in CR LF, and doubles with one to twelve decimals. Handles count up in
    /// hexadecimal from 1, in one sequence shared by tables and entities, and DIMSTYLE entries take
    /// theirs under code 105.
    /// </summary>
    internal sealed class DxfWriter
    {
        private readonly TextWriter _writer;
        private int _nextHandle = 1;

        public DxfWriter(TextWriter writer)
        {
            _writer = writer;
        }

        public int HandleSeed { get { return _nextHandle; } }

        public string NextHandle()
        {
            return (_nextHandle++).ToString("X", CultureInfo.InvariantCulture);
        }

        public void Write(int code, string value)
        {
            _writer.Write(code.ToString(CultureInfo.InvariantCulture).PadLeft(3));
            _writer.Write("\r\n");
            _writer.Write(value ?? string.Empty);
            _writer.Write("\r\n");
        }

        public void Write(int code, int value)
        {
            Write(code, value.ToString(CultureInfo.InvariantCulture));
        }

        public void Write(int code, double value)
        {
            var text = value.ToString("0.0###########", CultureInfo.InvariantCulture);
            Write(code, text);
        }

        public void Write(int code, bool value)
        {
            Write(code, value ? 1 : 0);
        }

        /// <summary>
        /// A point or vector: X under code, Y under code + 10, Z under code + 20.
        /// </summary>
        public void Write(int code, double x, double y, double z)
        {
            Write(code, x);
            Write(code + 10, y);
            Write(code + 20, z);
        }

        public void Write(int code, DxfPoint p)
        {
            Write(code, p.X, p.Y, p.Z);
        }

        public void Write(int code, DxfVector v)
        {
            Write(code, v.X, v.Y, v.Z);
        }

        public void BeginSection(string name)
        {
            Write(0, "SECTION");
            Write(2, name);
        }

        public void EndSection()
        {
            Write(0, "ENDSEC");
        }

        /// <summary>
        /// Starts a symbol table and returns its handle, the owner of its entries.
        /// </summary>
        public string BeginTable(string name, int count, string subclass = null)
        {
            var handle = NextHandle();
            Write(0, "TABLE");
            Write(2, name);
            Write(5, handle);
            Write(330, "0");
            Write(100, "AcDbSymbolTable");
            Write(70, count);
            if (subclass != null) Write(100, subclass);
            return handle;
        }

        public void EndTable()
        {
            Write(0, "ENDTAB");
        }

        public void BeginTableEntry(string type, string handle, string owner, string subclass, string name, int flags)
        {
            Write(0, type);
            Write(type == "DIMSTYLE" ? 105 : 5, handle);
            Write(330, owner);
            Write(100, "AcDbSymbolTableRecord");
            Write(100, subclass);
            Write(2, name);
            Write(70, flags);
        }
    }
}
