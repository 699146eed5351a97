/*
 * Stand-in for IxMilia.Dxf (outside package, not served): the entities 050 writes. Each writes its
 * common part (handle, owner, layer, colour, line weight) and then its own group codes.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxMilia.Dxf.Entities
{
    /// <summary>
    /// Every entity writes the same prefix first: its type, a fresh handle from the writer, the
    /// owner handle, layer, colour index and line weight. Its own group codes follow in WriteData,
    /// then anything it owns in WriteFollowing. A polyline follows itself with its vertices and a
    /// SEQEND on the polyline's layer, all under the polyline's owner handle. DxfArc writes the
    /// circle's codes before its angles. An aligned dimension places its text midway between its
    /// second and third definition points.
    /// </summary>
    public enum DxfHorizontalTextJustification { Left = 0, Center = 1, Right = 2, Aligned = 3, Fit = 5 }

    public enum DxfVerticalTextJustification { Baseline = 0, Bottom = 1, Middle = 2, Top = 3 }

    public enum DxfAttachmentPoint { MiddleCenter = 5 }

    public abstract class DxfEntity
    {
        protected DxfEntity()
        {
            Layer = "0";
            Color = DxfColor.ByLayer;
            LineweightEnumValue = -1;
        }

        public string Layer { get; set; }
        public DxfColor Color { get; set; }
        public short LineweightEnumValue { get; set; }

        protected abstract string EntityType { get; }

        internal void Write(DxfWriter writer, string owner)
        {
            writer.Write(0, EntityType);
            writer.Write(5, writer.NextHandle());
            writer.Write(330, owner);
            writer.Write(100, "AcDbEntity");
            writer.Write(8, Layer ?? "0");
            writer.Write(62, Color.RawValue);
            writer.Write(370, LineweightEnumValue);
            WriteData(writer);
            WriteFollowing(writer, owner);
        }

        internal abstract void WriteData(DxfWriter writer);

        /// <summary>
        /// Entities that own others (a polyline's vertices) write them here.
        /// </summary>
        internal virtual void WriteFollowing(DxfWriter writer, string owner)
        {
        }
    }

    public class DxfLine : DxfEntity
    {
        public DxfLine(DxfPoint p1, DxfPoint p2)
        {
            P1 = p1;
            P2 = p2;
        }

        /// <summary>
        /// P1 and P2 are internal in this stub, unlike IxMilia.Dxf, where they are public
        /// properties callers can read and set.
        /// </summary>
        internal DxfPoint P1 { get; set; }
        internal DxfPoint P2 { get; set; }

        protected override string EntityType { get { return "LINE"; } }

        internal override void WriteData(DxfWriter writer)
        {
            writer.Write(100, "AcDbLine");
            writer.Write(10, P1);
            writer.Write(11, P2);
        }
    }

    public class DxfModelPoint : DxfEntity
    {
        public DxfModelPoint(DxfPoint location)
        {
            Location = location;
        }

        internal DxfPoint Location { get; set; }

        protected override string EntityType { get { return "POINT"; } }

        internal override void WriteData(DxfWriter writer)
        {
            writer.Write(100, "AcDbPoint");
            writer.Write(10, Location);
        }
    }

    /// <summary>
    /// Centre in the entity's own plane, given by Normal.
    /// </summary>
    public class DxfCircle : DxfEntity
    {
        public DxfCircle(DxfPoint center, double radius)
        {
            Center = center;
            Radius = radius;
            Normal = DxfVector.ZAxis;
        }

        internal DxfPoint Center { get; set; }
        internal double Radius { get; set; }
        public DxfVector Normal { get; set; }

        protected override string EntityType { get { return "CIRCLE"; } }

        internal override void WriteData(DxfWriter writer)
        {
            writer.Write(100, "AcDbCircle");
            writer.Write(10, Center);
            writer.Write(40, Radius);
            writer.Write(210, Normal);
        }
    }

    /// <summary>
    /// Start and end angle in degrees, counter-clockwise.
    /// </summary>
    public class DxfArc : DxfCircle
    {
        public DxfArc(DxfPoint center, double radius, double startAngle, double endAngle)
            : base(center, radius)
        {
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        internal double StartAngle { get; set; }
        internal double EndAngle { get; set; }

        protected override string EntityType { get { return "ARC"; } }

        internal override void WriteData(DxfWriter writer)
        {
            base.WriteData(writer);
            writer.Write(100, "AcDbArc");
            writer.Write(50, StartAngle);
            writer.Write(51, EndAngle);
        }
    }

    /// <summary>
    /// Rotation in degrees. A justification other than baseline-left places the text at the
    /// second alignment point, which is the location here.
    /// </summary>
    public class DxfText : DxfEntity
    {
        public DxfText(DxfPoint location, double textHeight, string value)
        {
            Location = location;
            TextHeight = textHeight;
            Value = value;
            Normal = DxfVector.ZAxis;
        }

        internal DxfPoint Location { get; set; }
        internal double TextHeight { get; set; }
        internal string Value { get; set; }
        public double Rotation { get; set; }
        public DxfHorizontalTextJustification HorizontalTextJustification { get; set; }
        public DxfVerticalTextJustification VerticalTextJustification { get; set; }
        public DxfVector Normal { get; set; }

        protected override string EntityType { get { return "TEXT"; } }

        internal override void WriteData(DxfWriter writer)
        {
            writer.Write(100, "AcDbText");
            writer.Write(10, Location);
            writer.Write(40, TextHeight);
            writer.Write(1, Value);
            writer.Write(50, Rotation);
            writer.Write(72, (int)HorizontalTextJustification);
            if (HorizontalTextJustification != DxfHorizontalTextJustification.Left || VerticalTextJustification != DxfVerticalTextJustification.Baseline)
                writer.Write(11, Location);
            writer.Write(210, Normal);
            writer.Write(100, "AcDbText");
            writer.Write(73, (int)VerticalTextJustification);
        }
    }

    public class DxfVertex : DxfEntity
    {
        public DxfVertex(DxfPoint location)
        {
            Location = location;
        }

        internal DxfPoint Location { get; set; }
        public double Bulge { get; set; }
        public bool Is3DPolylineVertex { get; set; }

        protected override string EntityType { get { return "VERTEX"; } }

        internal override void WriteData(DxfWriter writer)
        {
            writer.Write(100, "AcDbVertex");
            writer.Write(100, Is3DPolylineVertex ? "AcDb3dPolylineVertex" : "AcDb2dVertex");
            writer.Write(10, Location);
            if (Bulge != 0) writer.Write(42, Bulge);
            writer.Write(70, Is3DPolylineVertex ? 32 : 0);
        }
    }

    public class DxfSeqend : DxfEntity
    {
        protected override string EntityType { get { return "SEQEND"; } }

        internal override void WriteData(DxfWriter writer)
        {
        }
    }

    /// <summary>
    /// A 2D polyline (vertices in the plane given by Normal) or a 3D polyline, followed by its
    /// vertices and a SEQEND on the polyline's layer.
    /// </summary>
    public class DxfPolyline : DxfEntity
    {
        public DxfPolyline(IEnumerable<DxfVertex> vertices)
            : this(vertices, new DxfSeqend())
        {
        }

        public DxfPolyline(IEnumerable<DxfVertex> vertices, DxfSeqend seqend)
        {
            Vertices = vertices.ToList();
            Seqend = seqend;
            Normal = DxfVector.ZAxis;
        }

        internal List<DxfVertex> Vertices { get; private set; }
        internal DxfSeqend Seqend { get; private set; }
        public bool IsClosed { get; set; }
        public bool Is3DPolyline { get; set; }
        public DxfVector Normal { get; set; }

        protected override string EntityType { get { return "POLYLINE"; } }

        internal override void WriteData(DxfWriter writer)
        {
            writer.Write(100, Is3DPolyline ? "AcDb3dPolyline" : "AcDb2dPolyline");
            writer.Write(66, 1);
            writer.Write(10, 0.0, 0.0, 0.0);
            writer.Write(70, (IsClosed ? 1 : 0) | (Is3DPolyline ? 8 : 0));
            writer.Write(210, Normal);
        }

        internal override void WriteFollowing(DxfWriter writer, string owner)
        {
            foreach (var vertex in Vertices)
            {
                vertex.Layer = vertex.Layer ?? Layer;
                vertex.Write(writer, owner);
            }
            Seqend.Layer = Layer;
            Seqend.Write(writer, owner);
        }
    }

    public class DxfInsert : DxfEntity
    {
        public string Name { get; set; }
        public DxfPoint Location { get; set; }

        protected override string EntityType { get { return "INSERT"; } }

        internal override void WriteData(DxfWriter writer)
        {
            writer.Write(100, "AcDbBlockReference");
            writer.Write(2, Name);
            writer.Write(10, Location);
        }
    }

    public abstract class DxfDimensionBase : DxfEntity
    {
        protected DxfDimensionBase()
        {
            Normal = DxfVector.ZAxis;
        }

        public DxfPoint DefinitionPoint1 { get; set; }
        public string Text { get; set; }
        public DxfAttachmentPoint AttachmentPoint { get; set; }
        public DxfVector Normal { get; set; }

        protected abstract int DimensionType { get; }

        protected abstract DxfPoint TextMidPoint { get; }

        protected override string EntityType { get { return "DIMENSION"; } }

        internal override void WriteData(DxfWriter writer)
        {
            writer.Write(100, "AcDbDimension");
            writer.Write(10, DefinitionPoint1);
            writer.Write(11, TextMidPoint);
            writer.Write(70, DimensionType);
            writer.Write(71, (int)AttachmentPoint);
            writer.Write(1, Text);
            writer.Write(3, "STANDARD");
            writer.Write(210, Normal);
        }
    }

    /// <summary>
    /// Measures from DefinitionPoint2 to DefinitionPoint3; the text sits midway between them.
    /// </summary>
    public class DxfAlignedDimension : DxfDimensionBase
    {
        public DxfPoint DefinitionPoint2 { get; set; }
        public DxfPoint DefinitionPoint3 { get; set; }

        protected override int DimensionType { get { return 1; } }

        protected override DxfPoint TextMidPoint
        {
            get
            {
                return new DxfPoint((DefinitionPoint2.X + DefinitionPoint3.X) / 2, (DefinitionPoint2.Y + DefinitionPoint3.Y) / 2, (DefinitionPoint2.Z + DefinitionPoint3.Z) / 2);
            }
        }

        internal override void WriteData(DxfWriter writer)
        {
            base.WriteData(writer);
            writer.Write(100, "AcDbAlignedDimension");
            writer.Write(13, DefinitionPoint2);
            writer.Write(14, DefinitionPoint3);
        }
    }
}
