/*
 * Loads the control's interface texts from a language XML node, lists the operation modes and step
 * states of drawing operations, and tracks the snap point under the cursor. UpdateLanguage keeps
 * the node and overwrites each text field through one Translater, one key per field.
 * ClassSnapControl holds the current snap mode, its 3D source point and the panel pixel where a
 * frame is shown. Its update is called with each new snap result and erases the previous frame by
 * drawing it again before drawing the new one, because the frames are drawn reversibly on the
 * screen.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ZalvaVia;
using System.Xml;
using SiGraphic;
using SiReferences;
using System.Drawing;

namespace SiDraw
{
    public partial class UserGraphics
    {
        /// <summary>
        /// Each field is passed by ref so the Translater can replace its value in place; the keys
        /// mostly match the field names.
        /// </summary>
        public void UpdateLanguage(XmlNode node)
        {
            // Stored before the try block, so the node is kept even when translation fails part
            // way.
            languageNode = node;  // saves the current language node

            // The calls run in sequence, so an exception part way leaves the earlier fields
            // translated and the later ones with their previous text; only NullReferenceException
            // is caught, any other exception reaches the caller.
            try
            {
                Translater translater = new Translater(node);

                translater.Translate(ref txtCommand, "txtCommand");
                translater.Translate(ref txtLine, "txtLine");
                translater.Translate(ref txtPolyline, "txtPolyline");
                translater.Translate(ref txtArc, "txtArc");
                translater.Translate(ref txtCircle, "txtCircle");
                translater.Translate(ref txtRectangle, "txtRectangle");
                translater.Translate(ref txtText, "txtText");
                translater.Translate(ref txtDimension, "txtDimension");
                translater.Translate(ref txtErase, "txtErase");
                translater.Translate(ref txtMove, "txtMove");
                translater.Translate(ref txtMoveDimText, "txtMoveDimText");
                translater.Translate(ref txtRotate, "txtRotate");
                translater.Translate(ref txtAlign, "txtAlign");
                translater.Translate(ref txtTrim, "txtTrim");
                translater.Translate(ref txtStretch, "txtStretch");
                translater.Translate(ref txtSmooth, "txtSmooth");
                translater.Translate(ref txtDx, "txtDx");
                translater.Translate(ref txtDy, "txtDy");
                translater.Translate(ref txtDistance, "txtDistance");
                translater.Translate(ref txtAngle, "txtAngle");
                translater.Translate(ref txtLayer, "txtLayer");
                translater.Translate(ref txtLayers, "txtLayers");
                translater.Translate(ref txtName, "txtName");
                translater.Translate(ref txtColor, "txtColor");
                translater.Translate(ref txtVertex, "txtVertex");
                translater.Translate(ref txtVerteces, "txtVerteces");
                translater.Translate(ref txtLength, "txtLength");
                translater.Translate(ref txtSegment, "txtSegment");
                translater.Translate(ref txtValue, "txtValue");
                translater.Translate(ref txtStartAngle, "txtStartAngle");
                translater.Translate(ref txtEndAngle, "txtEndAngle");
                translater.Translate(ref txtOrtho, "txtOrtho");
                translater.Translate(ref txtOpen, "txtOpen");
                translater.Translate(ref txtClosed, "txtClosed");

                // string constants

                translater.Translate(ref txtCmdPoint, "txtCmdPoint");
                translater.Translate(ref txtCmdLine, "txtCmdLine");
                translater.Translate(ref txtCmdPolyline, "txtCmdPolyline");
                translater.Translate(ref txtCmdCircle, "txtCmdCircle");
                translater.Translate(ref txtCmdArc3P, "txtCmdArc3P");
                translater.Translate(ref txtCmdText, "txtCmdText");
                translater.Translate(ref txtCmdRectangle, "txtCmdRectangle");
                translater.Translate(ref txtCmdDimAligned, "txtCmdDimAligned");
                translater.Translate(ref txtCmdDimOrtho, "txtCmdDimOrtho");
                translater.Translate(ref txtCmdMove, "txtCmdMove");
                translater.Translate(ref txtCmdMoveDimText, "txtCmdMoveDimText");
                translater.Translate(ref txtCmdErase, "txtCmdErase");
                translater.Translate(ref txtCmdCopy, "txtCmdCopy");
                translater.Translate(ref txtCmdRotate, "txtCmdRotate");
                translater.Translate(ref txtCmdAlign, "txtCmdAlign");
                translater.Translate(ref txtCmdTrim, "txtCmdTrim");
                translater.Translate(ref txtCmdStretch, "txtCmdStretch");
                translater.Translate(ref txtCmdMerge, "txtCmdMerge");
                translater.Translate(ref txtCmdProperties, "txtCmdProperties");
                translater.Translate(ref txtCmdDistance, "txtCmdDistance");
                translater.Translate(ref txtCmdSmooth, "txtCmdSmooth");
                translater.Translate(ref txtCmdImage, "txtCmdImage");
                translater.Translate(ref txtCmdExplode, "txtCmdExplode");
                translater.Translate(ref txtCmdScale, "txtCmdScale");
                translater.Translate(ref txtCmdSave, "txtCmdSave");
                translater.Translate(ref txtCmdSaveAs, "txtCmdSaveas");
                translater.Translate(ref txtCmdOpen, "txtOpen");

                // commands

                translater.Translate(ref txtFirstPoint, "txtFirstPoint");
                translater.Translate(ref txtSecondPoint, "txtSecondPoint");
                translater.Translate(ref txtThirdPoint, "txtThirdPoint");
                translater.Translate(ref txtNextPoint, "txtNextPoint");
                translater.Translate(ref txtToPoint, "txtToPoint");
                translater.Translate(ref txtFromPoint, "txtFromPoint");
                translater.Translate(ref txtBasePoint, "txtBasePoint");
                translater.Translate(ref txtCenterPoint, "txtCenterPoint");
                translater.Translate(ref txtRadius, "txtRadius");
                translater.Translate(ref txtSetPoint, "txtSetPoint");
                translater.Translate(ref txtInsertionPoint, "txtInsertionPoint");
                translater.Translate(ref txtSelectFirstPointOfDimension, "txtSelectFirstPointOfDimension");
                translater.Translate(ref txtSelectSecondPointOfDimension, "txtSelectSecondPointOfDimension");
                translater.Translate(ref txtSelectPositionOfDimension, "txtSelectPositionOfDimension");
                translater.Translate(ref txtSelectObjectsToErase, "txtSelectObjectsToErase");
                translater.Translate(ref txtSelectObject, "txtSelectObject");
                translater.Translate(ref txtSelectObjects, "txtSelectObjects");
                translater.Translate(ref txtSelectTrimObjects, "txtSelectTrimObjects");
                translater.Translate(ref txtSelectDimension, "txtSelectDimension");
                translater.Translate(ref txtPickObjectToTrim, "txtPickObjectToTrim");
                translater.Translate(ref txtSelectObjectsToMerge, "txtSelectObjectsToMerge");
                translater.Translate(ref txtSelectPolyline, "txtSelectPolyline");
                translater.Translate(ref txtDistanceFromPoint, "txtDistanceFromPoint");
                translater.Translate(ref txtFirstCorner, "txtFirstCorner");
                translater.Translate(ref txtOtherCorner, "txtOtherCorner");
                translater.Translate(ref txtFirstReferencePoint, "txtFirstReferencePoint");
                translater.Translate(ref txtFirstTargetPoint, "txtFirstTargetPoint");
                translater.Translate(ref txtSecondReferencePoint, "txtSecondReferencePoint");
                translater.Translate(ref txtSecondTargetPoint, "txtSecondTargetPoint");
                translater.Translate(ref txtScaleFactor, "txtScaleFactor");
                translater.Translate(ref txtFirstPointOfMirrorAxis, "txtFirstPointOfMirrorAxis");
                translater.Translate(ref txtSecondPointOfMirrorAxis, "txtSecondPointOfMirrorAxis");
                translater.Translate(ref txtInsertText, "txtInsertText");
                translater.Translate(ref txtTextsize, "txtTextsize");
                translater.Translate(ref txtRotateByAngle, "txtRotateByAngle");
                translater.Translate(ref txtPointToDefineAngle, "txtPointToDefineAngle");
                translater.Translate(ref txtPickPointToMove, "txtPickPointToMove");
                translater.Translate(ref txtPickPositionToInsertVertex, "txtPickPositionToInsertVertex");
                translater.Translate(ref txtPickVertexToRemove, "txtPickVertexToRemove");
                translater.Translate(ref txtSelectPolyToSmooth, "txtSelectPolyToSmooth");
                translater.Translate(ref txtSelectPoint, "txtSelectPoint");
                translater.Translate(ref txtSaveDrawingAs, "txtSaveDrawingAs");
                translater.Translate(ref txtDrawing, "txtDrawing");
                translater.Translate(ref txtOpenDrawing, "txtOpenDrawing");
                translater.Translate(ref txtChangeLayer, "txtChangeLayer");
                translater.Translate(ref txtOk, "txtOk");
                translater.Translate(ref txtCancel, "txtCancel");
                translater.Translate(ref txtSelectedLayerIsLocked, "txtSelectedLayerIsLocked");
                // From here the keys are the snap dialog's control names without the txt prefix,
                // such as checkBoxEndPoint, so the language XML must use those names.
                translater.Translate(ref txtTitleFormSnap, "titleFormSnap");
                translater.Translate(ref txtCheckBoxEndPoint, "checkBoxEndPoint");
                translater.Translate(ref txtCheckBoxIntersection, "checkBoxIntersection");
                translater.Translate(ref txtCheckBoxMidPoint, "checkBoxMidPoint");
                translater.Translate(ref txtCheckBoxNearest, "checkBoxNearest");
                translater.Translate(ref txtcheckBoxCenter, "checkBoxCenter");
                translater.Translate(ref txtCheckBoxPerpend, "checkBoxPerpend");
                translater.Translate(ref txtCheckBoxTangent, "checkBoxTangent");
                translater.Translate(ref txtCheckBoxPoint, "checkBoxPoint");
                translater.Translate(ref txtCheckBoxScanPoint, "checkBoxScanPoint");
                translater.Translate(ref txtButtonAllOff, "buttonAllOff");
                translater.Translate(ref txtButtonAllOn, "buttonAllOn");
                translater.Translate(ref txtButtonClose, "buttonClose");
            }
            catch (NullReferenceException)
            {
                // this one can be ignored since this is the case when there is no XmlNode passed
            }
        }

        /// <summary>
        /// Operation modes.
        /// </summary>
        public enum OperationMode
        {
            /// <summary>
            /// None is the value 0 and so the default of any OperationMode field. The members take
            /// consecutive implicit values, so inserting one in the middle shifts the numbers of
            /// all later members.
            /// </summary>
            None,

            // Get data
            GetPoint,
            GetAngle,
            GetDistance,
            GetReal,
            GetInt,
            GetText,
            SelectOneObject,
            SelectPosition,
            SelectWindow,
            SelectGeoObjects,

            // Construction
            Line,
            Arc3P,
            Circle,
            Polyline,
            Point,
            Text,
            Rectangle,
            DimensionManualHor,
            DimensionManualVert,
            DimensionManualAlign,
            InsertImage,

            // Manipulation
            Erase,
            Move,
            Copy,
            Rotate,
            Mirror,
            Scale,
            Align,
            MoveDimText,
            Trim,
            InsertVertex,
            RemoveVertex,
            Stretch,
            Merge,
            PolySmooth,
            Explode,

            // Other
            Properties,
            Distance,
            ShowInfo,
            Save,
            SaveAs, 
            Open,
            Print,
        };

        /// <summary>
        /// Information of operation status of the actual operation mode.
        /// </summary>
        public enum OperationState
        {
            /// <summary>
            /// None is 0 and the default; the rest follow in declaration order, so comparing states
            /// by value orders them First, Second, Third, Fourth, Next, Last, Finished, Cancelled.
            /// </summary>
            None,
            First,
            Second,
            Third,
            Fourth,
            Next,
            Last,
            Finished,
            Cancelled
        }

        private delegate void SetTextCallback(Control control, string text);

        /// <summary>
        /// Control to show panel with coordinates.
        /// </summary>
        public class ClassSnapControl
        {
            /// <summary>
            /// parent and panel turn panel pixels into screen coordinates in
            /// DrawReversibleSnapPoint; graf turns drawing coordinates into panel pixels in update.
            /// </summary>
            public UserControl parent;
            public Panel panel;
            public SiGrafics graf;

            // current snap mode
            public SnapMode mode;

            // 3-dimensional point
            public SiPoint3d pOrg = new SiPoint3d();

            // 2-dimensional screen point
            public Point p = new Point(-1, -1);

            // modi de procedur
            public enum SnapMode
            {
                // keine Abfrage
                None = 0,

                // Scanpunkt
                ScanPoint = 1,

                // Endpunkt
                EndPoint = 2,

                // Schnittpunkt/Knickpunkt
                Intersection = 4,

                // Mittelpunkt
                MidPoint = 8,

                // Naehester Punkt
                Nearest = 16,

                // Punkt
                Point = 32,

                // Mittelpunkt
                Center = 64,

                // Quadrant (Viertelkreis)
                Quadrant = 128,

                // Fusspunkt(senkrecht)
                PerpendTo = 256,

                // Tangentenpunkt
                Tangent = 512,

                // Punktobjekt
                Sending = Point,
            }

            /// <summary>
            /// Konstruktion
            /// </summary>

            public ClassSnapControl(UserControl par, Panel pan, SiGrafics gra)
            {
                // Only stores the references; mode starts as None and p as (-1, -1), meaning no
                // frame is on screen.
                parent = par;
                panel = pan;
                graf = gra;
            }

            /// <summary>
            /// updatet die Position
            /// </summary>

            public void update(SnapMode mod, SiPoint3d p3d)
            {
                // pOrg is replaced on every call, including calls that return without drawing, so
                // it holds the last point passed in.
                pOrg = new SiPoint3d(p3d);

                // (-1, -1) marks "no panel position"; DrawReversibleSnapPoint skips any point
                // whose X is -1.
                Point pp = new Point(-1, -1);

                if (mod != SnapMode.None)
                {
                    // In the normal view X and Y map straight to a panel pixel; otherwise the
                    // point goes through the 3D transform with Z included.
                    if (graf.ViewNormal)
                        pp = graf.PanelPoint(new PointF(p3d.Xf, p3d.Yf));
                    else
                    {
                        // The 3D transform works on lists, so the single point is wrapped in a
                        // one-item list and the first result is taken.
                        PointXYZCList temp = new PointXYZCList();
                        temp.Add(new PointXYZC(p3d.Xf, p3d.Yf, p3d.Zf, Color.Empty));

                        Point[] pPan = graf.TransformPointXYZCListPArr(temp, true);
                        pp = new Point(pPan[0].X, pPan[0].Y);
                    }
                }

                // From no mode: a None request does nothing; otherwise the new mode is taken,
                // DrawReversibleSnapPoint is called with pp and pp becomes p.
                if (mode == SnapMode.None)
                {
                    if (mod == SnapMode.None) return;

                    mode = mod;
                    DrawReversibleSnapPoint(mode, pp);
                    p = pp;
                    return;
                }

                // Back to no mode: the frame at the stored p is drawn again, which removes it from
                // the screen, and p returns to the (-1, -1) marker.
                if (mod == SnapMode.None)
                {
                    DrawReversibleSnapPoint(mode, p);
                    p = new Point(-1, -1);
                    mode = mod;
                    return;
                }

                // A non-None mode different from the current one: the old frame is removed and the
                // new mode's frame is drawn at the new pixel.
                if (mode != mod)
                {
                    DrawReversibleSnapPoint(mode, p);
                    mode = mod;
                    p = pp;
                    DrawReversibleSnapPoint(mode, p);
                    return;
                }

                // Same mode and same pixel: drawing again would erase the frame, so nothing is
                // done.
                if (p.Equals(pp)) return;

                // Same mode, new pixel: the first call removes the old frame and the second draws
                // it at the new place, e.g. a move from (100, 50) to (103, 50) erases at (100, 50)
                // and draws at (103, 50).
                DrawReversibleSnapPoint(mode, p);
                p = pp;
                DrawReversibleSnapPoint(mode, p);

                return;
            }

            /// <summary>
            /// inverts a rect on the pictureBox 
            /// </summary>

            private void DrawReversibleSnapPoint(SnapMode mode, Point p)
            {
                if (p.X == -1) return;

                Rectangle screenRect = new Rectangle();

                // vert is the half width added to and taken from X, horz the half height for Y;
                // each mode below sets its own size and colour.
                int vert = 2, horz = 2;
                Color color = Color.Yellow;

                // The modes are compared by equality, so although their values are powers of two,
                // a value combining several bits, like Quadrant, falls to the grey case at the
                // end.
                if (mode == SnapMode.EndPoint)
                {
                    vert = 6;
                    horz = 6;
                    color = Color.Yellow;
                }
                else if (mode == SnapMode.Intersection)
                {
                    vert = 6;
                    horz = 6;
                    color = Color.Red;
                }
                else if (mode == SnapMode.MidPoint)
                {
                    vert = 4;
                    horz = 4;
                    color = Color.Yellow;
                }
                else if (mode == SnapMode.Nearest)
                {
                    vert = 2;
                    horz = 2;
                    color = Color.Yellow;
                }
                else if (mode == SnapMode.Point)
                {
                    vert = 4;
                    horz = 4;
                    color = Color.Orange;
                }
                else if (mode == SnapMode.ScanPoint)
                {
                    vert = 4;
                    horz = 4;
                    color = Color.White;
                }
                else if (mode == SnapMode.Center)
                {
                    vert = 4;
                    horz = 4;
                    color = Color.Red;
                }
                else if (mode == SnapMode.PerpendTo)
                {
                    // PerpendTo gives a frame 4 pixels wide and 12 high; Tangent below is the
                    // reverse, 12 wide and 4 high.
                    vert = 2;
                    horz = 6;
                    color = Color.Red;
                }

                else if (mode == SnapMode.Tangent)
                {
                    vert = 6;
                    horz = 2;
                    color = Color.LimeGreen;
                }
                else
                {
                    // Reached by Quadrant and any other value: a flat frame 12 pixels wide and 2
                    // high in grey.
                    vert = 6;
                    horz = 1;
                    color = Color.Gray;
                }

                // Example: EndPoint at panel pixel (100, 50) gives corners (94, 44) and (106, 56),
                // a 12 by 12 frame.
                Point p1 = new Point(p.X - vert, p.Y - horz);
                Point p2 = new Point(p.X + vert, p.Y + horz);

                // Panel pixels are shifted by the panel's location into the parent's client
                // coordinates, then PointToScreen gives the screen coordinates DrawReversibleFrame
                // needs; with the panel at (10, 20) the corner (94, 44) becomes client point (104,
                // 64).
                p1 = parent.PointToScreen(new Point(p1.X + panel.Location.X, p1.Y + panel.Location.Y));
                p2 = parent.PointToScreen(new Point(p2.X + panel.Location.X, p2.Y + panel.Location.Y));

                // Min and Abs keep width and height positive whatever the order of the two
                // corners.
                screenRect.X = Math.Min(p1.X, p2.X);
                screenRect.Y = Math.Min(p1.Y, p2.Y);
                screenRect.Width = Math.Abs(p2.X - p1.X);
                screenRect.Height = Math.Abs(p2.Y - p1.Y);

                // The frame is drawn reversibly on the screen itself, so drawing the same
                // rectangle with the same colour a second time restores what was there; update
                // relies on this to erase the old frame, which is why both calls must use the same
                // mode and point.
                ControlPaint.DrawReversibleFrame(screenRect, color, FrameStyle.Thick);
            }
        }
    }
}
