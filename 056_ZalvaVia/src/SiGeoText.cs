/*
 * Models a single line of text by insertion point, size, rotation, style and justification, with a
 * second alignment point for aligned or fitted text. Transforms change the insertion point and the
 * size or rotation in place, and carry the alignment point along for fitted and aligned text.
 * Rectangle estimates the text outline from character count and size. DxfStringList appends the
 * text's DXF group codes after those from the base class.
 */
using System;
using System.Collections.Generic;
using SiReferences;

namespace ZalvaVia
{
    [Serializable]
    /// <summary>
    /// Summary description for SiGeoText.
    /// </summary>
    public class SiGeoText : SiGeoObject
    {
        private string text = "";
        private SiPoint inspoint = new SiPoint();
        /// <summary>
        /// This point is moved, rotated and scaled for TextHorFitted and TextHorAligned.
        /// DxfStringList writes it for fitted or aligned text on the baseline, and otherwise repeats
        /// the insertion point.
        /// </summary>
        private SiPoint alignmentpoint = new SiPoint();
        private double textsize;
        private double rotation;
        private string textstyle = "STANDARD";
        private VerJustify verjustified;
        private HorJustify horjustified;
        private double inclination;

        public SiGeoText() : base(ObjType.TEXT) { }
        
        public SiGeoText(SiGeoText t)
            : base(ObjType.TEXT, t.Layer, t.Color, t.ColorAcad, t.DashStyle, t.PixelWidth, t.Id, t.Z, t.HighLight)
        {
            text = t.Text;
            inspoint = new SiPoint(t.InsertionPoint);
            alignmentpoint = new SiPoint(t.AlignmentPoint);
            textsize = t.TextSize;
            rotation = t.Rotation;
            textstyle = t.TextStyle;
            verjustified = t.VerJustified;
            horjustified = t.HorJustified;
            inclination = t.Inclination;
        }

        /// <summary>
        /// The insertion point is copied, so later moves of the text do not shift the caller's
        /// point. Justification starts at left and baseline, the zero values of the enums.
        /// </summary>
        public SiGeoText(string txt, SiPoint pins, double size, double rot) : base(ObjType.TEXT)
        {
            text = txt;
            InsertionPoint = new SiPoint(pins);
            TextSize = size;
            Rotation = rot;
        }

        /// <summary>
        /// text
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// insertion point
        /// </summary>
        public SiPoint InsertionPoint
        {
            get { return inspoint; }
            set { inspoint = value; }
        }

        /// <summary>
        /// only used when text is centered, left oriented
        /// </summary>
        public SiPoint AlignmentPoint
        {
            get { return alignmentpoint; }
            set { alignmentpoint = value; }
        }

        /// <summary>
        /// text size
        /// </summary>
        public double TextSize
        {
            get { return textsize; }
            set { textsize = value; }
        }

        /// <summary>
        /// text rotation
        /// </summary>
        public double Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        /// <summary>
        /// text style
        /// </summary>
        public string TextStyle
        {
            get { return textstyle; }
            set { textstyle = value; }
        }

        public VerJustify VerJustified
        {
            get { return verjustified; }
            set { verjustified = value; }
        }

        public HorJustify HorJustified
        {
            get { return horjustified; }
            set { horjustified = value; }
        }

        public double Inclination
        {
            get { return inclination; }
            set { inclination = value; }
        }

        /// <summary>
        /// These numbers are written straight into DXF group codes 72 and 73, so they must keep
        /// these values.
        /// </summary>
        public enum HorJustify
        {
            TextHorLeft = 0,
            TextHorCenter = 1,
            TextHorRight = 2,
            TextHorAligned = 3,
            TextHorFitted = 5,
            Left = TextHorLeft, Centered = TextHorCenter, Centr = TextHorCenter, Right = TextHorRight,
            MidCentered = TextHorAligned, Stretched = TextHorFitted
        }

        public enum VerJustify
        {
            TextVerBaseLine = 0,
            TextVerBottom = 1,
            TextVerCenter = 2,
            TextVerTop = 3,
            TextVerBase = TextVerBaseLine, BaseLine = TextVerBaseLine, Datum = TextVerBaseLine,
            Bottom = TextVerBottom, Centre = TextVerCenter, Half = TextVerCenter, Top = TextVerTop, Height = TextVerTop
        }

        public override SiGeoObject Move(double dx, double dy)
        {
            InsertionPoint.Move(dx, dy);

            // Only fitted and aligned text carry the alignment point along; for other
            // justifications it stays where it was.
            if (HorJustified == HorJustify.TextHorFitted || HorJustified == HorJustify.TextHorAligned)
            {
                AlignmentPoint.Move(dx, dy);
            }
            return this;
        }

        public override SiGeoObject Move(SiPoint from, SiPoint to)
        {
            Move(to.X - from.X, to.Y - from.Y);
            return this;
        }

        public override SiGeoObject Polar(double rad, double dist)
        {
            InsertionPoint.Polar(rad, dist);
            if (HorJustified == HorJustify.TextHorFitted || HorJustified == HorJustify.TextHorAligned)
            {
                AlignmentPoint.Polar(rad, dist);
            }
            return this;
        }

        public override SiGeoObject Rotate(SiPoint prot, double rad)
        {
            InsertionPoint.Rotate(prot, rad);
            rotation = SiAngle.AddAngle(rotation, rad);
            if (HorJustified == HorJustify.TextHorFitted || HorJustified == HorJustify.TextHorAligned)
            {
                AlignmentPoint.Rotate(prot, rad);
            }
            return this;
        }

        public override SiGeoObject Scale(SiPoint psc, double fact)
        {
            InsertionPoint.Scale(psc, fact);
            TextSize *= fact;
            if (HorJustified == HorJustify.TextHorFitted || HorJustified == HorJustify.TextHorAligned)
            {
                AlignmentPoint.Scale(psc, fact);
            }
            return this;
        }

        public override SiGeoObject Scale(SiPoint psc, double xfact, double yfact)
        {
            InsertionPoint.Scale(psc, xfact, yfact);
            // Text height follows the vertical factor only: xfact 2 and yfact 3 turn size 1 into
            // size 3.
            TextSize *= yfact;
            if (HorJustified == HorJustify.TextHorFitted || HorJustified == HorJustify.TextHorAligned)
            {
                AlignmentPoint.Scale(psc, xfact, yfact);
            }
            return this;
        }

        public override SiGeoObject Mirror(SiPoint p, double rad)
        {
            inspoint.Mirror(p, rad);
            // The angle is reflected about the axis direction rad, then run through AddAngle with
            // zero, as Rotate does with its result.
            rotation = rotation + SiAngle.Rad180 - 2 * SiAngle.AngleDiff(rad, rotation);
            rotation = SiAngle.AddAngle(rotation, 0.0);
            
            // Left and right justification swap, while centred, aligned and fitted stay. The
            // alignment point is not mirrored here.
            if (horjustified == HorJustify.TextHorLeft) horjustified = HorJustify.TextHorRight;
            else if (horjustified == HorJustify.TextHorRight) horjustified = HorJustify.TextHorLeft;
            return this;
        }

        public override SiGeoObject Mirror(SiPoint p1, SiPoint p2)
        {
            return Mirror(p1, p1.AngleTo(p2));
        }

        public override SiGeoObject Clone()
        {
            return new SiGeoText(this);
        }

        /// <summary>
        /// Builds an approximate outline 0.7 × characters × size wide and one size high at the
        /// origin. It is shifted by the justification, rotated, and only then moved to the
        /// insertion point, so the shifts follow the text direction. For "ABC" at size 2 the box is
        /// 4.2 by 2. Centre and middle justification place it from x -2.1 to 2.1 and y -0.67 to
        /// 1.33 before rotation.
        /// </summary>
        public SiGeoPolyline Rectangle()
        {
            SiGeoPolyline pgo = new SiGeoPolyline();
            SiPoint p = new SiPoint(text.Length * textsize * 0.7, textsize);

            pgo.Add(new SiPoint(0.0, 0.0));
            pgo.Add(new SiPoint(p.X, 0.0));
            pgo.Add(new SiPoint(p));
            pgo.Add(new SiPoint(0.0, p.Y));

            pgo.IsClosed = true;
            if (VerJustified == VerJustify.TextVerBottom) pgo.Move(0, p.Y / 3.0);
            else if (VerJustified == VerJustify.TextVerCenter) pgo.Move(0, -p.Y * 1.0 / 3.0);
            else if (VerJustified == VerJustify.TextVerTop) pgo.Move(0, -p.Y * 2.0 / 3.0);

            if (horjustified == HorJustify.TextHorRight) pgo.Move(-p.X, 0.0);
            else if (horjustified == HorJustify.TextHorCenter) pgo.Move(-p.X / 2.0, 0);

            pgo.Rotate(new SiPoint(0.0, 0.0), rotation);
            pgo.Move(inspoint.X, inspoint.Y);

            return pgo;
        }

        /// <summary>
        /// The extents are only the insertion point, so the text's width and height never widen the
        /// bounds of a drawing or an exploded dimension.
        /// </summary>
        public override void MinMaxPoint(out SiPoint pmin, out SiPoint pmax)
        {
            pmin = InsertionPoint.Clone();
            pmax = InsertionPoint.Clone();
        }

        public SiGeoText Clear()
        {
            // Resets the base properties, then every text field to the same values the field
            // initialisers give.
            Clear(ObjType.TEXT);
            text = "";
            inspoint = new SiPoint();
            alignmentpoint = new SiPoint();
            textsize = 0.0;
            rotation = 0.0;
            textstyle = "STANDARD";
            verjustified = VerJustify.TextVerBaseLine;
            horjustified = HorJustify.TextHorLeft;
            inclination = 0.0;
            return this;
        }

        /// <summary>
        /// Returns the properties according to .dxf format.
        /// </summary>
        /// <param name="refwert"></param>
        /// <returns></returns>
        public override List<string> DxfStringList(ref long refwert)
        {
            List<string> strL;
            // The list from the base class comes first, and the text group codes are appended to
            // it.
            strL = base.DxfStringList(ref refwert);
            // Begin Text-Base
            strL.Add("100");
            strL.Add("AcDbText");
            strL.Add("10");
            strL.Add(SiBase.DoubleToString(this.InsertionPoint.X, 12));
            strL.Add("20");
            strL.Add(SiBase.DoubleToString(this.InsertionPoint.Y, 12));
            // The Z of the insertion point is always written as 0, whatever the object's Z.
            strL.Add("30");
            strL.Add("0");    
            strL.Add("40");
            strL.Add(SiBase.DoubleToString(this.TextSize, 12));
            strL.Add("1");
            strL.Add(text);                // Es sollen auch Leerzeilen einmal möglich sein
            // Rotation is written in degrees and left out when zero. Group 72 is left out for left
            // justification, and the style is left out when empty.
            if (this.rotation != 0)
            {
                strL.Add("50");
                strL.Add(SiBase.DoubleToString(SiAngle.DegFromRad(this.Rotation), 12));
            }
            if (this.horjustified != 0)
            {
                strL.Add("72");
                strL.Add(((int)this.horjustified).ToString());
            }
            if (this.textstyle.Length > 0)
            {
                strL.Add("7");
                strL.Add(this.textstyle);
            }
            // && binds tighter than ||, so the alignment point is written only for baseline
            // vertical justification with fitted or aligned horizontal. Every other case repeats
            // the insertion point as the second point.
            if (this.verjustified == 0 && this.HorJustified == HorJustify.TextHorFitted || this.verjustified == 0 && this.HorJustified == HorJustify.TextHorAligned)
            {
                strL.Add("11");
                strL.Add(SiBase.DoubleToString(this.AlignmentPoint.X, 12));
                strL.Add("21");
                strL.Add(SiBase.DoubleToString(this.AlignmentPoint.Y, 12));
            }
            else
            {
                strL.Add("11");
                strL.Add(SiBase.DoubleToString(this.InsertionPoint.X, 12));
                strL.Add("21");
                strL.Add(SiBase.DoubleToString(this.InsertionPoint.Y, 12));
            }
            strL.Add("31");
            strL.Add("0");

            // A second AcDbText marker comes before the vertical justification, which is written
            // only when it is not baseline.
            strL.Add("100");
            strL.Add("AcDbText");
            if (this.verjustified != 0)
            {
                strL.Add("73");
                strL.Add(((int)this.verjustified).ToString());
            }
            return strL;
        }
    }
}
