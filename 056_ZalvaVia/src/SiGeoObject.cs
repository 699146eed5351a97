/*
 * Supplies the attribute set shared by every drawing entity: type tag, layer, display colour,
 * AutoCAD colour index, dash style, pixel width, id, height and highlight flag. It also holds
 * virtual transforms for subclasses to override and writes the common header of a DXF entity
 * record. The base transforms change nothing and return the object, so a list can call them on any
 * entity. SiGeoObjectList applies transforms and attribute setters to every member, filters or
 * removes by layer, type or identity, and sets its Modified flag on nearly every change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ZalvaVia {
    [Serializable]
    public class SiGeoObject {
        /// <summary>
        /// Numeric type tags; DxfStringList maps some of them to DXF entity names.
        /// </summary>
        public enum ObjType {
            POINT = 1, LINE = 2, ARC = 3, CIRCLE = 4, POLYLINE = 5, TEXT = 6,
            INSERT = 7, DIMENSION = 8, LINE3D = 9, VERTEXLIST = 10, IMAGE = 11,
            // the names the drawing control and the programs use for the same kinds
            Point = POINT, Line = LINE, Arc = ARC, Circle = CIRCLE, Polyline = POLYLINE, Text = TEXT,
            Insert = INSERT, Dimension = DIMENSION, Line3d = LINE3D, Vertex = VERTEXLIST, Image = IMAGE,
            point = POINT, line = LINE, arc = ARC, circle = CIRCLE, polyline = POLYLINE, text = TEXT,
            dimension = DIMENSION, image = IMAGE,
            GeoPoint = POINT, GeoLine = LINE, GeoArc = ARC, GeoCircle = CIRCLE, GeoPolyline = POLYLINE,
            GeoDimension = DIMENSION, GeoImage = IMAGE,
            ObjLine = LINE, LineSegment = LINE, ObjPolyline = POLYLINE, Bow = ARC,
            // kinds this model does not create
            GeoEllipse = 12, Polygon = 13, ArcPolyline = 14, ArcPolygon = 15, Rectangle = 16,
            Box = 17, BSpline = 18, BezierLine = 19
        }
        /// <summary>
        /// SiGeoLine.IntersectLine uses this to decide which segments count as infinite. ExtendThis
        /// lifts the bound on the line the method is called on, ExtendArg on the argument, and
        /// ExtendBoth on both.
        /// </summary>
        public enum ConstIntersect {
            ExtendNone = 0, ExtendThis = 1, ExtendArg = 2, ExtendBoth = 3,
            No = ExtendNone, ExtendNeitherLine = ExtendNone, cnsObject = ExtendBoth, intersect_all = ExtendBoth
        }
        /// <summary>
        /// Standard AutoCAD colors as names
        /// </summary>
        public enum AcColor {
            BYLAYER = 0, RED = 1, YELLOW = 2, GREEN = 3, CYAN = 4, BLUE = 5, MAGENTA = 6, 
            WHITE = 7, GREY = 8, LIGHTGRAY = 9, Orange = 30, Ocker = 40, DarkRed = 16,
            DarkGreen = 96, DarkBlue = 176
        }

        // === ---------------- Attributes ---------------- === //

        private ObjType geoType;
        /// <summary>
        /// Layer defaults to "0", the same value Clear restores.
        /// </summary>
        private string layer = "0";
        /// <summary>
        /// AutoCAD colour index written to DXF as group 62. It starts at 0, which DxfStringList
        /// leaves out, while Clear sets it to 7.
        /// </summary>
        private int coloracad;
        /// <summary>
        /// Display colour, kept separately from coloracad; SetLayerProperties and the list setters
        /// change it independently.
        /// </summary>
        private Color color = Color.Black;
        private DashStyle dashStyle;
        private int pixelWidth = 0;
        private string id = "";
        private double z = 0;
        private bool highLight = false;

        // === ---------------- Constructors ---------------- === //

        public SiGeoObject(ObjType tp) {
            geoType = tp;
        }
        /// <summary>
        /// Copies every attribute of obj. Color and DashStyle are value types and strings are
        /// immutable, so the copy holds no mutable object of obj.
        /// </summary>
        public SiGeoObject(SiGeoObject obj) {
            geoType = obj.GeoType;
            layer = obj.Layer;
            coloracad = obj.ColorAcad;
            color = obj.Color;
            dashStyle = obj.dashStyle;
            pixelWidth = obj.PixelWidth;
            id = obj.Id;
            z = obj.Z;
            highLight = obj.highLight;
        }
        public SiGeoObject(ObjType tp, string la, Color col, int cola, DashStyle ds, int pixelW, string id, double z, bool hl) {
            geoType = tp;
            layer = la;
            coloracad = cola;
            color = col;
            dashStyle = ds;
            pixelWidth = pixelW;
            this.id = id;
            this.z = z;
            highLight = hl;
        }

        /// <summary>
        /// Restores the default attributes but sets the type tag to the given value, so subclasses
        /// call it with their own tag.
        /// </summary>
        public void Clear(ObjType type) {
            geoType = type;
            layer = "0";
            coloracad = 7;
            color = System.Drawing.Color.Black;
            dashStyle = DashStyle.Solid;
            pixelWidth = 0;
            id = "";
            z = 0;
            highLight = false;
        }
        // === ---------------- Properties ---------------- === //
        public ObjType GeoType {
            get { return geoType; }
            set { geoType = value; }
        }
        public string Layer {
            get { return layer; }
            set { layer = value; }
        }
        public Color Color {
            get { return color; }
            set { color = value; }
        }
        public DashStyle DashStyle {
            get { return dashStyle; }
            set { dashStyle = value; }
        }
        public int ColorAcad {
            get { return coloracad; }
            set { coloracad = value; }
        }
        public int PixelWidth {
            get { return pixelWidth; }
            set { pixelWidth = value; } 
        }
        public string Id {
            get { return id; }
            set { id = value; }
        }
        public double Z {
            get { return z; }
            set { z = value; }
        }
        public bool HighLight {
            get { return highLight; }
            set { highLight = value; }
        }

        /// <summary>
        /// The base transforms do nothing and return this, so list loops and chained calls also
        /// work on types that do not override them.
        /// </summary>
        public virtual SiGeoObject Move(double dx, double dy) {
            return this;
        }
        public virtual SiGeoObject Move(SiPoint from, SiPoint to) {
            return this;
        }
        public virtual SiGeoObject Polar(double rad, double dist) {
            return this;
        }
        public virtual SiGeoObject Rotate(SiPoint p, double rad) {
            return this;
        }
        public virtual SiGeoObject Scale(SiPoint p, double factor) {
            return this;
        }
        public virtual SiGeoObject Scale(SiPoint p, double xfact, double yfact) {
            return this;
        }
        public virtual SiGeoObject Mirror(SiPoint p, double rad) {
            return this;
        }
        public virtual SiGeoObject Mirror(SiPoint p1, SiPoint p2) {
            return this;
        }
        /// <summary>
        /// Returns a plain SiGeoObject with the attributes only; SiGeoLine overrides it so its
        /// endpoints are copied too.
        /// </summary>
        public virtual SiGeoObject Clone() {
            return new SiGeoObject(this);
        }

        /// <summary>
        /// Returns an inverted box, with pmin at the largest doubles and pmax at the smallest. An
        /// object without geometry therefore never widens a union built with Math.Min and Math.Max.
        /// </summary>
        public virtual void MinMaxPoint(out SiPoint pmin, out SiPoint pmax) {
            pmin = new SiPoint(Double.MaxValue, Double.MaxValue);
            pmax = new SiPoint(Double.MinValue, Double.MinValue);
        }

        /// <summary>
        /// The base returns null rather than an empty list, so callers have to check for it.
        /// </summary>
        public virtual SiGeoObjectList Explode() {
            return null;
        }

        /// <summary>
        /// Copies name, colour and line type from the layer; ColorAcad, PixelWidth and the other
        /// attributes stay unchanged.
        /// </summary>
        public void SetLayerProperties(SiLayer la) {
            layer = la.Name;
            color = la.Color;
            dashStyle = la.LineType;
        }

        /// <summary>
        /// Indexes 0 to 9 map to fixed colours; 0 and any other index give Black.
        /// </summary>
        public Color ColorAcadAsColor() {
            // color must be one of SiGeoObject.AcColor
            switch (coloracad) {
                case 0 : return Color.Black;
                case 1: return Color.Red;
                case 2: return Color.Yellow;
                case 3: return Color.Green;
                case 4: return Color.Cyan;
                case 5: return Color.Blue;
                case 6: return Color.Magenta;
                case 7: return Color.White;
                case 8: return Color.Gray;
                case 9: return Color.LightGray;
                default : return Color.Black;
            }
        }
        
		/// <summary>
		/// Writes the group-code/value pairs every entity starts with: group 0 with the entity
		/// name, group 5 with a handle, the AcDbEntity marker, group 8 with the layer and group 62
		/// with the colour index. Subclasses append their own groups to the returned list. refwert
		/// is the handle counter carried from entity to entity.
		/// </summary>
		public virtual List<string> DxfStringList(ref long refwert) {
            List<string> dxfGeoStrings = new List<string>();
                dxfGeoStrings.Add("0");
                switch (GeoType) {
                    case ObjType.ARC: dxfGeoStrings.Add("ARC"); break;
                    case ObjType.CIRCLE: dxfGeoStrings.Add("CIRCLE"); break;
                    case ObjType.INSERT: dxfGeoStrings.Add("INSERT"); break;
                    case ObjType.LINE: dxfGeoStrings.Add("LINE"); break;
                    case ObjType.POINT: dxfGeoStrings.Add("POINT"); break;
                    case ObjType.POLYLINE: dxfGeoStrings.Add("LWPOLYLINE"); break;
                    case ObjType.TEXT: dxfGeoStrings.Add("TEXT"); break;
                    // Types without a DXF name here, such as DIMENSION or IMAGE, produce the
                    // entity name ERROR.
                    default: dxfGeoStrings.Add("ERROR"); break;
                }
                dxfGeoStrings.Add("5");
                // The handle is refwert in upper-case hexadecimal, and the counter then advances
                // so the next entity gets a different handle. For example, refwert 255 writes "FF"
                // and leaves 256.
                dxfGeoStrings.Add(Convert.ToString(refwert, 16).ToUpper()); refwert++;
                dxfGeoStrings.Add("100");
                dxfGeoStrings.Add("AcDbEntity");
                dxfGeoStrings.Add("8");
                dxfGeoStrings.Add(this.Layer);
                // Index 0 leaves out group 62 entirely.
                if (this.ColorAcad != 0) {
                    dxfGeoStrings.Add("62"); dxfGeoStrings.Add("" + this.ColorAcad);
                }
            return dxfGeoStrings;
        }
    }

    [Serializable]
    public class SiGeoObjectList : System.Collections.Generic.List<SiGeoObject> {
        /// <summary>
        /// Set by most mutating methods and never cleared inside the class, so callers reset it
        /// through the property. SetHighLight leaves it as is.
        /// </summary>
        private bool modified;

        public bool Modified {
            get { return modified; }
            set { modified = value; }
        }

        public SiGeoObjectList() {
        }

        public SiGeoObjectList Move(double dx, double dy) {
            foreach (SiGeoObject go in this) { go.Move(dx, dy); }
            modified = true;
            return this;
        }

        public SiGeoObjectList Move(SiPoint from, SiPoint to) {
            return Move(to.X - from.X, to.Y - from.Y);
        }

        /// <summary>
        /// Moves every object by (dist·cos rad, dist·sin rad); rad π/2 with dist 5 gives about (0,
        /// 5).
        /// </summary>
        public SiGeoObjectList Polar(double rad, double dist) {
            return Move(dist * Math.Cos(rad), dist * Math.Sin(rad));
        }

        public SiGeoObjectList Rotate(SiPoint p, double rad) {
            foreach (SiGeoObject go in this) { go.Rotate(p, rad); }
            modified = true;
            return this;
        }

        public SiGeoObjectList Scale(SiPoint p, double factor) {
            foreach (SiGeoObject go in this) { go.Scale(p, factor); }
            modified = true;
            return this;
        }

        public SiGeoObjectList Scale(SiPoint p, double xfact, double yfact) {
            foreach (SiGeoObject go in this) { go.Scale(p, xfact, yfact); }
            modified = true;
            return this;
        }

        public SiGeoObjectList Mirror(SiPoint p, double rad) {
            foreach (SiGeoObject go in this) { go.Mirror(p, rad); }
            modified = true;
            return this;
        }

        /// <summary>
        /// The mirror axis runs through p1 at the angle towards p2.
        /// </summary>
        public SiGeoObjectList Mirror(SiPoint p1, SiPoint p2) {
            return Mirror(p1, p1.AngleTo(p2));
        }

        /// <summary>
        /// Uses each element's virtual Clone, so entity types that override it keep their type. The
        /// new list starts with Modified false.
        /// </summary>
        public SiGeoObjectList Clone() {
            SiGeoObjectList objs = new SiGeoObjectList();
            for (int k = 0; k < this.Count; k++) {
                objs.Add(this[k].Clone());
            }
            return objs;
        }

        public SiGeoObjectList SetColor(Color col) {
            foreach (SiGeoObject o in this) { o.Color = col; }
            modified = true;
            return this;
        }

        public SiGeoObjectList SetColorAcad(SiGeoObject.AcColor accol) {
            foreach (SiGeoObject o in this) { o.ColorAcad = (int)accol; }
            modified = true;
            return this;
        }

        public SiGeoObjectList SetLayer(string layer) {
            foreach (SiGeoObject o in this) { o.Layer = layer; }
            modified = true;
            return this;
        }

        public SiGeoObjectList SetZ(double z) {
            foreach (SiGeoObject o in this) { o.Z = z; }
            modified = true;
            return this;
        }

        public SiGeoObjectList SetHighLight(bool hl) {
            foreach (SiGeoObject o in this) { o.HighLight = hl; }
            return this;
        }

        public SiGeoObjectList SetDashStyle(DashStyle ds) {
            foreach (SiGeoObject o in this) { o.DashStyle = ds; }
            modified = true;
            return this;
        }

        public SiGeoObjectList SetLayerProperties(SiLayer la) {
            foreach (SiGeoObject o in this) { o.SetLayerProperties(la); }
            modified = true;
            return this;
        }

        /// <summary>
        /// Matches the layer name case-insensitively; the result holds the same objects, not
        /// copies.
        /// </summary>
        public SiGeoObjectList SelectObjectsOfLayer(string layer) {
            SiGeoObjectList objs = new SiGeoObjectList();
            foreach (SiGeoObject go in this) {
                if (String.Compare(go.Layer, layer, true) == 0) { objs.Add(go); }
            }
            return objs;
        }

        /// <summary>
        /// Runs backwards so RemoveAt does not shift elements still to be visited. Modified is set
        /// even if nothing matched.
        /// </summary>
        public SiGeoObjectList RemoveObjectsOfLayer(string layer) {
            for (int k = this.Count - 1; k >= 0; k--) {
                if (String.Compare(this[k].Layer, layer, true) == 0) {
                    this.RemoveAt(k);
                }
            }
            modified = true;
            return this;
        }

        public SiGeoObjectList SelectObjectsOfType(SiGeoObject.ObjType type) {
            SiGeoObjectList objs = new SiGeoObjectList();
            foreach (SiGeoObject go in this) {
                if (go.GeoType == type) { objs.Add(go); }
            }
            return objs;
        }

        /// <summary>
        /// Hides List.Add instead of overriding it, so the null and duplicate checks apply only
        /// when called through a SiGeoObjectList reference. Contains uses Equals, which for
        /// SiGeoObject and SiGeoLine as shown means reference identity. It scans the whole list, so
        /// each Add takes linear time.
        /// </summary>
        public SiGeoObjectList Add(SiGeoObject obj) {
            if (obj == null) { return this; }
            if (!this.Contains(obj)) {
                base.Add(obj);
            }
            modified = true;
            return this;
        }

        public SiGeoObjectList AddRange(SiGeoObjectList list) {
            if (list == null) { return this; }
            foreach (SiGeoObject obj in list) {
                Add(obj);
            }
            return this;
        }

        /// <summary>
        /// Removes at most one entry, the first one identical to obj; Modified is set even when obj
        /// is absent.
        /// </summary>
        public SiGeoObjectList RemoveObject(SiGeoObject obj) {
            if (obj == null) { return this; }

            for (int k = 0; k < this.Count; k++) {
                if (this[k] == obj) {
                    this.RemoveAt(k); break;
                }
            }
            modified = true;
            return this;
        }

        /// <summary>
        /// For each entry of list, removes one matching reference, searching from the end so the
        /// last occurrence goes first; == compares references here.
        /// </summary>
        public SiGeoObjectList RemoveObjectList(SiGeoObjectList list) {
            if (list == null) { return this; }
            foreach (SiGeoObject obj in list) {
                for (int k = this.Count - 1; k >= 0; k--) {
                    if (this[k] == obj) { RemoveAt(k); break; }
                }
            }
            modified = true;
            return this;
        }

        public SiGeoObjectList RemovePolylineList(SiGeoPolylineList list) {
            if (list == null) { return this; }
            foreach (SiGeoObject obj in list) {
                for (int k = this.Count - 1; k >= 0; k--) {
                    if (this[k] == obj) { RemoveAt(k); break; }
                }
            }
            modified = true;
            return this;
        }
        public SiGeoObjectList RemoveLineList(SiGeoLineList list) {
            if (list == null) { return this; }
            foreach (SiGeoObject obj in list) {
                for (int k = this.Count - 1; k >= 0; k--) {
                    if (this[k] == obj) { RemoveAt(k); break; }
                }
            }
            modified = true;
            return this;
        }
        public SiGeoObjectList RemoveTextList(SiGeoTextList list) {
            if (list == null) { return this; }
            foreach (SiGeoObject obj in list) {
                for (int k = this.Count - 1; k >= 0; k--) {
                    if (this[k] == obj) { RemoveAt(k); break; }
                }
            }
            modified = true;
            return this;
        }

        /// <summary>
        /// Routes each polyline through Add, so duplicates and nulls are skipped and the objects
        /// are shared, not copied.
        /// </summary>
        public SiGeoObjectList AddPolylineList(SiGeoPolylineList list) {
            if (list == null) { return this; }
            foreach (SiGeoPolyline obj in list) {
                if (!this.Contains(obj)) {
                    Add(obj);
                }
            }
            modified = true;
            return this;
        }
        public SiGeoObjectList AddLineList(SiGeoLineList list) {
            if (list == null) { return this; }
            foreach (SiGeoLine obj in list) {
                if (!this.Contains(obj)) {
                    Add(obj);
                }
            }
            modified = true;
            return this;
        }
        public SiGeoObjectList AddTextList(SiGeoTextList list) {
            if (list == null) { return this; }
            foreach (SiGeoText obj in list) {
                if (!this.Contains(obj)) {
                    Add(obj);
                }
            }
            modified = true;
            return this;
        }

        /// <summary>
        /// For an empty list, or one whose members all use the base MinMaxPoint, pmin stays above
        /// pmax, which callers can test to detect that there is no extent.
        /// </summary>
        public void MinMaxPoint(out SiPoint pmin, out SiPoint pmax) {
            pmin = new SiPoint(Double.MaxValue, Double.MaxValue);
            pmax = new SiPoint(Double.MinValue, Double.MinValue);
            foreach (SiGeoObject go in this) {
                SiPoint p1, p2;
                go.MinMaxPoint(out p1, out p2);
                pmin.X = Math.Min(p1.X, pmin.X);
                pmin.Y = Math.Min(p1.Y, pmin.Y);
                pmax.X = Math.Max(p2.X, pmax.X);
                pmax.Y = Math.Max(p2.Y, pmax.Y);
            }
        }
    }

}
