/*
 * Models a length dimension from the two measured points, a dimension line, a text showing the
 * length, and an arrowhead block drawn at both line ends at size arrowFact. CreateObject fills all
 * parts from picked points. The transforms forward to the points, line and text, but leave the
 * arrow block in its own block frame. Explode is the one place where arrowheads are scaled, turned
 * along the line and moved onto its ends. DxfStringList and MinMaxPoint both work on that exploded
 * list, so output and extents include the arrowheads.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

using SiReferences;

namespace ZalvaVia
{
    [Serializable]
    public class SiGeoDimension : SiGeoObject
    {
        /// <summary>
        /// The measured points; the dimension line keeps its own ends, which CreateObject takes
        /// from different arguments.
        /// </summary>
        private SiPoint p1;
        private SiPoint p2;
        private SiGeoLine line;
        private SiGeoText text;
        /// <summary>
        /// Arrowhead symbol in block coordinates, drawn at each line end after Explode scales it by
        /// arrowFact.
        /// </summary>
        private SiBlock arrow;
        private double arrowFact;
        
        public SiGeoDimension() : base(ObjType.DIMENSION)
        {
            p1 = new SiPoint();
            p2 = new SiPoint();
            line = new SiGeoLine();
            text = new SiGeoText();
            arrow = new SiBlock();
            arrowFact = 1.0;
        }

        /// <summary>
        /// Builds new point, line and text objects from the source's and clones its arrow block, so
        /// the copy can be transformed without moving the source.
        /// </summary>
        public SiGeoDimension(SiGeoDimension o)
            :base(ObjType.DIMENSION, o.Layer, o.Color, o.ColorAcad, o.DashStyle, o.PixelWidth, o.Id, o.Z, o.HighLight)
        {
            p1 = new SiPoint(o.P1);
            p2 = new SiPoint(o.P2);
            line = new SiGeoLine(o.line);
            text = new SiGeoText(o.text);
            arrow = o.arrow.Clone();
            arrowFact = o.arrowFact;
        }

        public SiPoint P1
        {
            get { return p1; }
            set { p1 = value; }
        }

        public SiPoint P2
        {
            get { return p2; }
            set { p2 = value; }
        }

        public SiGeoLine Line
        {
            get { return line; }
            set { line = value; }
        }

        public SiGeoText Text
        {
            get { return text; }
            set { text = value; }
        }

        public SiBlock Arrow
        {
            get { return arrow; }
            set { arrow = value; }
        }

        public double ArrowFact
        {
            get { return arrowFact; }
            set { arrowFact = value; }
        }

        public void SetColor(Color col, Color textCol)
        {
            line.Color = col;
            arrow.ObjLists.SetColor(col);
            text.Color = textCol;
        }

        public void SetColorAcad(AcColor acCol, AcColor acTextCol)
        {
            line.ColorAcad = (int)acCol;
            arrow.ObjLists.SetColorAcad(acCol);
            text.ColorAcad = (int)acTextCol;
        }

        public override SiGeoObject Move(double dx, double dy)
        {
            p1.Move(dx, dy);
            p2.Move(dx, dy);
            line.Move(dx, dy);
            text.Move(dx, dy);
            return this;
        }
        
        public override SiGeoObject Move(SiPoint from, SiPoint to)
        {
            Move(to.X - from.X, to.Y - from.Y);
            return this;
        }
        
        public override SiGeoObject Polar(double rad, double dist)
        {
            p1.Polar(rad, dist);
            p2.Polar(rad, dist);
            line.Polar(rad, dist);
            text.Polar(rad, dist);
            return this;
        }

        /// <summary>
        /// The arrow block is not rotated; Explode derives each arrowhead's direction from the line
        /// ends.
        /// </summary>
        public override SiGeoObject Rotate(SiPoint p, double rad)
        {
            p1.Rotate(p, rad);
            p2.Rotate(p, rad);
            line.Rotate(p, rad);
            text.Rotate(p, rad);
            return this;
        }

        public override SiGeoObject Scale(SiPoint p, double factor)
        {
            p1.Scale(p, factor);
            p2.Scale(p, factor);
            line.Scale(p, factor);
            text.Scale(p, factor);
            // Arrowheads grow with the drawing: an arrowFact of 1.5 scaled by 2 becomes 3.
            arrowFact *= factor;
            return this;
        }

        public override SiGeoObject Scale(SiPoint p, double xfact, double yfact)
        {
            p1.Scale(p, xfact, yfact);
            p2.Scale(p, xfact, yfact);
            line.Scale(p, xfact, yfact);
            text.Scale(p, xfact, yfact);
            // Arrowheads grow by the geometric mean of the factors: xfact = yfact = 2 doubles them.
            arrowFact *= Math.Sqrt(Math.Abs(xfact * yfact));
            return this;
        }

        public override SiGeoObject Mirror(SiPoint p, double rad)
        {
            p1.Mirror(p, rad);
            p2.Mirror(p, rad);
            line.Mirror(p, rad);
            text.Mirror(p, rad);
            return this;
        }

        public override SiGeoObject Mirror(SiPoint p1, SiPoint p2)
        {
            // The parameters hide the fields p1 and p2, so the mirror axis runs through the given
            // points.
            return Mirror(p1, p1.AngleTo(p2));
        }

        public override SiGeoObject Clone()
        {
            return new SiGeoDimension(this);
        }

        public SiGeoDimension Clear()
        {
            // Resets the base properties, points, line, text and arrow factor; the arrow block
            // itself is kept.
            Clear(ObjType.DIMENSION);
            p1.Clear();
            p2.Clear();
            line.Clear();
            text.Clear();
            arrowFact = 1.0;
            return this;
        }

        public override SiGeoObjectList Explode()
        {
            SiGeoObjectList ret = new SiGeoObjectList();
            SiGeoObjectList body;
            SiGeoObjectList heads;
            SiGeoObjectList heade;
            // The line and text are added as this dimension's own instances, not copies.
            ret.AddRange(new SiGeoObjectList { line, text});
            body = arrow.ObjLists.Clone();
            // Scale and rotate both pivot on the origin, so they must run before the heads are
            // moved to the line ends.
            body.Scale(new SiPoint(0,0), arrowFact);
            // heads keeps the scaled but unrotated shape as the template for the end arrowhead.
            heads = body.Clone();
            // Take line (0,0)-(10,0), arrowFact 10 and the "Arrow" block. The start head turns
            // 180°, so its tip sits at (0,0) and its base at x = 1. The end head keeps 0° and,
            // after moving, has its tip at (10,0) and its base at x = 9.
            body.Rotate(new SiPoint(0,0), line.P2.AngleTo(line.P1));
            heade = heads.Clone();
            heade.Rotate(new SiPoint(0,0), line.P1.AngleTo(line.P2));
            body.Move(line.P1.X, line.P1.Y);
            heade.Move(line.P2.X, line.P2.Y);
            ret.AddRange(body);
            ret.AddRange(heade);
            ret.SetLayer(this.Layer);
            return ret;
        }

        public override List<string> DxfStringList(ref long refwert)
        {
            // The dimension is written as its exploded parts, so the DXF holds a plain line, a
            // text and the arrowhead entities rather than one dimension entity. refwert is passed
            // through each part's call in order.
            SiGeoObjectList exp = Explode();
            List<string> strL = new List<string>();
            foreach ( SiGeoObject o in exp)
            {
                strL.AddRange(o.DxfStringList(ref refwert));
            }
            return strL;
        }

        public SiGeoDimension CreateObject(
            SiPoint orgp1, 
            SiPoint orgp2,
            SiPoint pa,             // a = startpoint geoline
            SiPoint pb,             // b = endpoint geoline
            int nk,
            string layer,
            Color col,              // color of geom. objects
            Color textColor,
            SiPoint pick,
            double textsize,
            SiBlock curArrow,
            double afakt)
        {
            // Everything is reset first, so nothing from an earlier dimension carries over into
            // the new one.
            Clear();
            int tmpColorAcad = 0;   // Byblock
            Layer = layer;
            Color = col;
            ColorAcad = tmpColorAcad;

            p1 = new SiPoint(orgp1);
            p2 = new SiPoint(orgp2);

            // Directions between about 90.1° and 270.1° are reversed so that the text, rotated
            // along the line, reads upright. A line from (10,0) to (0,0) at 180° becomes
            // (0,0)-(10,0), and a downward vertical at 270° turns upward to 90°. A line drawn
            // upward at 90° stays as it is.
            if ( (pa.AngleTo(pb) > SiAngle.Rad90 + SiAngle.RadFromDeg(0.1))
              && (pa.AngleTo(pb) < SiAngle.Rad270 + SiAngle.RadFromDeg(0.1)))
            {
                SiPoint p = new SiPoint(pb);
                pb = new SiPoint(pa);
                pa = new SiPoint(p);
            }
            SiGeoLine l = new SiGeoLine(pa, pb);
            l.Color = col;
            l.ColorAcad = tmpColorAcad;
            l.Layer = layer;

            SiPoint ptx = new SiPoint(l.P1);         // text insertion point
            // Going half the length along the line puts the text insertion point at the line's
            // midpoint.
            ptx.Polar(l.P1.AngleTo(l.P2), l.Length/2 );
            double textrot = l.P1.AngleTo(l.P2);
            Line = l;

            SiGeoText t = new SiGeoText(SiBase.DoubleToString(l.Length, nk), ptx, textsize, textrot);
            t.Color = textColor;
            t.ColorAcad = 0;        // Byblock
            // Centred horizontally and bottom-justified, the text sits above the midpoint along
            // the line direction.
            t.HorJustified = SiGeoText.HorJustify.TextHorCenter;
            t.VerJustified = SiGeoText.VerJustify.TextVerBottom;
            t.Layer = l.Layer;
            // The text counts as too long when 0.9 × characters × size exceeds the line length.
            // "10.00" at size 2.5 gives 11.25, which is longer than a 10-unit line, so the text
            // moves beside the line; a 12.5-unit line keeps "12.50" centred.
            if ( 0.9 * t.Text.Length * t.TextSize > l.Length )
            {
                if (pick != null)   // Text beside the line
                {
                    // Copies are moved and rotated so that P1 sits at the origin and the line runs
                    // along +x. A single X comparison then tells which half the pick lies in. pick
                    // is the caller's point and is changed in place.
                    SiGeoLine rot = new SiGeoLine(l);
                    rot.Move(-l.P1.X, -l.P1.Y);
                    pick.Move(-l.P1.X, -l.P1.Y);
                    rot.Rotate(new SiPoint(0, 0), -l.P1.AngleTo(pb));
                    pick.Rotate(new SiPoint(0, 0), -l.P1.AngleTo(pb));
                    // A pick past the midpoint puts the text one text height beyond P2,
                    // left-justified. Otherwise it goes one text height before P1,
                    // right-justified, so either way it grows away from the line.
                    if (pick.X > (rot.P1.X + rot.P2.X) / 2)
                    {
                        SiPoint tp = new SiPoint(l.P2);
                        tp.Polar(l.P1.AngleTo(l.P2), t.TextSize);
                        t.InsertionPoint = tp;
                        t.HorJustified = SiGeoText.HorJustify.TextHorLeft;
                    }
                    else
                    {
                        SiPoint tp = new SiPoint(l.P1);
                        tp.Polar(l.P2.AngleTo(l.P1), t.TextSize);
                        t.InsertionPoint = tp;
                        t.HorJustified = SiGeoText.HorJustify.TextHorRight;
                    }
                    t.VerJustified = SiGeoText.VerJustify.TextVerCenter;
                }
                else
                {
                    SiPoint tp = new SiPoint(l.P2);  // Text right beside the line
                    tp.Polar(l.P1.AngleTo(l.P2), t.TextSize / 2);
                    t.InsertionPoint = tp;
                    t.HorJustified = SiGeoText.HorJustify.TextHorLeft;
                    t.VerJustified = SiGeoText.VerJustify.TextVerCenter;
                }
            }
            text = t;
            arrowFact = afakt;
            // The arrow block is cloned before it is recoloured, so curArrow itself keeps its
            // colours and layer.
            arrow = curArrow.Clone();
            arrow.ObjLists.SetColor(col);
            arrow.ObjLists.SetLayer(layer);
            arrow.ObjLists.SetColorAcad((AcColor)tmpColorAcad);
            return this;
        }

        public override void MinMaxPoint(out SiPoint pmin, out SiPoint pmax)
        {
            // Extents come from the exploded parts, so the arrowheads count. The text adds only
            // its insertion point, as SiGeoText.MinMaxPoint gives.
            SiGeoObjectList l = Explode();
            l.MinMaxPoint(out pmin, out pmax);
        }

        /// <summary>
        /// Builds the two stock arrowhead blocks at unit size around the origin, for Explode to
        /// scale by arrowFact. "Lines" is a diagonal tick plus a short vertical bar. "Arrow" is a
        /// filled triangle 0.1 long and 0.04 wide, with its tip at the origin pointing along +x,
        /// plus a vertical bar 0.08 high.
        /// </summary>
        public static SiBlockList InitDimensionArrows()
        {
            SiBlockList dimblocks = new SiBlockList();
            SiBlock lin = new SiBlock();
            lin.Name = "Lines";
            SiGeoLine i = new SiGeoLine();
            i.Color = Color.White;
            i.ColorAcad = 0;        // ByBlock;
            i.P1 = new SiPoint(-0.05, -0.05);
            i.P2 = new SiPoint(0.05, 0.05);
            // i is reused and changed for each stroke, so each stroke is added as a clone.
            lin.ObjLists.Add(i.Clone());
            i.P1 = new SiPoint(0, -0.05);
            i.P2 = new SiPoint(0, 0.05);
            lin.ObjLists.Add(i.Clone());
            // The block is stored as a clone because lin is renamed and emptied next to become
            // "Arrow". The second block is added as lin itself, since it is not changed
            // afterwards.
            dimblocks.Add(lin.Clone());

            lin.Name = "Arrow";
            lin.ObjLists.Clear();
            SiGeoPolyline arr = new SiGeoPolyline();
            arr.Filled = true;
            arr.IsClosed = true;
            arr.Add(new SiPoint(0,0)).Add(new SiPoint(-0.1, -0.02)).Add(new SiPoint(-0.1, 0.02));
            lin.ObjLists.Add(arr);
            i.P1 = new SiPoint(0, -0.04);
            i.P2 = new SiPoint(0, 0.04);
            lin.ObjLists.Add(i.Clone());
            dimblocks.Add(lin);
            return dimblocks;
        }

    }
}
