// Stand-in for the netDxf package (not served by any registry): a drawing with its header, layers and
// entities, loaded from and saved to DXF text files.
using System;
using System.IO;
using netDxf.Collections;
using netDxf.Header;
using netDxf.IO;

namespace netDxf
{
    public class DxfDocument
    {
        public DxfDocument()
        {
            Layers = new Layers();
            Layers.Add(new Tables.Layer("0"));
            Entities = new DrawingEntities(Layers);
        }

        public HeaderVariables DrawingVariables { get; } = new HeaderVariables();
        public RasterVariables RasterVariables { get; } = new RasterVariables();
        public Viewport Viewport { get; } = new Viewport();
        public Layers Layers { get; }
        public DrawingEntities Entities { get; }

        /// <summary>Reads a DXF text file; returns null when the file cannot be read as DXF.</summary>
        public static DxfDocument Load(string file)
        {
            try
            {
                using var reader = new StreamReader(file);
                return new DxfReader(reader).Read();
            }
            catch (Exception e) when (e is FormatException || e is InvalidDataException || e is IOException)
            {
                return null;
            }
        }

        /// <summary>Writes the drawing as DXF text; returns false when the file cannot be written.</summary>
        public bool Save(string file)
        {
            try
            {
                using var writer = new StreamWriter(file);
                new DxfWriter(writer, this).Write();
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>The version named by the file's $ACADVER header variable, Unknown if it names none.</summary>
        public static DxfVersion CheckDxfFileVersion(string file)
        {
            using var reader = new StreamReader(file);
            return DxfReader.ReadVersion(reader);
        }
    }
}
