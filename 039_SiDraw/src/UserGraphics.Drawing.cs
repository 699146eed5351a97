/*
 * Runs the drawing control's commands and paints the drawing's objects. Each command method first
 * clears the added and removed object lists, then sets the command mode and state. After that it
 * either asks for a selection or a point, or runs a file action and ends at once through
 * EndOfOperation. DrawObjects is the hub of the painting code: for every object it checks the
 * layer, applies the numbered colour and calls the drawing method for that object type. Dimensions
 * and block inserts are broken into object lists and sent back through DrawObjects. Every drawing
 * method takes toPanel: true paints on epanel.Graphics, false paints into graf.GBitmap.
 */
using System;
using System.Collections.Generic;
using SiReferences;
using ZalvaVia;
using SiGraphic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.Drawing;

namespace SiDraw
{
    public partial class UserGraphics : UserControl
    {
        /// <summary>
        /// Set a new command with CommandText = "".
        /// This method sets all parameters needed to call command.
        /// </summary>
        public void CmdProperties()
        {
            // Both lists are emptied first, so the command starts with nothing recorded as added
            // or removed by an earlier command.
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Properties;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            // Mode and state are already set when selection starts, so the selection step runs as
            // the first state of the properties command.
            SelectObjects(txtSelectObjects);
        }
        public void CmdDistance()
        {
            // Unlike the other commands, Distance leaves objectsAdded and objectsRemoved untouched
            // and asks straight away for the first point.
            OperationModeCmd = OperationMode.Distance;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            GetPoint(null, txtDistanceFromPoint, true);
        }

        public void CmdExplode()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Explode;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            SelectObjects(txtSelectObjects);
        }

        public void CmdSaveAs()
        {
            // Save As has no selection step: the whole action runs inside SaveDrawingAs, then the
            // mode is copied to OperationMode1, marked Finished and closed by EndOfOperation.
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.SaveAs;
            OperationStateCmd = OperationState.First;
            textBoxCommand.Clear();
            SaveDrawingAs();
            OperationMode1 = OperationModeCmd;
            OperationState1 = OperationState.Finished;
            EndOfOperation();
        }
        public void CmdSave()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Save;
            OperationStateCmd = OperationState.First;
            textBoxCommand.Clear();
            // An empty saveFileName sends the command to SaveDrawingAs; otherwise the drawing is
            // written to the stored name.
            if (saveFileName.Length == 0)
            {
                SaveDrawingAs();
            }
            else
            {
                SaveDrawing(saveFileName);
            }
            OperationMode1 = OperationModeCmd;
            OperationState1 = OperationState.Finished;
            EndOfOperation();
        }
        public void CmdOpen()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Save;
            OperationStateCmd = OperationState.First;
            textBoxCommand.Clear();
            OpenDrawing("");
            // As with saving, the command is marked Finished and closed in the same call, with no
            // further input state.
            OperationMode1 = OperationModeCmd;
            OperationState1 = OperationState.Finished;
            EndOfOperation();
        }
        public void CmdPrint()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Print;
            OperationStateCmd = OperationState.First;
            textBoxCommand.Clear();
            // Print starts in the First state and does not call EndOfOperation here, unlike the
            // save and open commands.
            PrintDrawing0();
        }

		/// <summary>
        /// Draw all objects from list onto Panel1 often needed for paint event.
        /// In addtion it checks if the layout of objects saving in the list exists.
        /// If a layout doesn't exist it creates this new one.
        /// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		public void DrawObjects(bool toPanel, SiGeoObjectList list)
        {
			// The layer count is taken before the loop so a single comparison afterwards shows
			// whether any layer was created. Example: 3 layers, two objects on unknown layer A;
			// the first adds A, the second finds it, the count becomes 4 and the event fires once.
			int nl = layerList.Count;
            foreach (SiGeoObject obj in list)
            {
                SiLayer lay = layerList.GetByName(obj.Layer);
                if (lay == null)
                {
                    // A layer created here is not checked for IsOn, so the object on it is still
                    // drawn in this same pass.
                    layerList.Add(new SiLayer(obj.Layer));
                }
                else if (!lay.IsOn) continue;



                // Writes the mapped colour into obj.Color before drawing, so the change stays on
                // the object after this call.
                this.ColorByAcadColor(obj);

                // Lines, 3D lines, polylines, vertex lists and dimensions are drawn in both view
                // modes. Objects of types not listed here, such as inserts, are not drawn by this
                // method.
                if (obj.GeoType == SiGeoObject.ObjType.Line) DrawGeoLine(toPanel, (SiGeoLine)obj);
                else if (obj.GeoType == SiGeoObject.ObjType.Line3d) DrawGeoLine3D(toPanel, (SiGeoLine3d)obj);
                else if (obj.GeoType == SiGeoObject.ObjType.Polyline) DrawGeoPolyline(toPanel, (SiGeoPolyline)obj);
                else if (obj.GeoType == SiGeoObject.ObjType.Vertex) DrawGeoVerteces(toPanel, (SiGeoVertexList)obj);
                else if (obj.GeoType == SiGeoObject.ObjType.Dimension) DrawGeoDimension(toPanel, (SiGeoDimension)obj);
                else if (graf.ViewNormal)
                {
                    // Arcs, circles, text, points and images are drawn only when graf.ViewNormal
                    // is true; in the 3D view they are skipped even when toPanel is true.
                    if (obj.GeoType == SiGeoObject.ObjType.Arc) DrawGeoArc(toPanel, (SiGeoArc)obj);
                    else if (obj.GeoType == SiGeoObject.ObjType.Circle) DrawGeoCircle(toPanel, (SiGeoCircle)obj);
                    else if (obj.GeoType == SiGeoObject.ObjType.Text) DrawGeoString(toPanel, (SiGeoText)obj);
                    else if (obj.GeoType == SiGeoObject.ObjType.Point) DrawGeoPoint(toPanel, (SiGeoPoint)obj);
                    else if (obj.GeoType == SiGeoObject.ObjType.Image) DrawGeoImage(toPanel, (SiGeoImage)obj);
                }
                // The abort flag is checked after each object and stops the rest of the list, but
                // the layer-added check below still runs.
                if (abortDrawingFlag) break;
            }
			// The event fires at most once per call, however many layers were created.
			if(layerList.Count != nl)
				GraphicsLayerAddedEvent.Invoke();
        } //End of DrawObjects

        public void DrawGeoImage(bool toPanel, SiGeoImage img)
        {
            // Nothing is drawn in the 3D view unless the target is the panel.
            if (!graf.ViewNormal && !toPanel) return;
            if (img == null) return;
            SiGeoPolyline destRectangle = img.DestRect(graf.PixelSizeX, graf.PixelSizeY);
            SiGeoPolyline srcRectangle = img.SrcRect(graf.PixelSizeX, graf.PixelSizeY);
            // GDI+ DrawImage takes three points: upper-left, upper-right and lower-left of the
            // target. Taking vertices 3, 2 and 0 therefore reads the rectangle as 0 lower-left, 1
            // lower-right, 2 upper-right, 3 upper-left, with world Y pointing up.
            SiPoint pt1 = destRectangle.Point(3);
            SiPoint pt2 = destRectangle.Point(2);
            SiPoint pt3 = destRectangle.Point(0);
            bool rotated = !(double.IsNaN(img.Rotation) || (img.Rotation.Equals(0)));
            SiPoint zero = new SiPoint(0, 0);
            if (rotated)
            {
                
                // Rotate returns new points here and turns them about the world origin (0,0), not
                // about a corner of the image.
                pt1 = pt1.Rotate(zero, img.Rotation);
                pt2 = pt2.Rotate(zero, img.Rotation);
                pt3 = pt3.Rotate(zero, img.Rotation);
            }

            // The transform yields integer Points, so the image corners are snapped to whole
            // pixels before the cast to PointF.
            PointF[] imagePoints = graf.TransformPointFListPArr(new List<PointF> { pt1.PointF, pt2.PointF, pt3.PointF }, toPanel).Select(s => (PointF)s).ToArray();

            // Source sizes come from edges 0-1 (width) and 0-3 (height), matching the vertex order
            // used above.
            double wSrcFile = (srcRectangle.Point(1).X - srcRectangle.Point(0).X);
            double hSrcFile = (srcRectangle.Point(3).Y - srcRectangle.Point(0).Y);
            double wDestPicture = (destRectangle.Point(1).X - destRectangle.Point(0).X);
            double hDestPicture = (destRectangle.Point(3).Y - destRectangle.Point(0).Y);

            // The crop offset is the distance from the source's upper-left to the destination's
            // upper-left, as a fraction of the source size, times the bitmap's pixel count.
            // Example: source width 100, bitmap 1000 px wide, destination 20 units to the right
            // gives indexX = 20/100*1000 = 200. Y is source minus destination because bitmap rows
            // count down from the top.
            int indexX = (int)((destRectangle.Point(3).X - srcRectangle.Point(3).X) / wSrcFile * img.Bitmap.Width);
            int indexY = (int)((srcRectangle.Point(3).Y - destRectangle.Point(3).Y) / hSrcFile * img.Bitmap.Height);

            // Example: a destination half as wide as the source on a 1000 px bitmap crops 500 px.
            int widthOfBitmap = (int)(wDestPicture / wSrcFile * img.Bitmap.Width);
            int heightOfBitmap = (int)(hDestPicture / hSrcFile * img.Bitmap.Height);


            // Offsets are raised to at least 0, and crop sizes are capped at the bitmap size.
            indexX = Math.Max(0, indexX);
            indexY = Math.Max(0, indexY);
            widthOfBitmap = Math.Min(img.Bitmap.Width, widthOfBitmap);
            heightOfBitmap = Math.Min(img.Bitmap.Height, heightOfBitmap);
            Rectangle cropRect = new Rectangle(indexX, indexY, widthOfBitmap, heightOfBitmap);
            Graphics g = toPanel ? epanel.Graphics : graf.GBitmap;
            {
                g.DrawImage(img.Bitmap, imagePoints, cropRect, GraphicsUnit.Pixel);
            }
            // The outline rectangles are rotated in place after the image is drawn, so the
            // outlines line up with the rotated image.
            if (rotated)
            {
                destRectangle.Rotate(zero, img.Rotation);
                srcRectangle.Rotate(zero, img.Rotation);
            }

            destRectangle.Layer = img.Layer;
            // The destination outline is red, dotted when the image is highlighted and dashed
            // otherwise; the source outline is always blue and dotted. Both go through
            // DrawGeoPolyline, so they follow its background-colour check.
            destRectangle.DashStyle = img.HighLight ? DashStyle.Dot : DashStyle.Dash;
            destRectangle.Color = Color.Red;
            DrawGeoPolyline(toPanel, destRectangle);

            srcRectangle.Layer = img.Layer;
            srcRectangle.DashStyle = DashStyle.Dot;
            srcRectangle.Color = Color.Blue;
            DrawGeoPolyline(toPanel, srcRectangle);
        }

		/// <summary>
        /// Draws point.
        /// </summary>
        /// <param name="toPanel">If true drawing occures on panel.</param>
        /// <param name="pgeo">Gives positon of the point.</param>
        public void DrawGeoPoint(bool toPanel, SiGeoPoint pgeo)
        {
            Color col = CheckBkColor(pgeo.Color);
            // In the 3D view a point is drawn only on the panel, and only from its X and Y.
            if (graf.ViewNormal | toPanel)
            {
                List<PointF> pl = new List<PointF>();
                pl.Add(pgeo.PointF);
                Point p = graf.TransformPointFListPArr(pl, toPanel)[0];

                Pen dpen = new Pen(col, 1.0f);
                Graphics g = graf.GBitmap;
                if (toPanel)
                    g = epanel.Graphics;
                // Each template entry is a set of pixel offsets that is shifted to the transformed
                // point and drawn as connected lines.
                foreach (Point[] pm in pointFormTemplate)
                {
                    Point[] f = new Point[pm.Length];
                    for (int i = 0; i < pm.Length; i++)
                    {
                        f[i] = new Point(pm[i].X + p.X, pm[i].Y + p.Y);
                    }
                    // A template of two points both at (0,0) stands for a point of size zero,
                    // which is drawn as a single filled pixel.
                    if (pm.Length == 2 && pm[0].X == 0 && pm[0].Y == 0 && pm[1].X == 0 && pm[1].Y == 0)
                        g.FillRectangle(new SolidBrush(dpen.Color), f[0].X, f[0].Y, 1, 1);  //Case size = 0
                    else
                        g.DrawLines(dpen, (Point[])f); //Case size != 0
                }
            }
        } //End of DrawGeoPoint

        /// <summary>
        /// Draws a line.
        /// </summary>
        /// <param name="toPanel">If true, drawing occures on the panel.</param>
        /// <param name="line">Object has all parameters to draw.</param>
        public void DrawGeoLine(bool toPanel, SiGeoLine line)
        {
            // A line becomes a two-vertex polyline, so it gets the same width, dash, highlight and
            // 2D/3D handling as polylines.
            SiGeoPolyline poly = new SiGeoPolyline(line);
            DrawGeoPolyline(toPanel, poly);
        } //End of DrawGeoLine

        public void DrawGeoLine3D(bool toPanel, SiGeoLine3d line)
        {
            Color col = CheckBkColor(line.Color);
            Point[] pn = null;
            Pen dpen = new Pen(col, (float)(line.PixelWidth));
            dpen.DashStyle = line.DashStyle;

            // In normal view, or on the panel, only X and Y are used and Z is dropped.
            if (graf.ViewNormal | toPanel)
            { //graf.ViewNormal == true when user has chosen old version of normal view.

                List<PointF> pl = new List<PointF>();
                pl.Add(line.P1.PointF);
                pl.Add(line.P2.PointF);
                pn = graf.TransformPointFListPArr(pl, toPanel);
                if (toPanel)
                    epanel.Graphics.DrawLines(dpen, pn);
                else  //To bitmap
                    graf.GBitmap.DrawLines(dpen, pn);
            }
            else
            { //Case of new 3D drawing.
                PointXYZCList pxyzcl = new PointXYZCList();
                pxyzcl.Add(new PointXYZC(
                    line.P1.Xf, line.P1.Yf, line.P1.Zf, Color.Empty));
                pxyzcl.Add(new PointXYZC(
                    line.P2.Xf, line.P2.Yf, line.P2.Zf, Color.Empty));
                pn = graf.TransformPointXYZCListPArr(pxyzcl, toPanel);
                graf.GBitmap.DrawLines(dpen, pn);
            }
        } //End of DrawGeoLine3


        public static void Draw23DPolyline(SiGrafics graf, bool toPanel, SiGeoPolyline poly, bool drawVerteces)
        {
            // Nothing is drawn on the panel; all output goes to the bitmap.
            if (toPanel) return;
            PointXYZCList pxyzcl = new PointXYZCList();
            for (int i = 0; i < poly.NumVerts; i++)
            {
                // Every vertex gets the same height, poly.Z. Bulges are ignored, so bulged
                // segments are drawn as straight chords.
                pxyzcl.Add(new PointXYZC(poly.Point(i).Xf, poly.Point(i).Yf, (float)(poly.Z), Color.Empty));
            }
            if (poly.IsClosed) pxyzcl.Add(new PointXYZC(pxyzcl[0])); //Closing point.

            Point[] pn = graf.TransformPointXYZCListPArr(pxyzcl, toPanel);
            // Unlike DrawGeoPolyline, the colour is not passed through CheckBkColor, and the dash
            // style and highlight are not applied.
            graf.GBitmap.DrawLines(new Pen(poly.Color, (float)(poly.PixelWidth)), pn);
            // Each projected point, including the repeated closing point, gets a cyan cross 5 px
            // wide.
            if (drawVerteces)
            {
                Pen dp = new Pen(Color.Cyan);
                for (int i = 0; i < pn.Length; i++)
                {
                    graf.GBitmap.DrawLine(dp, pn[i].X - 2, pn[i].Y, pn[i].X + 2, pn[i].Y);
                    graf.GBitmap.DrawLine(dp, pn[i].X, pn[i].Y - 2, pn[i].X, pn[i].Y + 2);
                }
            }
        }

        /// <summary>
        ///Draws polyline.
        /// </summary>
        /// <param name="poly">SiGeoPolyline contains all parameters needed to draw.</param>
        public void DrawGeoPolyline(bool toPanel, SiGeoPolyline poly)
        {
            // Fewer than two vertices cannot form a segment, so nothing is drawn.
            if (poly.NumVerts < 2) return;
            Color col = CheckBkColor(poly.Color);
            Point[] pn = null;
            Pen dpen = new Pen(col, (float)(poly.PixelWidth));
            // PixelWidth is in screen pixels. When it is 0, PenWidth is taken as world units and
            // divided by the pixel size. Example: PenWidth 0.5 with PixelSizeX 0.1 gives a 5 px
            // pen.
            if (poly.PixelWidth == 0 && poly.PenWidth > 0)
                dpen = new Pen(col, (float)(poly.PenWidth / graf.PixelSizeX));
            dpen.DashStyle = poly.DashStyle;
            // Highlighting replaces any dash style with dots.
            if (poly.HighLight)
                dpen.DashStyle = DashStyle.Dot;

            if (graf.ViewNormal | toPanel)
            { //graf.ViewNormal == true when user has chosen old version of normal view.

                List<PointF> pl = new List<PointF>();

                int ni = poly.NumVerts;
                // A closed polyline asks for one more point and one more segment than it has
                // vertices.
                if (poly.IsClosed) ni += 1;

                // The tolerance is 10 screen pixels expressed in world units, so curves are split
                // more finely as the view zooms in.
                double max_distintion = 10.0 * Math.Max(graf.PixelSizeX, graf.PixelSizeY); // Maximum distance between polyline and his bulge's subdivisions

                for (int i = 0; i < ni; i++)
                {
                    pl.Add(new PointF(poly.Point(i).Xf, poly.Point(i).Yf));

                    if (!SiBase.IsEqual(poly.Bulge(i), 0, SiBase.MPrec))
                    {
                        SiSegment seg = new SiSegment(poly.Segment(i));

                        int ndivs = 0;
                        double hDiv = 0;
                        // A bulged segment is cut into ndivs equal steps, capped at 50. Shorter
                        // segments get none and are drawn as a chord. Example: pixel size 0.01
                        // gives a tolerance of 0.1; length 0.35 gives ndivs = (int)4.5 = 4, with
                        // points added at 0.0875, 0.175 and 0.2625.
                        if (seg.Length > max_distintion)
                        {
                            ndivs = Math.Min(50, (int)(seg.Length / max_distintion + 1));
                            hDiv = seg.Length / ndivs;
                        }

                        double h = 0;
                        for (int j = 1; j < ndivs; j++)
                        {
                            h = j * hDiv;
                            SiPoint tmpP = seg.PointAtDistance(h);
                            // Points that come back as NaN are left out rather than passed to
                            // GDI+.
                            if (!double.IsNaN(tmpP.X) && !double.IsNaN(tmpP.Y))
                                pl.Add(tmpP.PointF);
                        }
                    }
                }
                pn = graf.TransformPointFListPArr(pl, toPanel);
                if (toPanel)
                {
                    Graphics g = epanel.Graphics;
                    // A filled polyline is painted as a solid polygon in the checked colour, so
                    // pen width and dash style have no effect.
                    if(poly.Filled)
                        g.FillPolygon(new SolidBrush(col), pn);
                    else
                        g.DrawLines(dpen, pn);
                }
                else  //To bitmap
                {
                    if (poly.Filled)
                        graf.GBitmap.FillPolygon(new SolidBrush(col), pn);
                    else
                        graf.GBitmap.DrawLines(dpen, pn);
                }
            }
            else { //Case of 3D version.

                PointXYZCList pxyzcl = new PointXYZCList();
                for (int i = 0; i < poly.NumVerts; i++)
                {
                    pxyzcl.Add(new PointXYZC(poly.Point(i).Xf, poly.Point(i).Yf, (float)(poly.Z), Color.Empty));
                }
                if (poly.IsClosed) pxyzcl.Add(new PointXYZC(pxyzcl[0])); //Closing point.

                pn = graf.TransformPointXYZCListPArr(pxyzcl, toPanel);
                graf.GBitmap.DrawLines(dpen, pn);
            }
        } //End of DrawGeoPolyline

        /// <summary>
        /// Draws only a 5 px cross (±2 px) at each vertex, with no lines between vertices. The pen
        /// is always 1 px wide.
        /// </summary>
        public void DrawGeoVerteces(bool toPanel, SiGeoVertexList vl)
        {
            Color col = CheckBkColor(vl.Color);
            Point[] pn = null;
            if (graf.ViewNormal | toPanel)
            { //graf.ViewNormal == true when user has chosen old version of normal view.

                List<PointF> pl = new List<PointF>();

                for (int i = 0; i < vl.NumVerts; i++)
                {
                    pl.Add(new PointF(vl.Point(i).Xf, vl.Point(i).Yf));
                }
                pn = graf.TransformPointFListPArr(pl, toPanel);
            }
            else { //Case of 3D version.

                PointXYZCList pxyzcl = new PointXYZCList();
                for (int i = 0; i < vl.NumVerts; i++)
                {
                    pxyzcl.Add(new PointXYZC(vl.Point(i).Xf, vl.Point(i).Yf, (float)(vl.Z), Color.Empty));
                }

                pn = graf.TransformPointXYZCListPArr(pxyzcl, toPanel);
            }

            Pen pen = new Pen(col);
            if (toPanel)
            {
                Graphics g = epanel.Graphics;
                for (int i = 0; i < pn.Length; i++)
                {
                    g.DrawLine(pen, pn[i].X - 2, pn[i].Y, pn[i].X + 2, pn[i].Y);
                    g.DrawLine(pen, pn[i].X, pn[i].Y - 2, pn[i].X, pn[i].Y + 2);
                }
            }
            else  //To bitmap
            {
                for (int i = 0; i < pn.Length; i++)
                {
                    graf.GBitmap.DrawLine(pen, pn[i].X - 2, pn[i].Y, pn[i].X + 2, pn[i].Y);
                    graf.GBitmap.DrawLine(pen, pn[i].X, pn[i].Y - 2, pn[i].X, pn[i].Y + 2);
                }
            }
        }
        /// <summary>
        /// Draws string as text.
        /// </summary>
        public void DrawGeoString(bool toPanel, SiGeoText txt)
        {
            Color col = this.CheckBkColor(txt.Color);
            StringFormat strFormat = new StringFormat();
            PointF ptf = new PointF(txt.InsertionPoint.Xf, txt.InsertionPoint.Yf); // Punto di inserimento del testo nel mondo
            // The anchor is moved by a fraction of TextSize in world units, before it is
            // transformed to pixels. Right alignment moves it +0.2·TextSize; Left, or any other
            // value, moves it −0.2·TextSize.
            if (txt.HorJustified == SiGeoText.HorJustify.Centr)
            {
                strFormat.Alignment = StringAlignment.Center;
            }
            else if (txt.HorJustified == SiGeoText.HorJustify.Right)
            {
                ptf.X += (float)(txt.TextSize * 0.2);
                strFormat.Alignment = StringAlignment.Far;
            }
            else
            {
                ptf.X -= (float)(txt.TextSize * 0.2);
                strFormat.Alignment = StringAlignment.Near;
            }

            // World Y points up, so subtracting lowers the anchor. Bottom −0.49, Datum −0.20, Half
            // −0.12 and Height +0.20 times TextSize; any other value keeps the anchor and
            // StringFormat's default Near line alignment.
            if (txt.VerJustified == SiGeoText.VerJustify.Bottom)
            {
                ptf.Y -= (float)(txt.TextSize * 0.49);
                strFormat.LineAlignment = StringAlignment.Far;
            }
            else if (txt.VerJustified == SiGeoText.VerJustify.Datum)
            {
                ptf.Y -= (float)(txt.TextSize * 0.20);
                strFormat.LineAlignment = StringAlignment.Far;
            }
            else if (txt.VerJustified == SiGeoText.VerJustify.Half)
            {
                ptf.Y -= (float)(txt.TextSize * 0.12);
                strFormat.LineAlignment = StringAlignment.Center;
            }
            else if (txt.VerJustified == SiGeoText.VerJustify.Height)
            {
                ptf.Y += (float)(txt.TextSize * 0.2);
                strFormat.LineAlignment = StringAlignment.Near;
            }
			//Consider width of line.
			int width = txt.PixelWidth;
			// The font size is PixelWidth if set; otherwise TextSize converted to pixels. Example:
			// TextSize 2.5 with PixelSizeY 0.1 gives 25. Sizes under one pixel truncate to 0, and
			// such text is not drawn.
			if (txt.PixelWidth == 0)
			    width = (int)(txt.TextSize / graf.PixelSizeY);
			if (width == 0)
				return;
			Font font = null;
			// Highlighted text is drawn struck through instead of with a changed pen.
			if (txt.HighLight)
				font = new Font("Arial", (float)width, FontStyle.Strikeout);
			else
				font = new Font("Arial", (float)width, FontStyle.Regular);
			SolidBrush brush = new SolidBrush(col);
			Point pt;
			Graphics g;
			// The panel and bitmap paths map the anchor to pixels in different ways; the panel
			// path flips Y against PanelHeight.
			if (toPanel)
			{
				pt = new Point((int)ptf.X, graf.PanelHeight - (int)ptf.Y);
				g = epanel.Graphics;
			}
			else
			{
				pt = graf.BitmapPoint(ptf);
				g = graf.GBitmap;
			}
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
			//Rotate string.
			double sr = Math.Sin(txt.Rotation);
			double cr = Math.Cos(txt.Rotation);
			int xr = (int)(pt.X * cr - pt.Y * sr);
			int yr = (int)(pt.X * sr + pt.Y * cr);
			g.RotateTransform((float)(-(txt.Rotation * 180.0 / Math.PI)));
			g.DrawString(txt.Text, font, brush, xr, yr, strFormat);
			// Applying the opposite angle brings the shared Graphics back to its earlier
			// orientation for the drawing calls that follow.
			g.RotateTransform((float)((txt.Rotation * 180.0 / Math.PI)));
			font.Dispose();
			brush.Dispose();
        }
		public void DrawGeoDimension(bool toPanel, SiGeoDimension dm)
		{
			// Works on a clone, so changing colour, layer and dash here never alters the stored
			// dimension.
			SiGeoDimension dimension = (SiGeoDimension)dm.Clone();
			dimension.Line.Color = dm.Color;
			dimension.Line.Layer = dm.Layer;
			dimension.Line.DashStyle = dm.DashStyle;
			SiGeoObjectList dmList = new SiGeoObjectList();
			dmList.Add(dimension.Line.Clone());
			dmList.Add(dimension.Text.Clone());
			SiGeoObjectList arrList = dimension.Arrow.ObjLists.Clone();
			// Both arrowheads come from one template at the origin. Each is rotated, scaled about
			// the origin and only then moved to its end point; moving first would scale the offset
			// too. The P1 arrow uses the angle from P2 to P1, and the P2 arrow the reverse.
			arrList.Rotate(new SiPoint(0, 0), dimension.Line.P2.AngleTo(dimension.Line.P1));
			arrList.Scale(new SiPoint(0,0), dimension.ArrowFact);
			arrList.Move(dimension.Line.P1.X, dimension.Line.P1.Y);
			arrList.SetColor(dm.Color);
			arrList.SetLayer(dm.Layer);
			dmList.AddRange(arrList);
			arrList = dimension.Arrow.ObjLists.Clone();
			arrList.Rotate(new SiPoint(0, 0), dimension.Line.P1.AngleTo(dimension.Line.P2));
			arrList.Scale(new SiPoint(0,0), dimension.ArrowFact);
			arrList.Move(dimension.Line.P2.X, dimension.Line.P2.Y);
			arrList.SetColor(dm.Color);
			arrList.SetLayer(dm.Layer);
			dmList.AddRange(arrList);
			dmList.SetHighLight(dm.HighLight);
			// The pieces go back through DrawObjects, so layer checks, colour mapping and the view
			// rule apply again; the text part is drawn only in normal view.
			DrawObjects(toPanel, dmList);
        }
        /// <summary>
        /// Draws circle.
        /// </summary>
        /// <param name="circ">SiGeoCircle contains all parameters needed to draw.</param>
        public void DrawGeoCircle(bool toPanel, SiGeoCircle circ)
        {
            Color col = CheckBkColor(circ.Color);
            Pen dpen = new Pen(col, (float)(circ.PixelWidth));
            dpen.DashStyle = circ.DashStyle;
            if (circ.HighLight)
                dpen.DashStyle = DashStyle.Dot;
            // On the panel the ellipse box is built from the transformed centre with width and
            // height 2·Radius. For the bitmap, the work is left to graf.DrawCircle.
            if (toPanel)
            {
                Graphics g = epanel.Graphics;
                int w = (int)(2 * circ.Radius);
                int h = w;
                List<PointF> plf = new List<PointF>();
                plf.Add(circ.Center.PointF);
                Point[] pt = graf.TransformPointFListPArr(plf, toPanel);
                Rectangle dr = new Rectangle(pt[0].X - w / 2, pt[0].Y - h / 2, w, h);
                g.DrawEllipse(dpen, dr);
            }
            else //To bitmap
            {
                graf.DrawCircle(dpen, false, circ.Center.PointF, (float)(circ.Radius));
            }
        } //End of DrawGeoCircle

        /// <summary>
        /// Draws arc from start angle to end angle of plane.
        /// </summary>
        /// <param name="arc">SiGeoArc contains all parameters, which are needed to draw.</param>
        public void DrawGeoArc(bool toPanel, SiGeoArc arc)
        {
            Color col = CheckBkColor(arc.Color);
            Pen dpen = new Pen(col, (float)(arc.PixelWidth));
            dpen.DashStyle = arc.DashStyle;
            if (arc.HighLight)
                dpen.DashStyle = DashStyle.Dot;
            if (toPanel)
            {
                Graphics g = epanel.Graphics;
                int w = (int)(2 * arc.Radius);
                int h = w;
                List<PointF> plf = new List<PointF>();
                plf.Add(arc.Center.PointF);
                Point[] pt = graf.TransformPointFListPArr(plf, toPanel);
                Rectangle dr = new Rectangle(pt[0].X - w / 2, pt[0].Y - h / 2, w, h);
                // World angles run counter-clockwise in radians, while GDI+ uses degrees clockwise
                // on a Y-down screen. Starting at −(Start+Sweep) and sweeping the same amount
                // traces the same arc. Example: start 0 and sweep π/2 give −90° and 90°, the
                // upper-right quarter.
                float startAngle = (float)-((arc.StartAngle + arc.SweepAngle) * 180.0 / Math.PI);
                float sweepAngle = (float)(arc.SweepAngle * 180.0 / Math.PI);
                g.DrawArc(dpen, dr, startAngle, sweepAngle);
            }
            else //To bitmap
            {
                // The bitmap path passes the angles unchanged, in radians, to graf.DrawArc.
                graf.DrawArc(dpen, toPanel, arc.Center.PointF, (float)(arc.Radius), (float)(arc.StartAngle), (float)(arc.SweepAngle));
            }
        } //End of DrawGeoArc
        public void DrawGeoInsert(bool toPanel, SiGeoInsert ins, SiBlockList blockList)
        {
            // The block is cloned so that rotating, scaling and moving never change the shared
            // block definition.
            SiBlock b = blockList.GetBlock(ins.BlockName).Clone();
            // Rotate and scale act about the origin, where the block is defined, and the move to
            // the insertion point comes last so the offset is not scaled.
            b.ObjLists.Rotate(new SiPoint(0, 0), ins.Rotation);
            b.ObjLists.Scale(new SiPoint(0, 0), ins.Factor);
            b.ObjLists.Move(ins.InsertionPoint.X, ins.InsertionPoint.Y);
            DrawObjects(toPanel, b.ObjLists);
        }
        //Checks if color is the same as background color.
        //This helps to avoid invisible geometry.
        private Color CheckBkColor(Color col)
        {
            if (Math.Abs(col.R - backColorPanel.R) < 20 &&
                Math.Abs(col.G - backColorPanel.G) < 20 &&
                Math.Abs(col.B - backColorPanel.B) < 20)
            {
                return Color.FromArgb(255 - col.R, 255 - col.G, 255 - col.B);
            }
            else
            {
                return col;
            }
        }

        /// <summary>
        /// Method defines the color by given color in acad.
        /// </summary>
        /// <param name="obj">GeoObject with set colorAcad.</param>
        private void ColorByAcadColor(SiGeoObject obj)
        {
            // A value of 0 keeps whatever Color the object already has.
            if (obj.ColorAcad == 0)  //Acad color value = 0 means no standard color.
                return;
            // Numbers inside the carr table take priority. The fixed cases below apply only to
            // numbers past the table's end; any other number leaves the colour unchanged.
            if (obj.ColorAcad < carr.Length)
            {
                obj.Color = carr[obj.ColorAcad];
            }
            else if (obj.ColorAcad == 30) obj.Color = Color.Orange;
            else if (obj.ColorAcad == 40) obj.Color = Color.Goldenrod;
            else if (obj.ColorAcad == 16) obj.Color = Color.DarkRed;
            else if (obj.ColorAcad == 96) obj.Color = Color.DarkGreen;
            else if (obj.ColorAcad == 176) obj.Color = Color.DarkBlue;
        }

	}
}
