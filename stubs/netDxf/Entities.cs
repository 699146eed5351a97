// Stand-in for the netDxf package (not served by any registry): the drawing entities that the repo's
// DXF code creates, reads and clones.
using System.Collections.Generic;
using System.Linq;
using netDxf.Blocks;
using netDxf.Tables;

namespace netDxf.Entities
{
    public abstract class EntityObject
    {
        protected EntityObject(string codeName) { CodeName = codeName; }

        /// <summary>The DXF entity name, e.g. LWPOLYLINE or TEXT.</summary>
        public string CodeName { get; }
        public Layer Layer { get; set; } = new Layer("0");
        public AciColor Color { get; set; } = AciColor.Default;

        /// <summary>
        /// The stub clones member by member, so a copy shares its Layer and Color objects with the
        /// original, and so do the overrides below. netDxf entity clones give the copy clones of
        /// the layer and colour instead.
        /// </summary>
        public virtual object Clone() => MemberwiseClone();
    }

    public class Polyline2DVertex
    {
        public Polyline2DVertex(double x, double y, double bulge = 0) { Position = new Vector2(x, y); Bulge = bulge; }
        public Vector2 Position { get; set; }
        public double Bulge { get; set; }
        public double StartWidth { get; set; }
        public double EndWidth { get; set; }
        internal Polyline2DVertex Clone() => (Polyline2DVertex)MemberwiseClone();
    }

    /// <summary>A light-weight polyline (LWPOLYLINE) in a plane at the given elevation.</summary>
    public class Polyline2D : EntityObject
    {
        public Polyline2D() : this(Enumerable.Empty<Polyline2DVertex>()) { }
        public Polyline2D(IEnumerable<Polyline2DVertex> vertexes, bool isClosed = false) : base("LWPOLYLINE")
        {
            Vertexes = vertexes.ToList();
            IsClosed = isClosed;
        }
        public List<Polyline2DVertex> Vertexes { get; private set; }
        public bool IsClosed { get; set; }
        public double Elevation { get; set; }

        public override object Clone()
        {
            var copy = (Polyline2D)MemberwiseClone();
            copy.Vertexes = Vertexes.Select(v => v.Clone()).ToList();
            return copy;
        }
    }

    /// <summary>A 3D polyline (POLYLINE with flag 8 and its VERTEX entities).</summary>
    public class Polyline3D : EntityObject
    {
        public Polyline3D() : this(Enumerable.Empty<Vector3>()) { }
        public Polyline3D(IEnumerable<Vector3> vertexes, bool isClosed = false) : base("POLYLINE")
        {
            Vertexes = vertexes.ToList();
            IsClosed = isClosed;
        }
        public List<Vector3> Vertexes { get; private set; }
        public bool IsClosed { get; set; }

        public override object Clone()
        {
            var copy = (Polyline3D)MemberwiseClone();
            copy.Vertexes = Vertexes.ToList();
            return copy;
        }
    }

    public class Line : EntityObject
    {
        public Line() : this(new Vector3(), new Vector3()) { }
        public Line(Vector3 startPoint, Vector3 endPoint) : base("LINE") { StartPoint = startPoint; EndPoint = endPoint; }
        public Vector3 StartPoint { get; set; }
        public Vector3 EndPoint { get; set; }
    }

    public class Point : EntityObject
    {
        public Point() : this(0, 0, 0) { }
        public Point(double x, double y, double z) : base("POINT") { Position = new Vector3(x, y, z); }
        public Vector3 Position { get; set; }
    }

    public class Text : EntityObject
    {
        public Text() : this(string.Empty, new Vector3(), 1) { }
        public Text(string value, Vector3 position, double height) : base("TEXT") { Value = value; Position = position; Height = height; }
        public string Value { get; set; }
        public Vector3 Position { get; set; }
        public double Height { get; set; }
        public TextStyle Style { get; set; } = TextStyle.Default;

        public override object Clone()
        {
            var copy = (Text)MemberwiseClone();
            copy.Style = Style.Clone();
            return copy;
        }
    }

    public class MText : EntityObject
    {
        public MText() : this(string.Empty, new Vector3(), 1, 0) { }
        public MText(string value, Vector3 position, double height, double rectangleWidth) : base("MTEXT")
        {
            Value = value; Position = position; Height = height; RectangleWidth = rectangleWidth;
        }
        public string Value { get; set; }
        public Vector3 Position { get; set; }
        public double Height { get; set; }
        public double RectangleWidth { get; set; }
        public TextStyle Style { get; set; } = TextStyle.Default;

        public override object Clone()
        {
            var copy = (MText)MemberwiseClone();
            copy.Style = Style.Clone();
            return copy;
        }
    }

    /// <summary>The image file an IMAGE entity shows, with its size in pixels.</summary>
    public class ImageDefinition
    {
        public ImageDefinition(string fileName, int width, int height) { FileName = fileName; Width = width; Height = height; }
        public string FileName { get; }
        public int Width { get; }
        public int Height { get; }
    }

    public class Image : EntityObject
    {
        public Image(ImageDefinition definition, Vector3 position, double width, double height) : base("IMAGE")
        {
            Definition = definition; Position = position; Width = width; Height = height;
        }
        public ImageDefinition Definition { get; internal set; }
        public Vector3 Position { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class Insert : EntityObject
    {
        public Insert(Block block) : this(block, new Vector3()) { }
        public Insert(Block block, Vector3 position) : base("INSERT") { Block = block; Position = position; }
        public Block Block { get; }
        public Vector3 Position { get; set; }
        public Vector3 Scale { get; set; } = new Vector3(1, 1, 1);
    }

    public abstract class Dimension : EntityObject
    {
        protected Dimension(DimensionStyle style) : base("DIMENSION") { Style = style ?? DimensionStyle.Default; }
        public Block Block { get; set; }
        public DimensionStyle Style { get; set; }
        public Vector2 TextReferencePoint { get; set; }
        public string UserText { get; set; }
        public abstract double Measurement { get; }

        public override object Clone()
        {
            var copy = (Dimension)MemberwiseClone();
            copy.Style = Style.Clone();
            return copy;
        }
    }

    /// <summary>A dimension measured between two points along the line through them.</summary>
    public class AlignedDimension : Dimension
    {
        public AlignedDimension() : this(new Vector2(), new Vector2(), 0, null) { }
        public AlignedDimension(Vector2 firstPoint, Vector2 secondPoint, double offset, DimensionStyle style) : base(style)
        {
            FirstReferencePoint = firstPoint;
            SecondReferencePoint = secondPoint;
            Offset = offset;
        }
        public Vector2 FirstReferencePoint { get; set; }
        public Vector2 SecondReferencePoint { get; set; }
        public double Offset { get; set; }
        public override double Measurement => System.Math.Sqrt(
            (SecondReferencePoint.X - FirstReferencePoint.X) * (SecondReferencePoint.X - FirstReferencePoint.X) +
            (SecondReferencePoint.Y - FirstReferencePoint.Y) * (SecondReferencePoint.Y - FirstReferencePoint.Y));
    }

    /// <summary>A dimension measured between two points along a direction given by its rotation (degrees).</summary>
    public class LinearDimension : Dimension
    {
        public LinearDimension() : this(new Vector2(), new Vector2(), 0, 0, null) { }
        public LinearDimension(Vector2 firstPoint, Vector2 secondPoint, double offset, double rotation, DimensionStyle style) : base(style)
        {
            FirstReferencePoint = firstPoint;
            SecondReferencePoint = secondPoint;
            Offset = offset;
            Rotation = rotation;
        }
        public Vector2 FirstReferencePoint { get; set; }
        public Vector2 SecondReferencePoint { get; set; }
        public double Offset { get; set; }
        public double Rotation { get; set; }
        public override double Measurement
        {
            get
            {
                var angle = Rotation * System.Math.PI / 180;
                return System.Math.Abs((SecondReferencePoint.X - FirstReferencePoint.X) * System.Math.Cos(angle) +
                                       (SecondReferencePoint.Y - FirstReferencePoint.Y) * System.Math.Sin(angle));
            }
        }
    }
}
