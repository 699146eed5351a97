/*
 * Maps world coordinates onto a Windows Forms panel through a frame center and per-axis pixel
 * sizes. Drawing goes into an off-screen bitmap that is xExtend and yExtend pixels larger than the
 * visible area on each side, and the paint handler copies the visible window of that bitmap to the
 * panel. Mouse drags first only shift that window through bitmapOffset and the frame center, so
 * the host can redraw later. Point clouds are plotted flat or through a two-angle perspective, and
 * a history list stores and restores whole view states. ReInit must run before the history is
 * built and again after every resize.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using SiReferences;

namespace SiGraphic
{
    /// <summary>Class to manage and show the graphical Elements on panel and a bitmap in the memory.
    ///     Parameters: <para>randl, randu, randr, rano: number of pixels between the panel borders and the frame.</para>
    ///     <para>The center of the frame is always the center of the panel (exept a panning action)</para>
    ///     <para>On panel: the center is not in the center, because for dimensions the round panel is better.</para>
    /// </summary>
    public class SiGrafics
    {
        /// <summary>
        /// Snapshot of every field that defines a view: frame center, pixel sizes, the normal/3D
        /// switch and the 3D projection values. Its defaults equal those of SiGrafics, but
        /// ZoomPrevItemList.Set overwrites all of them from the parent, so the defaults only matter
        /// for an item built elsewhere.
        /// </summary>
        public class ZoomPrevItem
        {
            public double frameCenX = 0;
            public double frameCenY = 0;
            public double pixelSizeX = 0;
            public double pixelSizeY = 0;
            public bool viewNormal = true;
            public PointF rotateXY = new PointF(0f, 0f);
            public float z3d = -12;
            public float frame3dDist = 20;
            public float win3dY = 0;
            public float win3dX = 0.1f;

            public ZoomPrevItem()
            { }
        }

        /// <summary>
        /// History of view snapshots with a cursor listIx pointing at the entry that matches the
        /// current view. Set writes at the position after the cursor; Restore moves the cursor one
        /// step back or forward and copies that entry into the parent. The constructor stores the
        /// parent's current view as entry 0, so the parent's frame center and pixel sizes must
        /// already be valid when it is built.
        /// </summary>
        public class ZoomPrevItemList : List<ZoomPrevItem>
        {
            SiGrafics parent;
            /// <summary>
            /// Starts at -1 so that the first Set, run by the constructor, lands on index 0.
            /// </summary>
            int listIx = -1;

            public ZoomPrevItemList(SiGrafics par)
            {
                parent = par;
                Set();
            }
            public void Set()
            {
                ZoomPrevItem newItem = new ZoomPrevItem();
                newItem.viewNormal = parent.viewNormal;
                newItem.frameCenX = parent.frameCenX;
                newItem.frameCenY = parent.frameCenY;
                newItem.pixelSizeX = parent.pixelSizeX;
                newItem.pixelSizeY = parent.pixelSizeY;
                newItem.rotateXY = new PointF(parent.rotateXY.X, parent.rotateXY.Y);
                newItem.z3d = parent.z3d;
                newItem.frame3dDist = parent.frame3dDist;
                newItem.win3dY = parent.win3dY;
                newItem.win3dX = parent.win3dX;

                // Advance the cursor and clamp it to 0..Count, so it equals Count only when
                // appending. Later entries are kept, not removed: with three entries and the
                // cursor moved back to 0 by two Restore(true) calls, Set overwrites index 1 while
                // index 2 stays reachable through Restore(false).
                listIx++;
                listIx = Math.Max(Math.Min(listIx, Count), 0);
                if (listIx < Count)
                    this[listIx] = newItem;
                else
                    this.Add(newItem);
            }
            /// <summary>
            /// Moves one step back (prev true) or forward and copies that snapshot into the parent;
            /// when no step is possible it returns false and changes nothing. After copying, the
            /// result tells whether another step in the same direction is left: with three entries
            /// and the cursor at 2, Restore(true) moves to 1 and returns true, and a second call
            /// moves to 0, still applies that entry, and returns false.
            /// </summary>
            public bool Restore(bool prev)
            {
                if (Count == 0) return false;
                if (prev)
                {
                    if (listIx <= 0) return false;
                    listIx--;
                }
                else
                {
                    // A forward step needs an entry after the cursor: with Count 3 the cursor must
                    // be at most 1.
                    if (listIx > Count - 2) return false;
                    listIx++;
                }
                listIx = Math.Max(Math.Min(listIx, Count - 1), 0);
                ZoomPrevItem item = this[listIx];
                parent.viewNormal = item.viewNormal;
                parent.frameCenX = item.frameCenX;
                parent.frameCenY = item.frameCenY;
                parent.pixelSizeX = item.pixelSizeX;
                parent.pixelSizeY = item.pixelSizeY;
                parent.rotateXY = new PointF(item.rotateXY.X, item.rotateXY.Y);
                parent.z3d = item.z3d;
                parent.frame3dDist = item.frame3dDist;
                parent.win3dY = item.win3dY;
                parent.win3dX = item.win3dX;
                if (prev)
                {
                    if (listIx == 0) return false;
                }
                else
                {
                    if (listIx == Count - 1) return false;
                }
                return true;
            }
        }

        private int panelWidth;
        private int panelHeight;
        /// <summary>
        /// Width and height of the drawing area: the panel size minus randl/randr and rando/randu
        /// when excludeRand is set, otherwise the full panel. The pixel-size fit, the bitmap size
        /// and the panel window of the bitmap all derive from these.
        /// </summary>
        private int widthEff;
        private int heightEff;
        /// <summary>
        /// Panel pixel where the world point (frameCenX, frameCenY) appears; it is the middle of
        /// the drawing area, offset by randl and rando when excludeRand is set.
        /// </summary>
        private double panelCenterX;
        private double panelCenterY;
        /// <summary>
        /// Off-screen image of widthEff + 2*xExtend by heightEff + 2*yExtend pixels; the panel
        /// shows its middle window shifted by bitmapOffset. ReInit replaces it, and DiluteList and
        /// Perspektive write pixels into it directly with SetPixel.
        /// </summary>
        private Bitmap bitmap;
        /// <summary>
        /// Bitmap pixel where the frame center appears. For one world x, BitmapValueX and
        /// PanelValueX therefore differ by xExtend - randl with excludeRand (xExtend without it);
        /// with xExtend 548 and randl 50 that is 498 pixels, which is exactly the
        /// source-to-destination shift BitmapToPanel uses when nothing is panned.
        /// </summary>
        private double bitmapCenterX;
        private double bitmapCenterY;
        /// <summary>
        /// Pixels panned since the last BitmapReset. Pan keeps each component within ±xExtend /
        /// ±yExtend so the shifted window never leaves the bitmap, and BitmapToPanel subtracts it
        /// from the window origin.
        /// </summary>
        private System.Drawing.Point bitmapOffset;
        /// <summary>
        /// Extra bitmap margin in pixels on each side, widthEff*extendFactor rounded. It is both
        /// the pan range available before a redraw and the border Perspektive leaves out when
        /// onlyPanel is set.
        /// </summary>
        private int xExtend;
        private int yExtend;
        /// <summary>
        /// Bitmap Graphics made by ReInit; gPanel is whatever Graphics BitmapToPanel stored last,
        /// and every toPanel drawing call uses it.
        /// </summary>
        private Graphics gBitmap;
        private Graphics gPanel;

        private PointXYZCList orgPliste;

        private int randl; // the distance of the frame edge left and right from its panel edge
        private int randr;
        private int rando;
        private int randu;
        /// <summary>
        /// When true the margins are left out of the effective area, out of the pixel-size fit and
        /// out of the panel rectangle the bitmap is copied into.
        /// </summary>
        private Boolean excludeRand;

        /// <summary>
        /// Background used by BitmapReset; ReInit overwrites it with the panel's BackColor, so a
        /// value set before ReInit is lost. GraficAxes compares pen and text colors against it.
        /// </summary>
        private Color panelColor = Color.Empty;

        /// <summary>
        /// frameCenX/Y is the world point at the middle of the drawing area; pixelSizeX/Y are world
        /// units per pixel. PanelValueY subtracts because panel y grows downward while world y
        /// grows upward.
        /// </summary>
        double frameCenX;
        double frameCenY;
        double pixelSizeX;
        double pixelSizeY;
        /// <summary>
        /// Bitmap margin as a share of the effective size, read only by ReInit, so a change takes
        /// effect at the next ReInit. With 0.75 the bitmap is 1 + 2 × 0.75 = 2.5 times the
        /// effective size per axis.
        /// </summary>
        double extendFactor = 0.75;
        /// <summary>
        /// OffX/OffY/DX/DY: world rectangle (lower-left corner and size) that ReInit and Extension
        /// fit into the effective area.
        /// </summary>
        private float OffX; // frame for the object
        private float OffY;
        private float DX;
        private float DY;
        /// <summary>
        /// Forces the same pixel size on both axes in ReInit, Extension and both Scale methods.
        /// </summary>
        private Boolean xToYConst;

        /// <summary>
        /// Set by MouseMove when Pan refuses a move at the bitmap margin; MouseUp reads and clears
        /// it.
        /// </summary>
        private Boolean panBorder;
        /// <summary>
        /// false switches point plotting to Perspektive, disables the coordinate tooltip, skips the
        /// axes and enables rotation by mouse.
        /// </summary>
        private Boolean viewNormal = true; // view 3d or normal
        /// <summary>
        /// rotateXY holds the X and Y values the projection turns around; z3d is the view point
        /// depth and frame3dDist its distance to the frame plane, so the turns pivot at depth z3d +
        /// frame3dDist, which is 8 with the defaults -12 and 20. win3dY and win3dX are the two turn
        /// angles in radians.
        /// </summary>
        private PointF rotateXY = new PointF(0f, 0f);
        private float z3d = -12;
        private float frame3dDist = 20;
        private float win3dY;
        private float win3dX = 0.1f;

        /// <summary> Getter: The size of the panel for drawing.
        /// </summary>
        public int PanelWidth
        {
            get { return panelWidth; }
            set { panelWidth = value; }
        }
        /// <summary> Getter: The size of the panel for drawing.
        /// </summary>
        public int PanelHeight
        {
            get { return panelHeight; }
            set { panelHeight = value; }
        }
        /// <summary> Getter : Size of the bitmap for drawing.
        /// </summary>
        public Size BitmapSize
        {
            get { return new Size(bitmap.Width, bitmap.Height); }
        }
        /// <summary>Setter/Getter: The background color for the panel and bitmap for drawing.
        /// <para>For setting: Call the constructor or the init, or the sigrafics.ReInit()</para>
        /// </summary>
        public Color PanelColor
        {
            get { return panelColor; }
            set { panelColor = value; }
        }
        /// <summary>Getter/Setter: The panel graphics element.
        /// </summary>
        public Graphics GPanel
        {
            // Replaced on every BitmapToPanel call by the paint event's Graphics.
            get { return gPanel; }
            set { gPanel = value; }
        }
        /// <summary> Getter/Setter: The bitmap graphics element.
        /// </summary>
        public Graphics GBitmap
        {
            get { return gBitmap; }
            set { gBitmap = value; }
        }
        /// <summary>Getter/setter: The center of the frame considering also the panning. 
        /// <para>Actualize for zooming and panning</para>
        /// </summary>
        public PointF FrameCen
        {
            // The getter narrows both double values to float.
            get { return new PointF((float)frameCenX, (float)frameCenY); }
            set { frameCenX = value.X; frameCenY = value.Y; }
        }
        /// <summary>Getter/setter: the center of viewpoint in x, considering the zooming factor an panning.
        /// <para>This is the center of the frame</para>
        /// </summary>
        public double FrameCenX
        {
            get { return frameCenX; }
            set { frameCenX = value; }
        }
        /// <summary>Getter/setter: the center of viewpoint in y, considering the zooming factor an panning.
        /// </summary>
        public double FrameCenY
        {
            get { return frameCenY; }
            set { frameCenY = value; }
        }
        /// <summary>Getter : the pixel size of the panel (real world)
        /// </summary>
        public double PixelSizeX
        {
            get { return pixelSizeX; }
            set { pixelSizeX = value; }
        }
        /// <summary>Getter : the pixel size of the panel (real world)
        /// </summary>
        public double PixelSizeY
        {
            get { return pixelSizeY; }
            set { pixelSizeY = value; }
        }
        ///<summary>Getter/Setter : the list of points to be shown.
        ///</summary>
        public PointXYZCList OrgPliste
        {
            get { return orgPliste; }
            set { orgPliste = value; }
        }
        /// <summary>Setter/Getter: The portion of panel in every direction as an extension of the showing area.
        /// <para>A value of 0.5 enlibretaches the showing area with 50% of the panel width and height</para>
        /// </summary>
        public double ExtendFactor
        {
            get { return extendFactor; }
            set { extendFactor = value; }
        }
        /// <summary>Getter/Setter: Distance from panel left edge to the frame left edge in pixel.
        /// <para>Actualize for resizing.</para>
        /// </summary>
        public int Randl
        {
            // Margins are read by ReInit and by the axes on every paint; widthEff and the centers
            // only follow a change after ReInit.
            get { return randl; }
            set { randl = value; }
        }
        /// <summary>Getter/Setter: Distance from panel right edge to the frame right edge in pixel.
        /// <para>Actualize for resizing.</para>
        /// </summary>
        public int Randr
        {
            get { return randr; }
            set { randr = value; }
        }
        /// <summary>Getter/Setter: Distance from panel bottom to the frame bottom edge in pixel.
        /// <para>Actualize for resizing.</para>
        /// </summary>
        public int Rando
        {
            get { return rando; }
            set { rando = value; }
        }
        /// <summary>Getter/Setter: Distance from panel top to the frame top edge in pixel.
        /// <para>Actualize for resizing.</para>
        /// </summary>
        public int Randu
        {
            get { return randu; }
            set { randu = value; }
        }
        /// <summary>Getter/setter : Shown in the projection (true), or 3d rotated with viewpoint (false).
        /// </summary>
        public bool ViewNormal
        {
            get { return viewNormal; }
            set { viewNormal = value; }
        }
        /// <summary>Getter/setter: Vertical viewpoint angle [rad] for 3d.
        /// <para>Actualize for 3d view.</para>
        /// </summary>
        public float Win3dY
        {
            // Angle in radians of the turn in the X–Z plane around the vertical axis at x =
            // rotateXY.X; horizontal mouse drags change it.
            get { return win3dY; }
            set { win3dY = value; }
        }
        /// <summary>Getter/setter: Horizontal rotation center for 3d in world coordinates.
        /// <para>Actualize for 3d view.</para>
        /// </summary>
        public float Win3dX
        {
            // Angle in radians of the second turn, in the plane of Y and depth around y =
            // rotateXY.Y; vertical mouse drags change it. Default 0.1.
            get { return win3dX; }
            set { win3dX = value; }
        }
        /// <summary>Getter/setter: Rotation center coordinates in world coordinates in 3d view.
        /// <para>Actualize for 3d view.</para>
        /// </summary>
        public PointF RotateXY
        {
            get { return rotateXY; }
            set { rotateXY = value; }
        }
        /// <summary>Getter/setter: Z depth in 3d view.
        /// <para>Actualize for 3d view.</para>
        /// </summary>
        public float Z3d
        {
            // Points whose turned depth is below this value are not drawn, and the perspective
            // factor is frame3dDist / (depth - z3d).
            get { return z3d; }
            set { z3d = value; }
        }
        /// <summary>Getter/setter:Distance frame and viewpoint in z in 3d view
        /// </summary>
        public float Frame3dDist
        {
            get { return frame3dDist; }
            set { frame3dDist = value; }
        }

        /// <summary>
        /// Result of MouseMove telling the host whether a pan or a rotation happened and a redraw
        /// is due.
        /// </summary>
        public enum MouseMoveAction
        {
            None = 0, Pan = 1, Rotate = 2,
            PanDone = Pan, RotationDone = Rotate
        }
        private Boolean mouseIsDown;
        /// <summary>
        /// Panel position of the tooltip; a negative component makes TooltipShowCoordinates choose
        /// a spot near the lower-right corner of the frame on its next call.
        /// </summary>
        private System.Drawing.Point toolTipPoint = new System.Drawing.Point(-1, -1);
        public float ToolTipConversionX = 1f;
        public float ToolTipConversionY = 1f;
        private ToolTip ToolTip;
        /// <summary>
        /// Last pixel shown by the tooltip, so repeated events at the same pixel do nothing.
        /// </summary>
        private Point lastToolTipMousePosition = new Point(-1, -1);
        private Boolean panned;
        private Boolean rotated;
        /// <summary>
        /// lastMousePosition is the previous handled move and the base of the per-move delta, with
        /// -1 meaning no position yet; lastMouseDownPosition is the drag start, used for the
        /// deltapixel threshold.
        /// </summary>
        private Point lastMousePosition = new Point(-1, -1);
        private Point lastMouseDownPosition = new Point(-1, -1);
        /// <summary>
        /// Compared with MouseEventArgs.Button by equality, so a move with two buttons held matches
        /// none of them.
        /// </summary>
        private System.Windows.Forms.MouseButtons mouseButtonPan1 = System.Windows.Forms.MouseButtons.Left;
        private System.Windows.Forms.MouseButtons mouseButtonPan2 = System.Windows.Forms.MouseButtons.Middle;
        private System.Windows.Forms.MouseButtons mouseButtonRotate = System.Windows.Forms.MouseButtons.Right;

        /// <summary>Getter/Setter of Panned: Is true, if an pan action since the last mouse down took place.
        /// </summary>
        public Boolean Panned
        {
            get { return panned; }
            set { panned = value; }
        }
        /// <summary>Getter/Setter of Rotated: Is true, if an rotate action since the last mouse down took place.
        /// </summary>
        public Boolean Rotated
        {
            get { return rotated; }
            set { rotated = value; }
        }
        /// <summary>Getter/Setter mouse pointer position for panning and rotation.
        /// </summary>
        public Point LastMousePosition
        {
            get { return lastMousePosition; }
            set { lastMousePosition = value; }
        }
        /// <summary>Getter/Setter mouse pointer position at last mouse down event.
        /// </summary>
        public Point LastMouseDownPosition
        {
            get { return lastMouseDownPosition; }
            set { lastMouseDownPosition = value; }
        }
        /// <summary>Getter/Setter Mouse button 1 for panning (general, no the selectable button).
        /// </summary>
        public MouseButtons MouseButtonPan1
        {
            get { return mouseButtonPan1; }
            set { mouseButtonPan1 = value; }
        }
        /// <summary>Getter/Setter Mouse button 2 for panning (general, no the selectable button).
        /// </summary>
        public MouseButtons MouseButtonPan2
        {
            get { return mouseButtonPan2; }
            set { mouseButtonPan2 = value; }
        }
        /// <summary>Getter/Setter Mouse button for rotation (general, no the selectable button).
        /// </summary>
        public MouseButtons MouseButtonRotate
        {
            get { return mouseButtonRotate; }
            set { mouseButtonRotate = value; }
        }
        /// <summary>
        /// Created on demand by SetXAxis, SetYAxis or SetAxis; while null no axes are drawn and the
        /// tooltip shows plain world values.
        /// </summary>
        GraficAxes axes;
        /// <summary>Getter/Setter of the grafic axes.
        /// </summary>
        public GraficAxes Axes
        {
            get { return axes; }
            set { axes = value; }
        }
        /// <summary>Setter/getter: The bitmap and panel graphics elements with their sizes, that is needed to show these.
        /// <para>The panel is the variable for the "paint" action and to be shown. 
        /// <para>The bimap is drawn in every case, while pan, rotate, zoom points.
        /// <para>The color for the background panel and bitmap is definable.
        /// <para>The size of the panel and the bitmap are separate.</para>
        /// <para>Panel in randl, randr, rando, and randu is the area, not used for drawing.</para>
        /// <para>excludeRand=true: this area is removed for the zooming frame and the clearing functions.</para>
        /// <para>excludeRand=false: is used for all.</para>
        /// ViewTransform is either normal drawing or 3d voting.
        /// <para>∗Default results from the orginal plot window of a design program and can be changed with the according setter.</para>
        /// </summary>
        /// <param name="excludeRand">Clearing and Zooming frame are restrained from randl, randr, rando, and randu.</param>
        /// <param name="box">The panel, where the elements are drawn.</param>
        /// <param name="randl">Distance between panel left edge and the frame left edge.</param>
        /// <param name="randr">Distance between panel right edge and the frame right edge.</param>
        /// <param name="rando">Distance between panel top edge and the frame top edge.</param>
        /// <param name="randu">Distance between panel bottom edge and the frame bottom edge.</param>
        /// <param name="OffX">The coordinate of the left bottom frame corner for showing the total area including the margins.</param>
        /// <param name="OffY">The coordinate of the left bottom frame corner for showing the total area including the margins.</param>
        /// <param name="DX">The width of the frame for showing the total area including the margins.</param>
        /// <param name="DY">The height of the frame for showing the total area including the margins.</param>
        /// <param name="xToYConst">The pixelsize for horizontal and vertical is forced to preserve the ratio. The bigger one is chosen if neccessary.</param>
        /// <param name="pliste">The point list of the graphic. Null: In this case it has to be set circumstantial.</param>
        /// <param name="toolTip">The toolTip that is shown while mouse movements. Can ne null.</param>
        public SiGrafics(Panel box, int randl, int randr, int rando, int randu, Boolean excludeRand, float OffX, float OffY, float DX, float DY, bool xToYConst, PointXYZCList pliste, ToolTip toolTip)
        {
            ///<include file='xmldoc.xml' path='SiGraphic/SiGrafics/*' />
            this.randl = randl;
            // Fields used by ReInit are set first; a null point list is replaced by an empty one
            // so PointGraphics has a list to test.
            this.randr = randr;
            this.rando = rando;
            this.randu = randu;
            this.excludeRand = excludeRand;
            this.OffX = OffX;
            this.OffY = OffY;
            this.DX = DX;
            this.DY = DY;
            this.xToYConst = xToYConst;
            orgPliste = pliste;
            if (orgPliste == null) orgPliste = new PointXYZCList();
            ToolTip = toolTip;

            // ReInit must come before the history, because the first history entry copies the
            // frame center and pixel sizes that ReInit computes.
            ReInit(box);
            zoomPreviousList = new ZoomPrevItemList(this);
        }
        /// <summary>
        /// Init for resizings, when the panel size or frame size has changed.
        /// </summary>
        /// <param name="panel">The panel for the drawing</param>
        public void ReInit(Panel panel)
        {
            ///<include file='xmldoc.xml' path='SiGraphic/ReInit/*' />
            panelWidth = panel.Width;
            // Example: an 800×600 panel with randl 50, randr 20, rando 10, randu 40 and
            // excludeRand gives widthEff 730, heightEff 550 and a panel center at (415, 285).
            panelHeight = panel.Height;
            panelColor = panel.BackColor;
            if (excludeRand)
            {
                widthEff = panelWidth - randl - randr;
                heightEff = panelHeight - rando - randu;
                panelCenterX = randl + widthEff / 2.0;
                panelCenterY = rando + heightEff / 2.0;
            }
            else
            {
                widthEff = panelWidth;
                heightEff = panelHeight;
                panelCenterX = widthEff / 2.0;
                panelCenterY = heightEff / 2.0;
            }
            // Rounded to the nearest pixel: 730 × 0.75 = 547.5 gives xExtend 548, and 550 × 0.75 =
            // 412.5 gives yExtend 413.
            this.xExtend = (int)(widthEff * extendFactor + 0.5);
            this.yExtend = (int)(heightEff * extendFactor + 0.5);
            // Puts the view back on the middle of the world rectangle, discarding any earlier pan
            // or zoom.
            frameCenX = OffX + DX / 2.0;
            frameCenY = OffY + DY / 2.0;

            // With one shared size the larger ratio wins so the whole rectangle fits: DX 10 and DY
            // 3 on 730×550 give max(0.0137, 0.0055) = 0.0137 for both axes, leaving free space
            // above and below.
            if (xToYConst)
            {
                double s = Math.Max(DX / widthEff, DY / heightEff);
                SetPixelSize(s, s);
            }
            else
                SetPixelSize(DX / widthEff, DY / heightEff);

            // At least 2×2 so the Bitmap never gets a zero size; with the example sizes it is 730
            // + 1096 = 1826 by 550 + 826 = 1376 pixels.
            int bitmapWidth = Math.Max(2, widthEff + 2 * xExtend);
            int bitmapHeight = Math.Max(2, heightEff + 2 * yExtend);
            if (gBitmap != null) gBitmap.Dispose();
            if (bitmap != null) bitmap.Dispose();
            bitmap = new Bitmap(bitmapWidth, bitmapHeight);
            // A new bitmap starts unpanned, and its Graphics replaces the one used by all bitmap
            // drawing.
            bitmapOffset.X = 0;
            bitmapOffset.Y = 0;
            bitmapCenterX = bitmap.Width / 2.0;
            bitmapCenterY = bitmap.Height / 2.0;
            gBitmap = Graphics.FromImage(bitmap);
        }
        /// <summary>
        /// Initialises the variables for the 3d view projection.
        /// </summary>
        /// <param name="rotXY">The view about the normal axis of the viewpoint.</param>
        /// <param name="z3"> The depth of the frame to viewpoint in 3d.</param>
        /// <param name="frame3dDis">The distance of the frame to the viewpoint; viewpoint and frame are pointing normal to each other.</param>
        /// <param name="win3X">The angle the viewpoint z axis (to the center of the frame) over the horizontal.</param>
        /// <param name="win3Y">The angle the viewpoint z axis (to the center of the frame) over the vertical.</param>
        public void Init3dVariables(PointF rotXY, float z3, float frame3dDis, float win3X, float win3Y)
        {
            ///<include file='xmldoc.xml' path='SiGraphic/Init3dVariables/*' />
            rotateXY = rotXY;
            // Values are stored as given and used by the next projection; nothing goes into the
            // history.
            z3d = z3;
            frame3dDist = frame3dDis;
            win3dX = win3X;
            win3dY = win3Y;
        }
        /// <summary>
        /// Clears the offsets after taking over into bitmap to the new bitmap.
        /// </summary>
        /// <returns></returns>
        public Boolean BitmapReset()
        {
            ///<include file='xmldoc.xml' path='SiGraphic/BitmapReset/*' />
            bitmapOffset.X = 0;
            bitmapOffset.Y = 0;
            try
            {
                gBitmap.Clear(panelColor);
            }
            catch (Exception) { return false; }
            return true;
        }
        /// <summary>
        /// Setter: The pixesize in world coordinates for panning, zooming, generally.
        /// </summary>
        /// <param name="x">Pixel size horizontal.</param>
        /// <param name="y">Pixel size vertical.</param>
        public void SetPixelSize(double x, double y)
        {
            // Both values are stored as given; the xToYConst rule is applied by the callers, not
            // here.
            pixelSizeX = x;
            pixelSizeY = y;
        }
        /// <summary>
        /// Shows the content of the bitmap calculated with "ZeichneDia" to the panel.
        /// </summary>
        /// <param name="e">The Paint event on the panel received by the "OnPaint" method of the application.</param>
        public void BitmapToPanel(PaintEventArgs e)
        {
            // The destination is the effective area, starting at (randl, rando) when the margins
            // are excluded.
            Rectangle panelRect = new Rectangle();
            if (excludeRand)
                panelRect = new Rectangle(this.randl, this.rando, widthEff, heightEff);
            else
                panelRect = new Rectangle(0, 0, widthEff, heightEff);
            // Source window: the bitmap middle moved against the pan offset and clamped inside the
            // bitmap. With xExtend 548 and a drag of 20 pixels to the right, left becomes 528, so
            // the picture already drawn follows the mouse before any redraw; the upper bound for
            // the example bitmap is 1826 - 730 - 1 = 1095.
            int left = Math.Min(Math.Max(0, xExtend - bitmapOffset.X), bitmap.Width - widthEff - 1);
            int top = Math.Min(Math.Max(0, yExtend - bitmapOffset.Y), bitmap.Height - heightEff - 1);
            Rectangle bitmapRect = new Rectangle(left, top, widthEff, heightEff);
            // Stored so later toPanel drawing and the axes use this paint's Graphics.
            gPanel = e.Graphics;
            // The copy holds a lock on the bitmap object, so it waits for any other code that
            // takes the same lock.
            lock (bitmap)
                e.Graphics.DrawImage(bitmap, panelRect, bitmapRect, GraphicsUnit.Pixel);
            // Axes are painted on the panel over the image, and only in normal view.
            if (viewNormal && Axes != null)
                Axes.DrawAxes(e.Graphics);
        }
        /// <summary>
        /// Draws the points of the orginal list with the diluting factor nation the bitmap: Diluting with can be switched off on/off with the global variable dilute.
        /// <para> The variables <paramref name="onlyPanel"/> limit the area for painting to the panel without extension.</para></para>
        /// </summary>
        /// <param name="nth">Every nth point is drawn for diluting the number of the points.</param>
        /// <param name="onlyPanel">whether in the area of the panel is drawn, or in the whole bitmap considering the extension factor</param>
        /// <param name="abortDrawing">Makes it abortable in between a while time, when this variable is set outside - parallel thread</param>
        public void PointGraphics(int nth, Boolean onlyPanel, ref Boolean abortDrawing)
        {
            ///<include file='xmldoc.xml' path='SiGraphic/PointGraphics/*' />
            if (orgPliste == null) return;
            // Flat mode ignores onlyPanel and covers the whole bitmap; only the 3D path uses it.
            // Exceptions from the projection are swallowed, so a failed pass just leaves the
            // bitmap partly drawn.
            if (orgPliste.Count == 0) return;
            if (viewNormal)
                DiluteList(orgPliste, nth, ref abortDrawing);
            else // 3d mode
            {
                try
                {
                    if (onlyPanel)
                        Perspektive(this.orgPliste, nth, true, ref abortDrawing);
                    else
                        Perspektive(this.orgPliste, nth, false, ref abortDrawing);
                }
                catch (Exception) // static excepions while resizing
                { }
            }
        }
        /*^^^^^^^^^^^^^^^^^^^^^^^^^ private functions for graphics ^^^^^^^^^^^^^^^^^^^^^^^^^^*/
        /// <summary>
        /// Converts the x value of a world coordinate to its panel coordinate.
        /// </summary>
        /// <param name="x">Double value of the x coordinate fro the world value.</param>
        /// <returns></returns>
        public int PanelValueX(float x)
        {
            ///<include file='xmldoc.xml' path='SiGraphic/PanelValueX/*' />
            double xo = x - frameCenX;
            return (int)(panelCenterX + xo / pixelSizeX);
        }
        /// <summary>
        /// /// Converts the y value of a world coordinate to its panel coordinate.
        /// </summary>
        /// <param name="y">Double value of the y coordinate fro the world value.</param>
        /// <returns></returns>
        public int PanelValueY(float y)
        {
            // Sign reversed because panel y grows downward: with panelCenterY 285, frameCenY 0 and
            // pixelSizeY 0.01, y = 1 maps to 285 - 100 = 185.
            double yo = y - frameCenY;
            return (int)(panelCenterY - yo / pixelSizeY);
        }
        /// <summary>
        /// Converts a world coordinate to its panel coordinate.
        /// </summary>
        /// <param name="p">The point in world coordinate to be converted to panel coord.</param>
        /// <returns></returns>
        public System.Drawing.Point PanelPoint(PointF p)
        {
            ///<include file='xmldoc.xml' path='SiGraphic/PanelPoint/*' />
            return new Point(PanelValueX(p.X), PanelValueY(p.Y));
        }
        /// <summary>
        /// Converts the panel value of x to its world coordinates value.
        /// </summary>
        /// <param name="x">The panel x coordinate.</param>
        /// <returns></returns>
        public float OrgValueX(int x)
        {
            // Inverse of PanelValueX: column 515 with the same values gives (515 - 415) × 0.01 + 5
            // = 6.
            return (float)(((float)x - panelCenterX) * pixelSizeX + frameCenX);
        }
        /// <summary>
        /// Converts the panel value of y to its world coordinates value.
        /// </summary>
        /// <param name="y">The panel y</param>
        /// <returns></returns>
        public float OrgValueY(int y)
        {
            // Inverse of PanelValueY including the sign flip: row 185 gives -(185 - 285) × 0.01 +
            // 0 = 1.
            return (float)(-((float)y - panelCenterY) * pixelSizeY + frameCenY);
        }
        /// <summary>
        /// Converts a panel point to its world coordinate point.
        /// </summary>
        /// <param name="p">The point in panel coordinates to be converted to world coordinate.</param>
        /// <returns></returns>
        public PointF OrgPointF(System.Drawing.Point p)
        {
            ///<include file='xmldoc.xml' path='SiGraphic/OrgPointF/*' />
            return new PointF(OrgValueX(p.X), OrgValueY(p.Y));
        }
        /// <summary>
        /// Converts the x value of a world coordinate to its bitmap coordinate.
        /// </summary>
        /// <param name="x">Double value of the x coordinate fro the world value.</param>
        /// <returns></returns>
        public int BitmapValueX(float x)
        {
            ///<include file='xmldoc.xml' path='SiGraphic/BitmapValueX/*' />
            double xo = x - frameCenX;
            return (int)(bitmapCenterX + xo / pixelSizeX);
        }
        /// <summary>
        /// Converts the x value of a world coordinate to its bitmap coordinate.
        /// </summary>
        /// <param name="y">Double value of the x coordinate fro the world value.</param>
        /// <returns></returns>
        public int BitmapValueY(float y)
        {
            ///<include file='xmldoc.xml' path='SiGraphic/BitmapValueY/*' />
            double yo = y - frameCenY;
            // Same downward flip as PanelValueY, measured from the bitmap middle row.
            return (int)(bitmapCenterY - yo / pixelSizeY);
        }
        /// <summary>
        /// Converts a world coordinate point to its bitmap coordinate.
        /// </summary>
        /// <param name="pf">The point in world coordinate to be converted to bitmap coordinate.</param>
        /// <returns></returns>
        public Point BitmapPoint(PointF pf)
        {
            ///<include file='xmldoc.xml' path='SiGraphic/BitmapPoint/*' />
            return new Point(BitmapValueX(pf.X), BitmapValueY(pf.Y));
        }
        /// <summary>
        /// Scales the pixelsize for both directions with the factor sc.
        /// </summary>
        /// <param name="sc">The factor, that the pixel is scaled.</param>
        public void Scale(float sc)
        {
            ///<include file='xmldoc.xml' path='SiGraphic/Scale/*' />
            if (xToYConst)
            {
                double s = Math.Max(pixelSizeX / sc, pixelSizeY / sc);
                SetPixelSize(s, s);
            }
            else
                SetPixelSize(pixelSizeX / sc, pixelSizeY / sc);
        }
        /// <summary>
        /// Scales a point (usually the center) to a target and this scaled point is the new center.
        /// </summary>
        /// <param name="p">The point to be scaled.</param>
        /// <param name="pBez">The target point, the new point to be scaled.</param>
        /// <param name="factor">The factor to get to the new point caling from the target to p.</param>
        /// <returns></returns>
        private PointF ScalePoint(PointF p, PointF pBez, double factor)
        {
            // Moves p toward pBez by the factor: p 0, pBez 10 and factor 2 give (0 - 10) / 2 + 10
            // = 5.
            p.X = (p.X - pBez.X) / (float)factor + pBez.X;
            p.Y = (p.Y - pBez.Y) / (float)factor + pBez.Y;
            return new PointF(p.X, p.Y);
        }
        /// <summary>
        /// Scales the image with a the factor sc about the Point xy and then set this as the new viewing point.
        /// <para>used to zoop, and there the xy ist set te center of the frame because the center is known to all</para>
        /// </summary>
        /// <param name="xy">The coordinate for which the image is scaled to change.</param>
        /// <param name="sc">The scaling factor.</param>
        public void Scale(System.Drawing.Point xy, double sc)
        {
            ///<include file='xmldoc.xml' path='SiGraphic/Scale2/*' />
            PointF scPoint = OrgPointF(new Point(xy.X, xy.Y));
            PointF ssp = new PointF((float)frameCenX, (float)frameCenY);
            // With xToYConst both axes take the smaller quotient here.
            if (xToYConst)
            {
                double s = Math.Min(pixelSizeX / sc, pixelSizeY / sc);
                SetPixelSize(s, s);
            }
            else
                SetPixelSize(pixelSizeX / sc, pixelSizeY / sc);
            // Shifting the center by the same factor keeps the anchor under the same panel pixel:
            // center 0, anchor 10 and sc 2 give a new center of 5, and the anchor's pixel offset,
            // worth 10 world units before, is worth 5 after, so it still shows 5 + 5 = 10.
            ssp = ScalePoint(ssp, scPoint, sc);
            frameCenX = ssp.X;
            frameCenY = ssp.Y;
        }
        /// <summary>
        /// Scaling factor of the zooming per wheel unit. if inout is true, it is zoomed to the inside.
        /// </summary>
        /// <param name="xy">Scaled values for xy fro the world values</param>
        /// <param name="delta">Wheel e.Delta value</param>
        /// <param name="inout">True: Zooming in; false: zooming out</param>
        public void ScaleWheel(System.Drawing.Point xy, int delta, Boolean inout)
        {
            ///<include file='xmldoc.xml' path='SiGraphic/ScaleWheel/*' />
            int n = delta / 120;
            double scale = 1.0 / Math.Pow(1.1, n);
            if (inout == false) scale = 1.0 / scale;
            Scale(xy, scale);
        }
        /// <summary>
        /// Extension of the pixel to the total plotframe of the object including the margins.
        /// </summary>
        public void Extension() // Erweiterung der Pixel auf den gesamten Rahmen mit Rändern
        {
            ///<include file='xmldoc.xml' path='SiGraphic/Extension/*' />
            if (xToYConst)
            {
                // Same fit as ReInit but without rebuilding the bitmap; bitmapOffset is left as it
                // is.
                double s = Math.Max(DX / widthEff, DY / heightEff);
                SetPixelSize(s, s);
            }
            else
                SetPixelSize(DX / widthEff, DY / heightEff);

            frameCenX = OffX + DX / 2.0;
            frameCenY = OffY + DY / 2.0;
        }
        /// <summary>
        /// Handles scrolling motion through mouse left button down
        /// <para>The zoomfactor limits the bitmap for scrolling.</para>
        /// </summary>
        /// <param name="xdiff">The difference in pixel, the scrolling handle is moved to left or right.</param>
        /// <param name="ydiff">The difference in pixel, the scrolling handle is moved up or down.</param>
        /// <returns></returns>
        public Boolean Pan(int xdiff, int ydiff)
        {
            ///<include file='xmldoc.xml' path='SiGraphic/Pan/*' />
            if (bitmapOffset.X + xdiff > xExtend) return false;
            if (bitmapOffset.X + xdiff < -xExtend) return false;
            if (bitmapOffset.Y + ydiff > yExtend) return false;
            if (bitmapOffset.Y + ydiff < -yExtend) return false;
            // The world follows the mouse, so dragging right moves the center left: xdiff 10 at
            // pixelSizeX 0.01 lowers frameCenX by 0.1. y uses + because a downward drag (positive
            // ydiff) must raise the world center.
            frameCenX -= xdiff * pixelSizeX;
            frameCenY += ydiff * pixelSizeY;
            bitmapOffset.X += xdiff;
            bitmapOffset.Y += ydiff;
            panned = true;
            return true;
        }
        /// <summary>
        /// Turns off the mouse is down property and returns whether a pan recalculation is neccessary.
        /// <para>If a panning area border was hit, recalculation is neccessary.</para>
        /// </summary>
        /// <returns></returns>
        public Boolean MouseUp()
        {
            ///<include file='xmldoc.xml' path='SiGraphic/MouseUp/*' />
            mouseIsDown = false;
            Boolean ret = panBorder;
            panBorder = false;
            return ret;
        }
        /// <summary>
        /// Mouse dragging done by pressing down the assigned button. 
        /// <para>Mouse coordinates can also be outside the panel. Not the corrected coordinates using PointInsidePanel(!)</para>
        /// <para>If the mouse is dragged to the outside of the panel, not the corrected position is given, but the edge of the panel.</para>
        /// </summary>
        /// <param name="ev">e event parameter as of mouse_move event</param>
        /// <returns></returns>
        public MouseMoveAction MouseMove(System.Windows.Forms.MouseEventArgs ev, int deltapixel)
        {
            Point p = new Point(ev.X, ev.Y);
            // The very first event only records the position, since a delta from (-1, -1) would be
            // meaningless.
            if (lastMousePosition.X == -1)
            {
                lastMousePosition.X = p.X;
                lastMousePosition.Y = p.Y;
                return MouseMoveAction.None;
            }
            // Events outside the panel are ignored, so the drag pauses at the edge and the next
            // event inside takes its delta from the last handled position.
            if (p.X < 0 || p.X >= panelWidth || p.Y < 0 || p.Y >= panelHeight) return MouseMoveAction.None;
            if (mouseIsDown == false) return MouseMoveAction.None;
            if (ev.Button != MouseButtons.None)
            {
                int xdiff2 = p.X - lastMouseDownPosition.X;
                int ydiff2 = p.Y - lastMouseDownPosition.Y;
                int xdiff = p.X - lastMousePosition.X;
                int ydiff = p.Y - lastMousePosition.Y;
                // The threshold is measured from the mouse-down point: with deltapixel 3, moves
                // within 2 pixels of the press do nothing, and once the drag leaves that square
                // every move counts.
                if (Math.Abs(xdiff2) < deltapixel && Math.Abs(ydiff2) < deltapixel) return MouseMoveAction.None;
                // Updated before panning, so a move that Pan refuses is consumed and not retried
                // on the next event.
                lastMousePosition.X = p.X;
                lastMousePosition.Y = p.Y;
                // Pan1 is tested first, so when both pan buttons are the same the second branch is
                // never reached.
                if (ev.Button == mouseButtonPan1)
                {
                    if (Pan(xdiff, ydiff) == false)
                    {
                        panBorder = true;
                        return MouseMoveAction.None;
                    }
                    return MouseMoveAction.Pan;
                }
                else if (ev.Button == mouseButtonPan2)
                {
                    if (Pan(xdiff, ydiff) == false)
                    {
                        panBorder = true;
                        return MouseMoveAction.None;
                    }
                    return MouseMoveAction.Pan;
                }
                else if (!viewNormal && ev.Button == mouseButtonRotate)
                {
                    // Vertical movement changes Win3dX and horizontal movement Win3dY, with
                    // crossed divisors: a vertical drag of panelWidth pixels or a horizontal drag
                    // of panelHeight pixels turns by π.
                    Win3dX += (float)(Math.PI * ydiff / panelWidth);
                    Win3dY += (float)(Math.PI * xdiff / panelHeight);
                    rotated = true;
                    return MouseMoveAction.Rotate;
                }
            }
            return MouseMoveAction.None;
        }
        /// <summary>
        /// Method to start the mouse motion actions (Pan, Rotate) with the mouse down event.
        /// <para>The location is the mouse location of the event.</para>
        /// </summary>
        /// <param name="e">Mouse location.</param>
        public void MouseDown(System.Drawing.Point e)
        {
            ///<include file='xmldoc.xml' path='SiGraphic/MouseDown/*' />
            mouseIsDown = true;
            lastMousePosition = e;
            lastMouseDownPosition = e;
            panned = false;
            rotated = false;
        }
        /// <summary>
        /// If a point in panel coordinates is inside the panel, true is provided.
        /// </summary>
        /// <param name="p">Panel coordinates.</param>
        /// <returns></returns>
        public Boolean PointInsidePanel(System.Drawing.Point p)
        {
            ///<include file='xmldoc.xml' path='SiGraphic/PointInsidePanel/*' />
            if (p.X < 0 || p.X > panelWidth || p.Y < 0 || p.Y > panelHeight) return false;
            return true;
        }
        /// <summary>
        /// If a point in bitmap coordinates is inside the bitmap (including extensions and paddings), true is provided.
        /// </summary>
        /// <param name="p">Bitmap coordinates</param>
        /// <returns></returns>
        public Boolean PointInsideBitmap(System.Drawing.Point p)
        {
            ///<include file='xmldoc.xml' path='SiGraphic/PointInsideBitmap/*' />
            if (p.X < 0 || p.X > bitmap.Width || p.Y < 0 || p.Y > bitmap.Height) return false;
            return true;
        }
        /// <summary>
        /// If a point in world coordinates is inside the panel frame, true is provided.
        /// </summary>
        /// <param name="p">World coordinates</param>
        /// <returns></returns>
        public Boolean PointFInsidePanel(PointF pf)
        {
            ///<include file='xmldoc.xml' path='SiGraphic/PointFInsidePanel/*' />
            return PointInsidePanel(PanelPoint(pf));
        }
        /// <summary>
        /// If a point in world coordinates is inside the bitmap (including panel (here) extensions and paddings), true is provided.
        /// </summary>
        /// <param name="p">World coordinates</param>
        /// <returns></returns>
        public Boolean PointFInsideBitmap(PointF pf)
        {
            ///<include file='xmldoc.xml' path='SiGraphic/PointFInsideBitmap/*' />
            return PointInsideBitmap(BitmapPoint(pf));
        }
        /// <summary>
        /// Draws a Line to bitmap or panel with world coordinates values.
        /// </summary>
        /// <param name="pen">The pen for the line.</param>
        /// <param name="toPanel">Draws to panel if true, otherwise to bitmap.</param>
        /// <param name="p">Start point in world coordinates.</param>
        /// <param name="p1">End point in world coordinates.</param>
        public void DrawLine(Pen pen, Boolean toPanel, PointF p, PointF p1)
        {
            Point dp, dp1;
            // Both ends use the mapping of the chosen surface; panel drawing uses the Graphics
            // stored by the last BitmapToPanel.
            if (toPanel)
            {
                dp = PanelPoint(p);
                dp1 = PanelPoint(p1);
                this.gPanel.DrawLine(pen, dp.X, dp.Y, dp1.X, dp1.Y);
            }
            else
            {
                dp = this.BitmapPoint(p);
                dp1 = this.BitmapPoint(p1);
                gBitmap.DrawLine(pen, dp.X, dp.Y, dp1.X, dp1.Y);
            }
        }
        /// <summary>
        /// Draws a Line to bitmap or panel with world coordinates values including a width in world coordinates.
        /// </summary>
        /// <param name="pen">The pen for the line.</param>
        /// <param name="toPanel">Draws to panel if true, otherwise to bitmap.</param>
        /// <param name="p">Start point in world coordinates.</param>
        /// <param name="p1">End point in world coordinates.</param>
        /// <param name="width">Width of the line.</param>
        public void DrawLine(Pen pen, Boolean toPanel, PointF p, PointF p1, float width)
        {
            double wiX = width / pixelSizeX;
            double wiY = width / pixelSizeY;
            double wi = Math.Abs((p1.Y - p.Y) * wiX) + Math.Abs((p1.X - p.X) * wiY);
            Pen p2 = new Pen(pen.Color, (float)wi);
            DrawLine(p2, toPanel, p, p1);
            p2.Dispose();
        }
        /// <summary>
        /// Convinience method to make a dashed line in comparision to a full line from a start point to a end point on the bitmap in world coordinates on the bitmap.
        /// <para>dashpix is the length of the pattern in pixels (one dash+one gap).</para>
        /// <para>toPanel draws to panel (true), otherwise to bitmap.</para>
        /// </summary>
        /// <param name="pen">The pen for the line.</param>
        /// <param name="toPanel">Draws to panel if true, otherwise to bitmap.</param>
        /// <param name="pOrg">Start point of the line.</param>
        /// <param name="p1Org">End point of the line.</param>
        /// <param name="dashpix">Length of the pattern in pixels; (length of one dash + length of one gap).</param>
        public void DrawLineDashed(Pen pen, Boolean toPanel, PointF pOrg, PointF p1Org, int dashpix)
        {
            Point p, p1;
            Graphics g = null;
            if (toPanel)   // toPanel with point transformation
            {
                p = PanelPoint(pOrg);
                p1 = PanelPoint(p1Org);
                g = this.gPanel;
            }
            else
            {
                p = this.BitmapPoint(pOrg);
                p1 = this.BitmapPoint(p1Org);
                g = this.gBitmap;
            }
            // Length of the line in target pixels.
            float dpix = (float)Math.Sqrt((p1.X - p.X) * (p1.X - p.X) + (p1.Y - p.Y) * (p1.Y - p.Y));
            // An odd count makes the line start and end with a dash: 100 pixels with dashpix 10
            // give cnt 10, raised to 11, so schrlen is about 9.09 and the dashes fill segments 0,
            // 2, …, 10, six dashes and five gaps.
            int cnt = Math.Max(1, (int)(dpix / dashpix));
            if (cnt / 2 * 2 == cnt) cnt++;
            float schrlen = dpix / cnt;   // (number of dashpix(2) + rests(dpix%2=1))

            float dx1 = p1.X - p.X;
            float dy1 = p1.Y - p.Y;
            Point pt1 = new Point();
            Point pt2 = new Point();
            // Each even segment i becomes a dash from i·schrlen to (i+1)·schrlen along the line; a
            // dash with any negative end coordinate is left out.
            for (int i = 0; i < cnt; i += 2)
            {
                pt1 = new Point((int)(p.X + i * schrlen / dpix * dx1), (int)(p.Y + i * schrlen / dpix * dy1));
                pt2 = new Point((int)(p.X + (i + 1) * schrlen / dpix * dx1), (int)(p.Y + (i + 1) * schrlen / dpix * dy1));
                if (pt1.X >= 0 && pt1.Y >= 0 && pt2.X >= 0 && pt2.Y >= 0)
                    g.DrawLine(pen, pt1.X, pt1.Y, pt2.X, pt2.Y);
            }
        }
        /// <summary>
        /// Draws the polyline in panel or bitmap (toPanel) using the "Graphics" functions of System.Drawing.
        /// <para>This method is recommended because it does nore come to a crush many among the lines are redundant.</para>
        /// </summary>
        /// <param name="pen">The pen for drawing (width, color, dash).</param>
        /// <param name="toPanel">If true, the lines are drawn to the visible panel, if false to the painting bitmap.</param>
        /// <param name="parr">Polyline for drawing.</param>
        /// <param name="n">number of point pairs of the polyline.</param>
        public void DrawLines(Pen pen, Boolean toPanel, PointF[] parr, int n)
        {
            // Only the first n points of parr are used, so n must not exceed parr.Length.
            if (n < 2) return;
            Point[] parrPaint = new Point[n];
            if (toPanel)
            {
                for (int i = 0; i < n; i++) parrPaint[i] = PanelPoint(parr[i]);
            }
            else
            {
                for (int i = 0; i < n; i++) parrPaint[i] = BitmapPoint(parr[i]);
            }
            // Consecutive points on the same pixel are merged, keeping the first: pixels (10,10),
            // (10,10), (12,10) become (10,10), (12,10). Only a point equal to its direct
            // predecessor is dropped, so a path that returns to an earlier pixel keeps it.
            System.Drawing.Point[] arr = new System.Drawing.Point[n];
            int k = 0;
            arr[0] = parrPaint[0];
            k++;
            for (int i = 1; i < n; i++)      // to avoid exceptins for dimensions =0.
                if ((Math.Pow(parrPaint[i].X - parrPaint[i - 1].X, 2) + Math.Pow(parrPaint[i].Y - parrPaint[i - 1].Y, 2)) > 0)
                    arr[k++] = parrPaint[i];
            System.Drawing.Point[] arr1 = new System.Drawing.Point[k];
            for (int i = 0; i < k; i++) arr1[i] = arr[i];
            // At least two distinct pixels are needed; a line that collapses to one pixel draws
            // nothing.
            if (k > 1)
            {
                if (toPanel)
                    gPanel.DrawLines(pen, arr1);
                else
                    gBitmap.DrawLines(pen, arr1);
            }
        }
        /// <summary>
        /// Draws the Polygon in panel or bitmap (toPanel) using the "Graphics" functions of System.Drawing.
        /// <para>This method is recommended because it does nore come to a crush many among the lines are redundant.</para>
        /// </summary>
        /// <param name="pen">The pen for drawing (width, color, dash).</param>
        /// <param name="toPanel">If true, the Polygon is drawn to the visible panel, if false to the painting bitmap.</param>
        /// <param name="parr">Points of the Polygon in world coordinates.</param>
        public void DrawPolygon(Pen pen, Boolean toPanel, PointF[] parr)
        {
            // Same merging as DrawLines; the first and last points are not compared, so a repeated
            // closing point stays, and DrawPolygon closes the outline itself.
            int n = parr.Length;
            if (n < 2) return;
            Point[] parrPaint = new Point[n];
            if (toPanel)
            {
                for (int i = 0; i < n; i++) parrPaint[i] = PanelPoint(parr[i]);
            }
            else
            {
                for (int i = 0; i < n; i++) parrPaint[i] = BitmapPoint(parr[i]);
            }
            System.Drawing.Point[] arr = new System.Drawing.Point[n];
            int k = 0;
            arr[0] = parrPaint[0];
            k++;
            for (int i = 1; i < n; i++)      // to avoid exceptions for dimensions =0.
                if ((Math.Pow(parrPaint[i].X - parrPaint[i - 1].X, 2) + Math.Pow(parrPaint[i].Y - parrPaint[i - 1].Y, 2)) > 0)
                    arr[k++] = parrPaint[i];
            System.Drawing.Point[] arr1 = new System.Drawing.Point[k];
            for (int i = 0; i < k; i++) arr1[i] = arr[i];
            if (k > 1)
            {
                if (toPanel)
                    gPanel.DrawPolygon(pen, arr1);
                else
                    gBitmap.DrawPolygon(pen, arr1);
            }
        }
        /// <summary>
        /// Fills a polyline in panel or bitmap (toPanel) using the "Graphics" functions of System.Drawing. Either the panel graphic or the bitmap graphic is drawn, but not both at the same time.
        /// <para>This method is recommended because it does nore come to a crush many among the lines are redundant.</para>
        /// <para>If the number of points are 2 or less, nothing is drawn at all.</para>
        /// </summary>
        /// <param name="brush">Brush to fill polyline.</param>
        /// <param name="toPanel">If true, the lines are drawn to the visible panel, if false to the painting bitmap.</param>
        /// <param name="parr">The coordinates of the polyline in world coordinates.</param>
        public void FillPolyline(Brush brush, Boolean toPanel, PointF[] parr)
        {
            // Three input points are required, but after merging two distinct pixels are enough to
            // call FillPolygon.
            if (parr.Length < 3) return;
            Point[] parrPaint = new Point[parr.Length];
            if (toPanel)
            {
                for (int i = 0; i < parr.Length; i++) parrPaint[i] = PanelPoint(parr[i]);
            }
            else
            {
                for (int i = 0; i < parr.Length; i++) parrPaint[i] = BitmapPoint(parr[i]);
            }
            System.Drawing.Point[] arr = new System.Drawing.Point[parr.Length];
            int k = 0;
            arr[0] = parrPaint[0];
            k++;
            for (int i = 1; i < parr.Length; i++)      // to avoid exceptins for dimensions =0.
                if (Math.Pow(parrPaint[i].X - parrPaint[i - 1].X, 2) + Math.Pow(parrPaint[i].Y - parrPaint[i - 1].Y, 2) > 0)
                    arr[k++] = parrPaint[i];
            System.Drawing.Point[] arr1 = new System.Drawing.Point[k];
            for (int i = 0; i < k; i++) arr1[i] = arr[i];
            if (k > 1)
            {
                if (toPanel)
                    gPanel.FillPolygon(brush, arr1);
                else
                    gBitmap.FillPolygon(brush, arr1);
            }
        }
        /// <summary>
        /// Draws a circle with a given center and radius in world coordinates directly with the "Graphics" function of System.Drawing.
        /// </summary>
        /// <param name="pen">Pen to draw.</param>
        /// <param name="toPanel">Either toPanel (true) or in the background bitmap (false).</param>
        /// <param name="center">The center of the circle in world coordinates.</param>
        /// <param name="radius">The radius of the circle in world coordinates.</param>
        public void DrawCircle(Pen pen, Boolean toPanel, PointF center, float radius)
        {
            // The bounding box starts at the world point (center.X - radius, center.Y + radius),
            // the upper-left corner once y is flipped; its size is the diameter in pixels per
            // axis, so radius 1 at pixel size 0.01 gives a 200-pixel box, and unequal pixel sizes
            // give an ellipse.
            int upLX, upLY;
            if (toPanel)
            {
                upLX = this.PanelValueX(center.X - radius);
                upLY = this.PanelValueY(center.Y + radius);
                this.gPanel.DrawEllipse(pen, upLX, upLY, (int)(2.0 * radius / pixelSizeX), (int)(2.0 * radius / pixelSizeY));
            }
            else
            {
                upLX = this.BitmapValueX(center.X - radius);
                upLY = this.BitmapValueY(center.Y + radius);
                this.gBitmap.DrawEllipse(pen, upLX, upLY, (int)(2.0 * radius / pixelSizeX), (int)(2.0 * radius / pixelSizeY));
            }
        }
        /// <summary>
        /// Draws an arc in panel or bitmap with a given center and radius in world coordinates directly with the "Graphics" function of System.Drawing.
        /// </summary>
        /// <param name="pen">Pen to draw.</param>
        /// <param name="toPanel">Either toPanel (true) or in the background bitmap (false).</param>
        /// <param name="center">Center of the circle in world coordinates</param>
        /// <param name="radius">Radius of the circle in world coordinates</param>
        /// <param name="startAngle">Start angle of the arc in radians</param>
        /// <param name="sweepAngle">Sweep angle, positive in clockwise direction of the arc in radians</param>
        public void DrawArc(Pen pen, Boolean toPanel, PointF center, float radius, float startAngle, float sweepAngle)
        {
            int upLX, upLY;
            Graphics g = null;
            if (toPanel)
            {
                upLX = this.PanelValueX(center.X - radius);
                upLY = this.PanelValueY(center.Y + radius);
                g = this.gPanel;
            }
            else
            {
                upLX = this.BitmapValueX(center.X - radius);
                upLY = this.BitmapValueY(center.Y + radius);
                g = this.gBitmap;
            }
            // GDI+ angles run clockwise on screen because y points down, so the counter-clockwise
            // world arc is drawn from the negated end angle over the same sweep. Example: start 0
            // and sweep π/2 give startAngle -90° and sweep 90°, the quarter from the top to the
            // right of the center, the same quarter as in world coordinates.
            startAngle = -(float)(((startAngle + sweepAngle) * 180.0) / Math.PI);   // Rad to Grad
            sweepAngle = (float)((sweepAngle * 180.0) / Math.PI);   // Rad to Grad
            g.DrawArc(pen, upLX, upLY, (int)(2.0 * radius / pixelSizeX), (int)(2.0 * radius / pixelSizeY), startAngle, sweepAngle);
        }
        /// <summary>
        /// Draws a string in the panel or bitmap (toPanel) using the Arial text font in the color in and rotated with format and the rotation angle.
        /// <para>The string is placed with different insertion points ("right" leftbottom corner, "center" middle of bounding box.</para>
        /// <para>"center" is used through the stringFormat property.</para>
        /// </summary>
        /// <param name="toPanel">Either toPanel (true) or in the background bitmap (false).</param>
        /// <param name="text">The text to be drawn.</param>
        /// <param name="pixelsize">Fontsize in pixels.</param>
        /// <param name="col">Color of the text.</param>
        /// <param name="pIns">the insertion point of the text in world coordinates.</param>
        /// <param name="rad">The rotation angle of the text in rad.</param>
        /// <param name="format">Text orientaion with respect to insertion point.</param>
        public void DrawString(Boolean toPanel, String text, int pixelsize, Color col, PointF pIns, StringFormat format, double rad)
        {
            // Nothing is drawn when pixelsize or PixelSizeY is zero. The size goes to the Font
            // constructor, whose default unit is the point.
            if (pixelsize * PixelSizeY == 0) return;
            Font font = new Font("Arial", (float)pixelsize, System.Drawing.FontStyle.Regular);
            SolidBrush br = new SolidBrush(col);
            Point dpIns;
            Graphics g;
            if (toPanel)
            {
                dpIns = PanelPoint(pIns);
                g = this.GPanel;
                g.TextRenderingHint = TextRenderingHint.AntiAlias;
            }
            else
            {
                dpIns = BitmapPoint(pIns);
                g = this.GBitmap;
                g.TextRenderingHint = TextRenderingHint.AntiAlias;
            }
            // The insertion point is turned by rad into the rotated coordinate system, so that
            // after RotateTransform by -rad (in degrees) the text origin lands back on dpIns, with
            // the text turned counter-clockwise on screen.
            double a = Math.Sin(rad), b = Math.Cos(rad);
            int dpInsx = (int)(dpIns.X * b - dpIns.Y * a);
            int dpInsy = (int)(dpIns.X * a + dpIns.Y * b);
            g.RotateTransform(-(float)(rad * 180.0 / Math.PI));
            g.DrawString(text, font, br, dpInsx, dpInsy, format);
            // Rotating back by the same angle restores the earlier transform for later drawing on
            // this Graphics.
            g.RotateTransform((float)(rad * 180.0 / Math.PI));
            font.Dispose();
            br.Dispose();
        }
        /// <summary>
        /// Draws a string in the panel or bitmap (toPanel) using the font and color in and rotated with format and the rotation angle.
        /// <para>The string is placed with different insertion points ("right" leftbottom corner, "center" middle of bounding box.</para>
        /// <para>"center" is used through the stringFormat property.</para>
        /// </summary>
        /// <param name="font">Font ofthe text.</param>
        /// <param name="toPanel">Either toPanel (true) or in the background bitmap (false).</param>
        /// <param name="text">The text to be drawn.</param>
        /// <param name="col">Color of the text.</param>
        /// <param name="pIns">the insertion point of the text in world coordinates.</param>
        /// <param name="rad">The rotation angle of the text in rad.</param>
        /// <param name="format">Text orientaion with respect to insertion point.</param>
        public void DrawString(Font font, Boolean toPanel, String text, Color col, PointF pIns, StringFormat format, double rad)
        {
            // Same placement as the other overload, with a caller-given font and without the
            // zero-size check.
            SolidBrush br = new SolidBrush(col);
            Point dpIns;
            Graphics g;
            if (toPanel)
            {
                dpIns = PanelPoint(pIns);
                g = this.GPanel;
                g.TextRenderingHint = TextRenderingHint.AntiAlias;
            }
            else
            {
                dpIns = BitmapPoint(pIns);
                g = this.GBitmap;
                g.TextRenderingHint = TextRenderingHint.AntiAlias;
            }
            double a = Math.Sin(rad), b = Math.Cos(rad);
            int dpInsx = (int)(dpIns.X * b - dpIns.Y * a);
            int dpInsy = (int)(dpIns.X * a + dpIns.Y * b);
            g.RotateTransform(-(float)(rad * 180.0 / Math.PI));
            g.DrawString(text, font, br, dpInsx, dpInsy, format);
            g.RotateTransform((float)(rad * 180.0 / Math.PI));
        }

        /// <summary>
        /// Calculates the total with and height of the text with setting the text size scaling. 
        /// </summary>
        /// <param name="txt">The text.</param>
        /// <param name="textsize">Size in world coordinates.</param>
        /// <param name="pixelsize">PIxel size (1 unit) of the text.</param>
        /// <returns></returns>
        public System.Drawing.SizeF TextExtension(String txt, double textsize, int pixelsize)
        {
            // Zero size comes back when pixelSizeY is zero. A pixelsize of 0 derives the font size
            // from the world height: textsize 0.2 at pixel size 0.02 gives 10.
            if (this.pixelSizeY == 0) return new SizeF(0, 0);
            // the textsize is recalculated from pixelsize with actual resizing factor, so that the textsize is independent from that on screens of different pixelsizes.
            int textsiz = pixelsize;
            if (textsiz == 0)
                textsiz = (int)(textsize / pixelSizeY);
            if (textsiz == 0) return new SizeF(0, 0);
            Font font = new Font("Arial", textsiz, System.Drawing.FontStyle.Regular);
            // Measured on the bitmap Graphics and converted to world units with the pixel sizes:
            // 50 by 12 at 0.02 gives 1.0 by 0.24.
            SizeF size = new SizeF(this.GBitmap.MeasureString(txt, font));
            size.Width *= (float)pixelSizeX;
            size.Height *= (float)pixelSizeY;
            return size;
        }
        /// <summary>Setter/Getter: the center point of the tooltip on the panel.
        /// </summary>
        public System.Drawing.Point ToolTipPoint
        {
            get { return toolTipPoint; }
            set { toolTipPoint = value; }
        }
        /// <summary>Displays tool tips while moving mouse with reference to the position of the mouse in real world coordinates on the panel and the toolTipPos position.
        /// </summary>
        /// <param name="panel">The panel for drawing related to mouse position.</param>
        /// <param name="p">Position of the mouse on the panel.</param>
        public void TooltipShowCoordinates(Panel panel, Point p)
        {
            ///<include file='xmldoc.xml' path='SiGraphic/TooltipShowCoordinates/*' />
            if (p.X == lastToolTipMousePosition.X && p.Y == lastToolTipMousePosition.Y) return;
            if (ToolTip == null) return;
            if (this.viewNormal == false) return;
            float conversionX = ToolTipConversionX;
            float conversionY = ToolTipConversionY;
            float offAX = 0.0f;
            float offAY = 0.0f;
            // With axes the shown values use their offsets and conversions, matching the axis
            // labels: x 12.5 with OffAX 2.5 and ConversionX 1000 shows 10000.
            if (Axes != null)
            {
                conversionX = Axes.ConversionX;
                conversionY = Axes.ConversionY;
                offAX = Axes.OffAX;
                offAY = Axes.OffAY;
            }
            // Default spot 120 pixels left of the right margin and 40 above the bottom margin,
            // stored for later calls.
            if (toolTipPoint.X < 0 || toolTipPoint.Y < 0) toolTipPoint = new System.Drawing.Point(panelWidth - randr - 120, panelHeight - randu - 40);
            PointF ptFrame = OrgPointF(p);
            if (Axes == null)
                this.ToolTip.Show(string.Format("{0}, {1}",
                            SiBase.DoubleToString(ptFrame.X, 3), SiBase.DoubleToString(ptFrame.Y, 3)),
                            panel, toolTipPoint.X, toolTipPoint.Y);
            else
                this.ToolTip.Show(string.Format("{0}, {1}",
                            SiBase.DoubleToString((ptFrame.X - offAX) * conversionX, 3), SiBase.DoubleToString((ptFrame.Y - offAY) * conversionY, 3)),
                            panel, toolTipPoint.X, toolTipPoint.Y);
            // Stored after showing, so the early-return check compares against the last shown
            // pixel.
            lastToolTipMousePosition = p;
        }
        /// <summary>
        /// Plots every nth point as one pixel straight into the bitmap, skipping points outside it
        /// and pixels already set in this pass, so the first point in list order wins each pixel.
        /// With nth 3 the indices 2, 5, 8 … are used, and nth below 1 counts as 1.
        /// </summary>
        private void DiluteList(PointXYZCList pliste, int nth, ref Boolean abort)
        {
            if (pliste.Count == 0) return;
            Boolean[,] bitmapBool = new Boolean[this.bitmap.Width, this.bitmap.Height];
            // World coordinates of bitmap column 0 and of the bottom row: frameCenX 5, bitmap
            // width 1826 and pixel size 0.01 give left = 5 - 9.13 = -4.13.
            float left = (float)(this.frameCenX - (this.bitmap.Width / 2.0) * pixelSizeX);   // ein Bitmap ist weiter als das Panel
            float lower = (float)(this.frameCenY - (this.bitmap.Height / 2.0) * pixelSizeY);   // ein Bitmap ist weiter als das Panel
            float sclx = (float)this.pixelSizeX;
            float scly = (float)this.pixelSizeY;
            int mxx = this.bitmap.Width - 1;
            int mxy = this.bitmap.Height - 1;
            // Starts above 1000 so the abort flag is checked on the very first point and then
            // every 1001 points, letting another thread stop a long pass.
            int abf = 1000;
            nth = Math.Max(1, nth);
            for (int i = nth - 1; i < pliste.Count; i = i + nth)     // true: für Dialten, sonst wird alles gezeichnet
            {
                abf++;
                if (abf > 1000)
                {
                    if (abort) break;
                    abf = 0;
                }
                PointXYZC p = pliste[i];
                int x = (int)((p.X - left) / sclx);
                if (x < 0 || x > mxx) continue;
                int y = (int)((p.Y - lower) / scly);
                if (y < 0 || y > mxy) continue;
                if (bitmapBool[x, y] == true) continue;
                bitmapBool[x, y] = true;
                // The row index counts upward from the bottom, so it is flipped to mxy - y for the
                // bitmap's top-down rows.
                this.bitmap.SetPixel(x, mxy - y, p.C);
            }
        }
        /// <summary>
        /// Projects every nth point through two turns and a perspective division and plots it like
        /// DiluteList, with the same first-wins pixel grid and abort checks.
        /// </summary>
        private void Perspektive(PointXYZCList pliste, int nth, Boolean onlyPanel, ref Boolean abort)
        {
            if (pliste.Count == 0) return;
            Boolean[,] bitmapBool = new Boolean[this.bitmap.Width, this.bitmap.Height];
            float left = (float)(this.frameCenX - (this.bitmap.Width / 2.0) * pixelSizeX);
            float lower = (float)(this.frameCenY - (this.bitmap.Height / 2.0) * pixelSizeY);   // ein Bitmap ist weiter als das Panel
            float sclx = (float)this.pixelSizeX;
            float scly = (float)this.pixelSizeY;
            int mnx = 0;
            int mxx = this.bitmap.Width - 1;
            int mny = 0;
            int mxy = this.bitmap.Height - 1;
            int _bm_mxy = mxy;
            // onlyPanel limits plotting to the middle widthEff by heightEff window, the unpanned
            // panel view; _bm_mxy keeps the full height for the row flip.
            if (onlyPanel == true)
            {
                mnx = this.xExtend;
                mxx = mxx - mnx;
                mny = this.yExtend;
                mxy = mxy - mny;
            }
            // With both angles 0 the turns give xn = X, x3 = Y and depth y3 = Z, so Z is the
            // viewing depth.
            float win3dYSin = (float)Math.Sin(win3dY);  // horizontal angle
            float win3dYCos = (float)Math.Cos(win3dY);
            float win3dXSin = (float)Math.Sin(win3dX);  // vertical angle
            float win3dXCos = (float)Math.Cos(win3dX);
            float x3S = rotateXY.X;  // Point for rotation while 3d view
            float y3S = rotateXY.Y;
            float _frm3dDist = z3d + frame3dDist;
            float yn = 0f;
            float xn = 0f;
            float x3 = 0f;
            float y3 = 0f;

            int abf = 1000;
            int abf1 = 0;
            float _z3d = z3d;
            nth = Math.Max(1, nth);
            for (int i = nth - 1; i < pliste.Count; i = i + nth)     // true: für Dialten, sonst wird alles gezeichnet
            {
                abf++;
                if (abf > 1000)
                {
                    if (abort) break;
                    abf = 0;
                }
                PointXYZC p = pliste[i];
                // First turn: X and Z around the vertical axis at x = x3S, depth _frm3dDist, by
                // win3dY. Second turn: the new depth yn and Y around the horizontal axis at y =
                // y3S, same depth, by win3dX. xn ends as screen x, x3 as screen y and y3 as depth.
                xn = (float)((p.X - x3S) * win3dYCos - (p.Z - _frm3dDist) * win3dYSin + x3S);
                yn = (float)((p.Z - _frm3dDist) * win3dYCos + (p.X - x3S) * win3dYSin + _frm3dDist);
                y3 = (float)((yn - _frm3dDist) * win3dXCos - (p.Y - y3S) * win3dXSin + _frm3dDist);
                x3 = (float)((p.Y - y3S) * win3dXCos + (yn - _frm3dDist) * win3dXSin + y3S);
                // Points nearer than the view point depth z3d are not drawn.
                if (y3 < _z3d) continue;
                // Perspective factor: with z3d -12 and frame3dDist 20, a point at depth 8, the
                // frame plane, keeps its size (cc 1) and one at depth 28 is drawn at half its
                // distance from the world origin (cc 0.5). The scaling is about the world origin,
                // not the frame center.
                float cc = frame3dDist / (y3 - z3d);
                xn = xn * cc;
                x3 = x3 * cc;
                // From here the mapping and the first-wins rule equal DiluteList, with the
                // onlyPanel bounds.
                int x = (int)((xn - left) / sclx);
                if (x < mnx || x > mxx) continue;
                int y = (int)((x3 - lower) / scly);
                if (y < mny || y > mxy) continue;
                if (bitmapBool[x, y] == true) continue;
                bitmapBool[x, y] = true;
                this.bitmap.SetPixel(x, _bm_mxy - y, p.C);
                abf1++;
            }
            abf1 = 0;
        }
        /// <summary>
        /// Finds the original 3d point of the point list corresponding to the panel coordinate for mouse actions showing the corredponding original point of the list.
        /// </summary>
        /// <param name="pliste">The point list.</param>
        /// <param name="panelPoint">The panel coordinates for the mouse movement related to the point list as 3d.</param>
        /// <param name="deltaPix">Basically one, it is the area in pixels when the mouse over the point leads the correspondance.</param>
        /// <returns></returns>
        public PointXYZC Org3DPoint(PointXYZCList pliste, System.Drawing.Point panelPoint, int deltaPix)
        {
            // A null list or no hit returns a point with X = NaN, which callers can test with
            // float.IsNaN.
            if (pliste == null) return new PointXYZC(float.NaN, 0, 0, Color.Empty);
            // Adding the distance between the bitmap center and the panel center gives the bitmap
            // pixel of the same world point.
            Point panelPointBitmap = new Point(panelPoint.X + (int)(this.bitmapCenterX - this.panelCenterX), panelPoint.Y + (int)(this.bitmapCenterY - this.panelCenterY));
            float left = (float)(this.frameCenX - (this.bitmap.Width / 2.0) * pixelSizeX);
            float lower = (float)(this.frameCenY - (this.bitmap.Height / 2.0) * pixelSizeY);   // ein Bitmap ist weiter als das Panel
            float sclx = (float)this.pixelSizeX;
            float scly = (float)this.pixelSizeY;
            int mnx = 0;
            int mxx = this.bitmap.Width - 1;
            int mny = 0;
            int mxy = this.bitmap.Height - 1;
            int _bm_mxy = mxy;

            float win3dYSin = (float)Math.Sin(win3dY);  // horizontal angle
            float win3dYCos = (float)Math.Cos(win3dY);
            float win3dXSin = (float)Math.Sin(win3dX);  // vertical angle
            float win3dXCos = (float)Math.Cos(win3dX);
            float x3S = rotateXY.X;  // Point for rotation while 3d view
            float y3S = rotateXY.Y;
            float _frm3dDist = z3d + frame3dDist;
            float yn = 0f;
            float xn = 0f;
            float x3 = 0f;
            float y3 = 0f;

            // All points are tested in list order, without nth or the one-per-pixel rule; the
            // first whose projected pixel lies within ±deltaPix of the target is returned, so list
            // order, not depth, decides between overlapping points.
            for (int i = 0; i < pliste.Count; i++)
            {
                PointXYZC p = pliste[i];
                xn = (float)((p.X - x3S) * win3dYCos - (p.Z - _frm3dDist) * win3dYSin + x3S);
                yn = (float)((p.Z - _frm3dDist) * win3dYCos + (p.X - x3S) * win3dYSin + _frm3dDist);
                y3 = (float)((yn - _frm3dDist) * win3dXCos - (p.Y - y3S) * win3dXSin + _frm3dDist);
                x3 = (float)((p.Y - y3S) * win3dXCos + (yn - _frm3dDist) * win3dXSin + y3S);
                if (y3 < z3d) continue; // Area behine the viewpoint, not shown
                float cc = frame3dDist / (y3 - z3d);
                xn = xn * cc;
                x3 = x3 * cc;
                int x = (int)((xn - left) / sclx);
                if (x < mnx || x > mxx) continue;
                int y = (int)((x3 - lower) / scly);
                if (y < mny || y > mxy) continue;
                // The row is flipped with _bm_mxy as in Perspektive's SetPixel, so the comparison
                // uses the row the point was drawn on.
                if (_bm_mxy - y >= panelPointBitmap.Y - deltaPix && _bm_mxy - y <= panelPointBitmap.Y + deltaPix
                    && x >= panelPointBitmap.X - deltaPix && x <= panelPointBitmap.X + deltaPix)
                    return pliste[i];
            }
            return new PointXYZC(float.NaN, 0, 0, Color.Empty);
        }
        /// <summary>
        /// Transforms the list of points in world coordinates to panel coordinates to draw a curve with lines and sets it in a point array.
        /// <para>A target can be used to convert to bitmap coordinaates without panning or extension border addition.</para>
        /// </summary>
        /// <param name="plist">The list of points for drawing a curve in world coordinates.</param>
        /// <param name="toPanel">Whether to convert to panel coordinates (true) or bitmap coordinates (false).</param>
        /// <returns></returns>
        public Point[] TransformPointFListPArr(List<PointF> plist, Boolean toPanel)
        {
            // With toPanel the points do not go through the frame mapping: X is truncated as is
            // and Y is flipped against panelHeight, so the input must already be in pixel units
            // with y up; otherwise BitmapPoint is applied.
            Point[] parr = new Point[plist.Count];
            int ix = 0;
            if (toPanel)
            {
                foreach (PointF p in plist)
                    parr[ix++] = new Point((int)p.X, this.panelHeight - (int)p.Y);
            }
            else
            {
                foreach (PointF p in plist)
                    parr[ix++] = BitmapPoint(p);
            }
            return parr;
        }
        /// <summary>
        /// Transforms the PointXYZC list in world coordinates to a list in panel coordinates  for 3d or normal view and sets it in a point array.
        /// <para>A target can be used to convert to bitmap coordinates without panning or extension border addition.</para>
        /// </summary>
        /// <param name="plist">The PointXYZC list of points for drawing a curve in world coordinates.</param>
        /// <param name="toPanel">Whether to convert to panel coordinates (true) or bitmap coordinates (false).</param>
        /// <returns></returns>
        public Point[] TransformPointXYZCListPArr(PointXYZCList plist, Boolean toPanel)
        {
            // Applies the Perspektive projection to all points without clipping and returns one
            // entry per list point.
            Point[] parr = new Point[plist.Count];
            float left = (float)(this.frameCenX - (this.bitmap.Width / 2.0) * pixelSizeX);   // ein Bitmap ist weiter als das Panel
            float lower = (float)(this.frameCenY - (this.bitmap.Height / 2.0) * pixelSizeY);   // ein Bitmap ist weiter als das Panel - vertikal
            int mxy = this.bitmap.Height - 1;
            float sclx = (float)this.pixelSizeX;
            float scly = (float)this.pixelSizeY;
            int yShift = 0, xShift = 0;
            // Panel output is moved by half the bitmap margin per axis, which equals xExtend and
            // yExtend unless the bitmap was raised to its 2-pixel minimum.
            if (toPanel)
            {
                xShift = (this.bitmap.Width - this.widthEff) / 2;
                yShift = (this.bitmap.Height - this.heightEff) / 2;
            }

            float win3dYSin = (float)Math.Sin(win3dY);  // horizontal angle
            float win3dYCos = (float)Math.Cos(win3dY);
            float win3dXSin = (float)Math.Sin(win3dX);  // vertical angle
            float win3dXCos = (float)Math.Cos(win3dX);
            float x3S = rotateXY.X;  // Point for rotation while 3d view
            float y3S = rotateXY.Y;
            float _frm3dDist = z3d + frame3dDist;
            float yn = 0f;
            float xn = 0f;
            float x3 = 0f;
            float y3 = 0f;
            for (int i = 0; i < plist.Count; i++)
            {
                PointXYZC p = plist[i];
                xn = (float)((p.X - x3S) * win3dYCos - (p.Z - _frm3dDist) * win3dYSin + x3S);
                yn = (float)((p.Z - _frm3dDist) * win3dYCos + (p.X - x3S) * win3dYSin + _frm3dDist);
                y3 = (float)((yn - _frm3dDist) * win3dXCos - (p.Y - y3S) * win3dXSin + _frm3dDist);
                x3 = (float)((p.Y - y3S) * win3dXCos + (yn - _frm3dDist) * win3dXSin + y3S);
                // Skipped points keep the array default (0, 0), so the array length always equals
                // plist.Count and index i still matches the list.
                if (y3 < z3d) continue; // Bereich hinter dem Viewpoint, nicht mehr gezeichnet
                // A depth within SiBase.MPrec of z3d is skipped too, keeping the divisor below
                // away from zero.
                if (Math.Abs(y3 - z3d) < SiBase.MPrec) continue; // div by 0   // Bereich hinter dem Viewpoint, nicht mehr gezeichnet
                float cc = frame3dDist / (y3 - z3d);
                xn = xn * cc;
                x3 = x3 * cc;
                int x = (int)((xn - left) / sclx);
                int y = (int)((x3 - lower) / scly);
                // Row flipped as in Perspektive, then the panel shift applied.
                parr[i] = new Point(x - xShift, mxy - y - yShift);
            }
            return parr;
        }


        /// <summary>
        /// Method to save the actual shown zoom and shift values to a list.
        /// <para>For a later zoom back</para>
        /// </summary>
        public void ZoomPreviousListSet()
        {
            ///<include file='xmldoc.xml' path='SiGraphic/ZoomPreviousListSet/*' />
            zoomPreviousList.Set();
        }
        /// <summary>Restores the previous zoom state and recalculates.
        /// </summary>
        /// <returns></returns>
        public Boolean ZoomPrevious()
        {
            // Applies the earlier state without redrawing; the result is true while further steps
            // back remain, and false also after a step that reached the first entry.
            return zoomPreviousList.Restore(true);
        }
        /// <summary>Restores the next zoom state and recalculates.
        /// </summary>
        /// <returns></returns>
        public Boolean ZoomNext()
        {
            // Applies the later state without redrawing; the result is true while further steps
            // forward remain, and false also after a step that reached the last entry.
            return zoomPreviousList.Restore(false);
        }
        /// <summary>
        /// Resets the history list for zooming and panning
        /// </summary>
        public void ZoomPreviousReset()
        {
            // The new list starts with the current view as its only entry.
            zoomPreviousList = new ZoomPrevItemList(this);
        }
        /// <summary>
        /// Sets the x axis without grid; the axes object is created if not existing.
        /// </summary>
        public void SetXAxis(Color colorAxis, Color colorText, int textSize, int markLength, float off, int teile, string unit, double conversion)
        {
            // Color.Empty as grid color gives the x axis no grid lines, and drawFormatX then
            // centers its labels.
            if (Axes == null) Axes = new GraficAxes(this);
            Axes.SetXAxis(colorAxis, colorText, textSize, markLength, Color.Empty, DashStyle.Solid, off, teile, unit, conversion);
        }
        /// <summary>
        /// Sets the y axis without grid; the axes object is created if not existing.
        /// </summary>
        public void SetYAxis(Color colorAxis, Color colorText, int textSize, int markLength, float off, int teile, string unit, double conversion)
        {
            if (Axes == null) Axes = new GraficAxes(this);
            Axes.SetYAxis(colorAxis, colorText, textSize, markLength, Color.Empty, DashStyle.Solid, off, teile, unit, conversion);
        }
        /// <summary>
        /// Sets the enabled axes from the settings; the axes object is created if not existing.
        /// </summary>
        /// <param name="settings">The axis settings.</param>
        public void SetAxis(GraficAxes.Settings settings)
        {
            // Only enabled axes are set; a disabled axis keeps whatever an earlier call gave it.
            // The Y1 axis takes its grid color and dash from the Y fields.
            if (Axes == null) Axes = new GraficAxes(this);
            if (settings.xAxisEnabled)
                Axes.SetXAxis(settings.axisColorX, settings.axisColorTextX, settings.textSizeAxis, settings.markLengthAxis, settings.gridColorX, settings.gridDashX, settings.offX, settings.teileX, settings.dimensionUnitX, settings.conversionFactorX);
            if (settings.yAxisEnabled)
                Axes.SetYAxis(settings.axisColorY, settings.axisColorTextY, settings.textSizeAxis, settings.markLengthAxis, settings.gridColorY, settings.gridDashY, settings.offY, settings.teileY, settings.dimensionUnitY, settings.conversionFactorY);
            if (settings.y1AxisEnabled)
                Axes.SetY1Axis(settings.axisColorY1, settings.axisColorTextY1, settings.textSizeAxis, settings.markLengthAxis, settings.gridColorY, settings.gridDashY, settings.offY1, settings.teileY1, settings.dimensionUnitY1, settings.conversionFactorY1);
        }
        /// <summary>
        /// History built by the constructor right after ReInit.
        /// </summary>
        ZoomPrevItemList zoomPreviousList;
        /// <summary>
        /// Draws up to three axes on the panel in panel pixels: x along the bottom margin, y along
        /// the left margin and y1 along the right margin, each with ticks, numeric labels and
        /// optional grid lines. Color.Empty in a Set*Axis call turns that part off, and an axis
        /// with teile 0 is skipped. BitmapToPanel calls DrawAxes with the paint Graphics.
        /// </summary>
        public class GraficAxes
        {
            SiGrafics parent;
            /// <summary>
            /// Graphics of the current DrawAxes call, used by the private helpers.
            /// </summary>
            Graphics g;
            Pen penAxisX;
            Pen penAxisY;
            Pen penAxisY1;
            Brush brushAxisTextX;
            Brush brushAxisTextY;
            Brush brushAxisTextY1;
            Pen penGridX;
            Pen penGridY;
            Pen penGridY1;
            string unitX = string.Empty;
            string unitY = string.Empty;
            string unitY1 = string.Empty;
            int textSizeX;
            int textSizeY;
            int textSizeY1;
            int markLengthX;
            int markLengthY;
            int markLengthY1;
            /// <summary>
            /// World offsets subtracted before labelling, so the label 0 sits at the world value of
            /// the offset; the tooltip uses offAX and offAY the same way.
            /// </summary>
            float offAX;
            float offAY;
            float offAY1;
            /// <summary>
            /// Number of parts the frame is divided into to choose the tick step; 0 disables that
            /// axis.
            /// </summary>
            int teileX;
            int teileY;
            int teileY1;
            public float OffAX { get { return offAX; } set { offAX = value; } }
            public float OffAY { get { return offAY; } set { offAY = value; } }
            public float ConversionX { get { return conversionX; } set { conversionX = value; } }
            public float ConversionY { get { return conversionY; } set { conversionY = value; } }
            /// <summary>
            /// Stay true when the last drawing of the axis placed no tick.
            /// </summary>
            bool maxZoomX = true;
            bool maxZoomY = true;
            /// <summary>
            /// Multiply world values for the labels; the tick step is chosen in converted units and
            /// divided back to world units.
            /// </summary>
            float conversionX = 1f, conversionY = 1f, conversionY1 = 1f;

            System.Drawing.Font drawFontX;
            System.Drawing.Font drawFontY;
            System.Drawing.Font drawFontY1;

            StringFormat drawFormatX;
            StringFormat drawFormatY;
            StringFormat drawFormatY1;
            /// <summary>
            /// Input for SetAxis: the enabled flags pick which axes are set, Color.Empty grid
            /// colors mean no grid, and the teile values give the division count per axis.
            /// </summary>
            public class Settings
            {
                public bool xAxisEnabled = true;
                public bool yAxisEnabled = true;
                public bool y1AxisEnabled = false;

                public string dimensionUnitX = "m";
                public string dimensionUnitY = "m";
                public string dimensionUnitY1 = "m";
                public double conversionFactorX = 1.0;
                public double conversionFactorY = 1.0;
                public double conversionFactorY1 = 1.0;
                public int teileX = 5;
                public int teileY = 5;
                public int teileY1 = 5;
                public int textSizeAxis = 10;
                public int markLengthAxis = 8;
                public System.Drawing.Color axisColorX = System.Drawing.Color.White;
                public System.Drawing.Color axisColorY = System.Drawing.Color.White;
                public System.Drawing.Color axisColorY1 = System.Drawing.Color.White;
                public System.Drawing.Color axisColorTextX = System.Drawing.Color.White;
                public System.Drawing.Color axisColorTextY = System.Drawing.Color.White;
                public System.Drawing.Color axisColorTextY1 = System.Drawing.Color.White;
                public System.Drawing.Color gridColorX = System.Drawing.Color.Empty;
                public System.Drawing.Color gridColorY = System.Drawing.Color.Empty;
                public DashStyle gridDashX = System.Drawing.Drawing2D.DashStyle.Solid;
                public DashStyle gridDashY = System.Drawing.Drawing2D.DashStyle.Solid;
                public float offX = 0.0f;
                public float offY = 0.0f;
                public float offY1 = 0.0f;
            }
            public GraficAxes(SiGrafics parent) 
            { 
                this.parent = parent;
            }

            /// <summary>
            /// Empty colors store null so the drawing code skips that part. With a grid the labels
            /// start at their tick (Near); without one they are centered on it.
            /// </summary>
            public void SetXAxis(Color colorAxis, Color colorText, int textSize, int markLength, Color colorGrid, DashStyle dashGrid, float off, int teile, string unit, double conversion)
            {
                if (colorAxis != System.Drawing.Color.Empty)
                    this.penAxisX = new System.Drawing.Pen(colorAxis);
                else this.penAxisX = null;
                if (colorText != System.Drawing.Color.Empty)
                    this.brushAxisTextX = new System.Drawing.SolidBrush(colorText);
                else this.brushAxisTextX = null;
                if (colorGrid != System.Drawing.Color.Empty)
                {
                    this.penGridX = new System.Drawing.Pen(colorGrid);
                    this.penGridX.DashStyle = dashGrid;
                }
                else this.penGridX = null;
                this.textSizeX = textSize;
                this.markLengthX = markLength;
                this.offAX = off;
                this.teileX = teile;
                this.unitX = unit;
                this.conversionX = (float)conversion;
                // The size goes to the Font constructor, whose default unit is the point.
                drawFontX = new Font("Arial", this.textSizeX, System.Drawing.FontStyle.Regular);
                drawFormatX = new StringFormat();
                if (this.penGridX != null)
                    drawFormatX.Alignment = StringAlignment.Near;
                else
                    drawFormatX.Alignment = StringAlignment.Center;
            }
            public void SetYAxis(Color colorAxis, Color colorText, int textSize, int markLength, Color colorGrid, DashStyle dashGrid, float off, int teile, string unit, double conversion)
            {
                if (colorAxis != System.Drawing.Color.Empty)
                    this.penAxisY = new System.Drawing.Pen(colorAxis);
                else this.penAxisY = null;
                if (colorText != System.Drawing.Color.Empty)
                    this.brushAxisTextY = new System.Drawing.SolidBrush(colorText);
                else this.brushAxisTextY = null;
                if (colorGrid != System.Drawing.Color.Empty)
                {
                    this.penGridY = new System.Drawing.Pen(colorGrid);
                    this.penGridY.DashStyle = dashGrid;
                }
                else this.penGridY = null;
                this.textSizeY = textSize;
                this.markLengthY = markLength;
                this.offAY = off;
                this.teileY = teile;
                this.unitY = unit;
                this.conversionY = (float)conversion;
                drawFontY = new Font("Arial", this.textSizeY, System.Drawing.FontStyle.Regular);
                drawFormatY = new StringFormat();
                // Y labels end at their anchor, which DrawYAxis places 4 pixels left of the axis.
                drawFormatY.Alignment = StringAlignment.Far;
            }
            public void SetY1Axis(Color colorAxis, Color colorText, int textSize, int markLength, Color colorGrid, DashStyle dashGrid, float off, int teile, string unit, double conversion)
            {
                if (colorAxis != System.Drawing.Color.Empty)
                    this.penAxisY1 = new System.Drawing.Pen(colorAxis);
                else this.penAxisY1 = null;
                if (colorText != System.Drawing.Color.Empty)
                    this.brushAxisTextY1 = new System.Drawing.SolidBrush(colorText);
                else this.brushAxisTextY1 = null;
                if (colorGrid != System.Drawing.Color.Empty)
                {
                    this.penGridY1 = new System.Drawing.Pen(colorGrid);
                    this.penGridY1.DashStyle = dashGrid;
                }
                else this.penGridY1 = null;
                this.textSizeY1 = textSize;
                this.markLengthY1 = markLength;
                this.offAY1 = off;
                this.teileY1 = teile;
                this.unitY1 = unit;
                this.conversionY1 = (float)conversion;
                drawFontY1 = new Font("Arial", this.textSizeY1, System.Drawing.FontStyle.Regular);
                drawFormatY1 = new StringFormat();
                // Y1 labels start at their anchor, 4 pixels right of the right axis.
                drawFormatY1.Alignment = StringAlignment.Near;
            }
            public GraficAxes Clone()
            {
                // Pens, brushes, fonts and formats are cloned so the copy can be changed and
                // disposed on its own; numbers and strings are copied.
                GraficAxes gax = new GraficAxes(parent);
                if (this.penAxisX != null)
                    gax.penAxisX = (Pen)(this.penAxisX.Clone());
                if (this.penAxisY != null)
                    gax.penAxisY = (Pen)(this.penAxisY.Clone());
                if (this.brushAxisTextX != null)
                    gax.brushAxisTextX = (Brush)(this.brushAxisTextX.Clone());
                if (this.brushAxisTextY != null)
                    gax.brushAxisTextY = (Brush)(this.brushAxisTextY.Clone());
                if (this.penGridX != null)
                    gax.penGridX = (Pen)(this.penGridX.Clone());
                if (this.penGridY != null)
                    gax.penGridY = (Pen)(this.penGridY.Clone());
                if (this.penAxisY1 != null)
                    gax.penAxisY1 = (Pen)(this.penAxisY1.Clone());
                if (this.brushAxisTextY1 != null)
                    gax.brushAxisTextY1 = (Brush)(this.brushAxisTextY1.Clone());
                if (this.penGridY1 != null)
                    gax.penGridY1 = (Pen)(this.penGridY1.Clone());
                gax.textSizeX = this.textSizeX;
                gax.textSizeY = this.textSizeY;
                gax.markLengthX = this.markLengthX;
                gax.markLengthY = this.markLengthY;
                gax.offAX = this.offAX;
                gax.offAY = this.offAY;
                gax.teileX = this.teileX;
                gax.teileY = this.teileY;
                gax.unitX = this.unitX;
                gax.unitY = this.unitY;
                gax.maxZoomX = this.maxZoomX;
                gax.maxZoomY = this.maxZoomY;

                gax.conversionX = this.conversionX;
                gax.conversionY = this.conversionY;
                gax.textSizeY1 = this.textSizeY1;
                gax.markLengthY1 = this.markLengthY1;
                gax.offAY1 = this.offAY1;
                gax.teileY1 = this.teileY1;
                gax.unitY1 = this.unitY1;
                gax.conversionY1 = this.conversionY1;

                if (this.drawFontX != null)
                    gax.drawFontX = (Font)(this.drawFontX.Clone());
                if (this.drawFontY != null)
                    gax.drawFontY = (Font)(this.drawFontY.Clone());
                if (this.drawFontY1 != null)
                    gax.drawFontY1 = (Font)(this.drawFontY1.Clone());
                if (this.drawFormatX != null)
                    gax.drawFormatX = (StringFormat)(this.drawFormatX.Clone());
                if (this.drawFormatY != null)
                    gax.drawFormatY = (StringFormat)(this.drawFormatY.Clone());
                if (this.drawFormatY1 != null)
                    gax.drawFormatY1 = (StringFormat)(this.drawFormatY1.Clone());
                return gax;
            }

            /// <summary>
            /// Special DrawLine method to be used for drawing the grid in red or black, because the grid is based on the bitmap, not the panel itself. 
            /// The panel is painted with white if painting in black, or black if painting in white.
            /// </summary>
            /// <param name="pen"></param>
            /// <param name="p"></param>
            /// <param name="p1"></param>
            private void DrawLineToPanel(Pen pen, PointF p, PointF p1)
            {
                // A pen within 20 of the panel color in every channel is inverted to stay visible:
                // grid (10, 10, 10) on a black panel becomes (245, 245, 245). The new color is
                // written into the pen itself, so it stays for later calls.
                Color penColor = pen.Color;
                if (Math.Abs(penColor.R - this.parent.panelColor.R) < 20 && Math.Abs(penColor.G - this.parent.panelColor.G) < 20 && Math.Abs(penColor.B - this.parent.panelColor.B) < 20)
                {
                    penColor = Color.FromArgb(255 - penColor.R, 255 - penColor.G, 255 - penColor.B);
                    pen.Color = penColor;
                }
                // Uses the parent's panel mapping, not the bitmap mapping, because the axes are
                // drawn on the panel.
                Point dp = this.parent.PanelPoint(p), dp1 = this.parent.PanelPoint(p1);
                this.g.DrawLine(pen, dp.X, dp.Y, dp1.X, dp1.Y);
            }

            /// <summary>
            /// Special DrawText method to be used for drawing the grid and axis text in red or black, because the grid is based on the bitmap, not the panel itself. 
            /// The panel is painted with white if painting in black, or black if painting in white.
            /// </summary>
            /// <param name="s"></param>
            /// <param name="font"></param>
            /// <param name="brush"></param>
            /// <param name="f1"></param>
            /// <param name="f2"></param>
            /// <param name="sf"></param>
            private void DrawText(string s, Font font, Brush brush, float f1, float f2, StringFormat sf)
            {
                // The brush must be a SolidBrush, which is what the Set*Axis methods create. A
                // color close to the panel color is inverted as in DrawLineToPanel, but through a
                // new brush, so the stored brush stays unchanged.
                Color colBrush = ((SolidBrush)brush).Color;
                Brush tmpBrush = null;
                if (Math.Abs(colBrush.R - this.parent.panelColor.R) < 20 && Math.Abs(colBrush.G - this.parent.panelColor.G) < 20 && Math.Abs(colBrush.B - this.parent.panelColor.B) < 20)
                {
                    colBrush = Color.FromArgb(255 - colBrush.R, 255 - colBrush.G, 255 - colBrush.B);
                    tmpBrush = new SolidBrush(colBrush);
                    brush = tmpBrush;
                }
                this.g.DrawString(s, font, brush, f1, f2, sf);
                if (tmpBrush != null) tmpBrush.Dispose();
            }

            public void DrawAxes(Graphics g)
            {
                try
                {
                    // An exception in one axis skips the remaining axes for this paint without
                    // reaching the caller.
                    this.g = g;
                    DrawXAxis();
                    DrawYAxis();
                    DrawY1Axis();
                }
                catch (Exception) { }
            }

            private void DrawXAxis()
            {
                if (teileX == 0) return;
                this.maxZoomX = true;
                // p starts at the lower-left frame corner and moves to the lower-right one, where
                // the axis line ends.
                Point p = new Point(this.parent.Randl, this.parent.panelHeight - this.parent.Randu);
                PointF r = this.parent.OrgPointF(p);
                p.X = this.parent.panelWidth - this.parent.Randr;
                PointF rg = this.parent.OrgPointF(p);

                if (penAxisX != null) this.g.DrawLine(penAxisX, new Point(this.parent.Randl, p.Y), p);
                float rpx = this.parent.OrgValueX(this.parent.Randl) - this.offAX;
                float rpy = this.parent.OrgValueY(this.parent.panelHeight - this.parent.Randu) - this.offAY;
                // Raw tick step in converted label units: the world width of the frame divided
                // into teileX parts.
                float stepx = (this.parent.OrgValueX(this.parent.panelWidth - this.parent.Randr) - this.offAX - rpx) / teileX * this.conversionX;
                float abs = stepx;
                int j = 0;

                // Normalizes the step to a mantissa between 1 and 10 and counts the decimal
                // exponent in j, positive for small steps: 0.0346 becomes 3.46 with j = 2, and 346
                // becomes 3.46 with j = -2.
                while (Math.Abs(abs) > 10.0)
                {
                    abs /= 10;
                    j--;
                }
                while (Math.Abs(abs) < 1.0)
                {
                    abs *= 10;
                    j++;
                }
                // The mantissa is truncated to a whole digit, scaled back and divided by the
                // conversion to get a world step: 0.0346 gives 3/100 = 0.03 with two label
                // decimals, 346 gives 300 with none, and 1.46 gives 1.
                int anzNachkomma = Math.Max(0, j);
                stepx = (int)abs / (float)Math.Pow(10.0, j) / this.conversionX;
                PointF ps = new PointF(), pl;
                // Tick indices run from just left of the frame to 60 pixels short of its right
                // edge, leaving room for the unit text drawn there.
                int minrx = (int)((this.parent.OrgValueX(this.parent.Randl) - this.offAX) / stepx) - 1;
                int maxrx = (int)((this.parent.OrgValueX(this.parent.panelWidth - this.parent.Randr - 60) - this.offAX) / stepx) + 1;
                for (int i = minrx; i < maxrx; i++)
                {
                    // Tick i lies at world x = stepx·i + offAX, so ticks sit on whole multiples of
                    // the step counted from the offset, and the label shows stepx·i times the
                    // conversion.
                    r = new PointF(stepx * i, rpy + this.offAY);
                    rg = new PointF(r.X, r.Y);
                    pl = new PointF(r.X, r.Y);
                    // Indices brought in by the ±1 padding of minrx and maxrx but outside the
                    // range are skipped or end the loop here.
                    if (r.X + this.offAX > this.parent.OrgValueX(this.parent.panelWidth - this.parent.Randr - 60)) break;
                    if (r.X + this.offAX < this.parent.OrgValueX(this.parent.Randl)) continue;
                    rg.Y = (float)(this.parent.OrgValueY(this.parent.panelHeight - this.parent.Randu - this.markLengthX));
                    // Tick mark of markLengthX pixels drawn upward from the axis line.
                    if (penAxisX != null) this.g.DrawLine(penAxisX, new System.Drawing.Point(this.parent.PanelValueX(r.X + this.offAX), p.Y), new System.Drawing.Point(this.parent.PanelValueX(r.X + this.offAX), p.Y - this.markLengthX));
                    if (penGridX != null)
                    {
                        // The grid line spans the full panel height, margins included.
                        float lowerVal = this.parent.OrgValueY(0);
                        float upperVal = this.parent.OrgValueY(this.parent.panelHeight);
                        this.DrawLineToPanel(penGridX, new System.Drawing.PointF(r.X + this.offAX, lowerVal), new System.Drawing.PointF(rg.X + this.offAX, upperVal));
                    }
                    if (this.brushAxisTextX != null)
                    {
                        Point dpas1 = this.parent.PanelPoint(new PointF(pl.X + this.offAX, pl.Y));
                        ps.X = dpas1.X;
                        ps.Y = dpas1.Y;
                        // Labels sit 4 pixels below the axis line at the tick's panel x.
                        this.DrawText(SiBase.DoubleToString(r.X * this.conversionX, anzNachkomma), this.drawFontX, this.brushAxisTextX, ps.X, p.Y + 4, this.drawFormatX);
                    }
                    this.maxZoomX = false;
                }
                // Unit text at the right end of the axis, in the space kept free by the 60-pixel
                // gap.
                if (this.brushAxisTextX != null) this.DrawText(this.unitX, this.drawFontX, this.brushAxisTextX, this.parent.panelWidth - this.parent.Randr, p.Y + 4, this.drawFormatX);
            }

            /// <summary>
            /// Draws the Y axis on the left side.
            /// </summary>
            private void DrawYAxis()
            {
                if (teileY == 0) return;
                this.maxZoomY = true;
                // p starts at the lower-left frame corner and moves up to the top edge at rando;
                // the axis runs between them along the left margin.
                Point p = new Point(this.parent.Randl, this.parent.panelHeight - this.parent.Randu);
                PointF r = this.parent.OrgPointF(p);
                p.Y = this.parent.Rando;
                PointF rg = this.parent.OrgPointF(p);
                if (penAxisY != null) this.g.DrawLine(penAxisY, new Point(p.X, this.parent.panelHeight - this.parent.Randu), p);
                float rpx = this.parent.OrgValueX(this.parent.Randl) - this.offAX;
                float rpy = this.parent.OrgValueY(this.parent.panelHeight - this.parent.Randu) - this.offAY;
                // Step choice as on the x axis, from the world height of the frame divided into
                // teileY parts.
                float stepy = (this.parent.OrgValueY(this.parent.Rando) - this.offAY - rpy) / teileY * this.conversionY;
                float abs = stepy;
                int j = 0;
                while (Math.Abs(abs) > 10.0)
                {
                    abs /= 10;
                    j--;
                }
                while (Math.Abs(abs) < 1.0)
                {
                    abs *= 10;
                    j++;
                }
                int anzNachkomma = Math.Max(0, j);
                stepy = (int)abs / (float)Math.Pow(10.0, j) / this.conversionY;
                PointF pl = new PointF(), ps;
                int rmin = (int)((this.parent.OrgValueY(this.parent.panelHeight - this.parent.Randu) - this.offAY) / stepy) - 1;
                // The range ends 30 pixels below the top frame edge, leaving room for the unit
                // text at the top.
                int rmax = (int)((this.parent.OrgValueY(this.parent.Rando + 30) - this.offAY) / stepy) + 1;
                for (int i = rmin; i < rmax; i++)
                {
                    r = new PointF(rpx + this.offAX, stepy * i);
                    ps = new PointF(r.X, r.Y);
                    rg = new PointF(r.X, r.Y);
                    if (r.Y + this.offAY > this.parent.OrgValueY(this.parent.Rando + 30)) break;
                    if (r.Y + this.offAY < this.parent.OrgValueY(this.parent.panelHeight - this.parent.Randu)) continue;
                    // Tick mark of markLengthY pixels drawn rightward from the axis into the
                    // frame.
                    ps.X = this.parent.OrgValueX(this.parent.Randl + this.markLengthY);
                    if (penAxisY != null)
                        this.g.DrawLine(penAxisY, new Point(p.X, this.parent.PanelValueY(r.Y + this.offAY)), new Point(p.X + this.markLengthY, this.parent.PanelValueY(ps.Y + this.offAY)));
                    if (penGridY != null)
                    {
                        // Grid line across the full panel width, margins included.
                        float leftVal = this.parent.OrgValueX(0);
                        float rightVal = this.parent.OrgValueX(this.parent.panelWidth);
                        this.DrawLineToPanel(penGridY, new PointF(leftVal, r.Y + this.offAY), new PointF(rightVal, ps.Y + this.offAY));
                    }
                    if (this.brushAxisTextY != null)
                    {
                        Point dpas1 = this.parent.PanelPoint(new PointF(rg.X, rg.Y + this.offAY));
                        pl.X = dpas1.X;
                        pl.Y = dpas1.Y;
                        // Labels are raised above their tick row by 1.5 text sizes when the x grid
                        // is on, otherwise by 0.75, and drawn right-aligned 4 pixels left of the
                        // axis.
                        if (penGridX != null)
                            pl.Y -= (float)(1.5 * this.textSizeY);
                        else
                            pl.Y -= (float)(0.75 * this.textSizeY);
                        this.DrawText(SiBase.DoubleToString(r.Y * this.conversionY, anzNachkomma), this.drawFontY, this.brushAxisTextY, (float)(p.X - 4), pl.Y, this.drawFormatY);
                    }
                    this.maxZoomY = false;
                }
                // Unit text right-aligned at the top-left corner of the frame.
                if (this.brushAxisTextY != null) this.DrawText(this.unitY, this.drawFontY, this.brushAxisTextY, (float)(this.parent.randl - 4), this.parent.rando, this.drawFormatY);
            }
            private void DrawY1Axis()
            {
                if (teileY1 == 0) return;
                // Same construction as DrawYAxis on the right frame edge with the Y1 settings; it
                // draws no grid lines and leaves maxZoomY alone.
                Point p = new Point(this.parent.panelWidth - this.parent.Randr, this.parent.panelHeight - this.parent.Randu);
                PointF r = this.parent.OrgPointF(p);
                p.Y = this.parent.Rando;
                PointF rg = this.parent.OrgPointF(p);
                p.X = this.parent.panelWidth - this.parent.Randr;
                if (penAxisY1 != null) this.g.DrawLine(penAxisY1, new Point(p.X, this.parent.panelHeight - this.parent.Randu), p);
                float rpx = this.parent.OrgValueX(this.parent.panelWidth - this.parent.Randr) - this.offAX;
                float rpy = this.parent.OrgValueY(this.parent.panelHeight - this.parent.Randu) - this.offAY1;
                float stepy = (this.parent.OrgValueY(this.parent.Rando) - this.offAY1 - rpy) / teileY1 * this.conversionY1;
                float abs = stepy;
                int j = 0;
                while (Math.Abs(abs) > 10.0)
                {
                    abs /= 10;
                    j--;
                }
                while (Math.Abs(abs) < 1.0)
                {
                    abs *= 10;
                    j++;
                }
                int anzNachkomma = Math.Max(0, j);
                stepy = (int)abs / (float)Math.Pow(10.0, j) / this.conversionY1;
                PointF pl = new PointF(), ps;
                int rmin = (int)((this.parent.OrgValueY(this.parent.panelHeight - this.parent.Randu) - this.offAY1) / stepy) - 1;
                int rmax = (int)((this.parent.OrgValueY(this.parent.Rando + 30) - this.offAY1) / stepy) + 1;
                for (int i = rmin; i < rmax; i++)
                {
                    // Only the Y parts of r, ps and rg matter below; r.Y is the tick value.
                    r = new PointF(rpx + this.offAX, stepy * i);
                    ps = new PointF(r.X, r.Y);
                    rg = new PointF(r.X, r.Y);
                    if (r.Y + this.offAY1 > this.parent.OrgValueY(this.parent.Rando + 30)) break;
                    if (r.Y + this.offAY1 < this.parent.OrgValueY(this.parent.panelHeight - this.parent.Randu)) continue;
                    ps.X = this.parent.OrgValueX(this.parent.panelWidth - this.parent.Randr - this.markLengthY1);
                    if (penAxisY1 != null)
                        this.g.DrawLine(penAxisY1, new Point(p.X - this.markLengthY1, this.parent.PanelValueY(r.Y + this.offAY1)), new Point(p.X, this.parent.PanelValueY(ps.Y + this.offAY1)));
                    if (this.brushAxisTextY1 != null)
                    {
                        Point dpas1 = this.parent.PanelPoint(new PointF(rg.X, rg.Y + this.offAY1));
                        pl.X = dpas1.X;
                        pl.Y = dpas1.Y;
                        // The larger lift applies only when the x grid is on and both y axes use
                        // the same conversion.
                        if (penGridX != null && this.conversionY == this.conversionY1)
                            pl.Y -= (float)(1.5 * this.textSizeY1);
                        else
                            pl.Y -= (float)(0.75 * this.textSizeY1);
                        this.DrawText(SiBase.DoubleToString(r.Y * this.conversionY1, anzNachkomma), this.drawFontY1, this.brushAxisTextY1, (float)(p.X + 4), pl.Y, this.drawFormatY1);
                    }
                }
                // Unit text at the top of the right axis, left-aligned 4 pixels to its right.
                if (this.brushAxisTextY1 != null)
                    this.DrawText(this.unitY1, this.drawFontY1, this.brushAxisTextY1, (float)(p.X + 4), (float)p.Y, this.drawFormatY1);
            }
        }
    }
}
