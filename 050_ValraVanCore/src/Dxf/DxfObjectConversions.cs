/*
 * Converts section drawing objects into DXF entities lying in the track's cross-section plane.
 * Points, lines and dimension points are mapped into 3D by multiplying (x, 0, y) with the section
 * rotation. Arcs, circles, polylines and text keep their 2D coordinates at zero elevation and
 * carry a normal taken from that rotation, so DXF places them through its object coordinate
 * system. All entities take their colour, and where set their line weight, from their layer.
 */
namespace ValraVan.Core.Dxf
{
    using SiReferences;
    using ZalvaVia;
    using IxMilia.Dxf;
    using IxMilia.Dxf.Entities;
    using System.Linq;
    using Brimeto.Rw.Core.VectorMath;

    public static class DxfObjectConversions
    {
        /// <summary>
        /// The point lands at the rotation applied to (x, 0, y); no line weight is set.
        /// </summary>
        public static DxfModelPoint ToDxf3D(this SiGeoPoint p, Matrix3D rotation)
        {
            var dxfPoint = new DxfModelPoint(ToDxf3D(p.SiPoint, rotation))
            {
                Layer = p.Layer,
                Color = DxfColor.ByLayer,
            };
            return dxfPoint;
        }

        public static DxfLine ToDxf3D(this SiGeoLine siLine, Matrix3D rotation)
        {
            var dxfLine = new DxfLine(ToDxf3D(siLine.P1, rotation), ToDxf3D(siLine.P2, rotation))
            {
                Layer = siLine.Layer,
                Color = DxfColor.ByLayer,
                LineweightEnumValue = DxfLineWeight.ByLayer.Value,
            };
            return dxfLine;
        }

        /// <summary>
        /// Centre and radius stay in section coordinates, the angles turn from radians into DXF's
        /// degrees; only the normal tilts the arc out of the XY plane.
        /// </summary>
        public static DxfArc ToDxf3D(this SiGeoArc siArc, Matrix3D rotation)
        {
            var dxfArc = new DxfArc(ToDxf(siArc.Center), siArc.Radius, SiAngle.DegFromRad(siArc.StartAngle), SiAngle.DegFromRad(siArc.EndAngle))
            {
                Layer = siArc.Layer,
                Color = DxfColor.ByLayer,
                LineweightEnumValue = DxfLineWeight.ByLayer.Value,
                Normal = Normal(rotation),
            };
            return dxfArc;
        }

        public static DxfCircle ToDxf3D(this SiGeoCircle siCircle, Matrix3D rotation)
        {
            var dxfCircle = new DxfCircle(ToDxf(siCircle.Center), siCircle.Radius)
            {
                Layer = siCircle.Layer,
                Color = DxfColor.ByLayer,
                LineweightEnumValue = DxfLineWeight.ByLayer.Value,
                Normal = Normal(rotation),
            };
            return dxfCircle;
        }

        /// <summary>
        /// Vertices keep their X, Y and bulge at zero elevation and inherit the polyline's layer;
        /// closure is copied from the source.
        /// </summary>
        public static DxfPolyline ToDxf3D(this SiGeoPolyline siGeoPolyline, Matrix3D rotation)
        {
            var dxfPolyline = new DxfPolyline(siGeoPolyline.VertexList.Select(s => ToDxf(s, siGeoPolyline.Layer)).ToArray())
            {
                Layer = siGeoPolyline.Layer,
                Color = DxfColor.ByLayer,
                LineweightEnumValue = DxfLineWeight.ByLayer.Value,
                IsClosed = siGeoPolyline.IsClosed,
                Normal = Normal(rotation),
            };
            return dxfPolyline;
        }

        /// <summary>
        /// The insertion point stays 2D; Rotation here is the source text angle in degrees, separate
        /// from the plane given by the normal.
        /// </summary>
        public static DxfText ToDxf3D(this SiGeoText siText, Matrix3D rotation)
        {
            var dxfText = new DxfText(ToDxf(siText.InsertionPoint), siText.TextSize, siText.Text)
            {
                Layer = siText.Layer,
                Color = DxfColor.ByLayer,
                HorizontalTextJustification = ToDxf(siText.HorJustified),
                VerticalTextJustification = ToDxf(siText.VerJustified),
                Rotation = SiAngle.DegFromRad(siText.Rotation),
                Normal = Normal(rotation),
            };
            return dxfText;
        }

        /// <summary>
        /// MidCentered maps to Aligned and Stretched to Fit; unrecognised values fall back to Left.
        /// </summary>
        private static DxfHorizontalTextJustification ToDxf(this SiGeoText.HorJustify textJustification)
        {
            switch (textJustification)
            {
                case SiGeoText.HorJustify.Centered:
                    return DxfHorizontalTextJustification.Center;
                case SiGeoText.HorJustify.Left:
                    return DxfHorizontalTextJustification.Left;
                case SiGeoText.HorJustify.MidCentered:
                    return DxfHorizontalTextJustification.Aligned;
                case SiGeoText.HorJustify.Right:
                    return DxfHorizontalTextJustification.Right;
                case SiGeoText.HorJustify.Stretched:
                    return DxfHorizontalTextJustification.Fit;
                default:
                    return DxfHorizontalTextJustification.Left;
            }
        }

        /// <summary>
        /// Unrecognised values fall back to Baseline.
        /// </summary>
        private static DxfVerticalTextJustification ToDxf(this SiGeoText.VerJustify textJustification)
        {
            switch (textJustification)
            {
                case SiGeoText.VerJustify.BaseLine:
                    return DxfVerticalTextJustification.Baseline;
                case SiGeoText.VerJustify.Bottom:
                    return DxfVerticalTextJustification.Bottom;
                case SiGeoText.VerJustify.Centre:
                    return DxfVerticalTextJustification.Middle;
                case SiGeoText.VerJustify.Top:
                    return DxfVerticalTextJustification.Top;
                default:
                    return DxfVerticalTextJustification.Baseline;
            }
        }

        /// <summary>
        /// Builds an aligned dimension from P1 and P2, both rotated into 3D. Definition points 1
        /// and 2 both come from P1, and the label is the source text, attached middle-centre.
        /// </summary>
        public static DxfDimensionBase ToDxf3D(this SiGeoDimension siDim, Matrix3D rotation)
        {
            var dimension = new DxfAlignedDimension
            {
                Layer = siDim.Layer,
                Color = DxfColor.ByLayer,
                LineweightEnumValue = DxfLineWeight.ByLayer.Value,
                DefinitionPoint2 = ToDxf3D(siDim.P1, rotation),
                DefinitionPoint3 = ToDxf3D(siDim.P2, rotation),
                DefinitionPoint1 = ToDxf3D(siDim.P1, rotation),
                Text = siDim.Text.Text,
                AttachmentPoint = DxfAttachmentPoint.MiddleCenter,
                Normal = Normal(rotation),
            };
            return dimension;
        }

        private static DxfPoint ToDxf(this SiPoint p)
        {
            return new DxfPoint(p.X, p.Y, 0);
        }

        /// <summary>
        /// Section y becomes the third component, so it follows the rotation's up column, while the
        /// forward component is always zero.
        /// </summary>
        private static DxfPoint ToDxf3D(this SiPoint p, Matrix3D rotation)
        {
            var point = rotation * new Vector3D(p.X, 0, p.Y);
            return new DxfPoint(point.X, point.Y, point.Z);
        }

        private static DxfVertex ToDxf(this SiVertex v, string layer)
        {
            var dxfVertex = new DxfVertex(new DxfPoint(v.X, v.Y, 0))
            {
                Layer = layer,
                Bulge = v.Bulge,
            };
            return dxfVertex;
        }

        /// <summary>
        /// Negates the second column, the forward direction: forward (0, 1, 0) gives the normal (0,
        /// -1, 0), facing against the direction of travel.
        /// </summary>
        private static DxfVector Normal(this Matrix3D m)
        {
            return new DxfVector(-m.M12, -m.M22, -m.M32);
        }
    }
}
