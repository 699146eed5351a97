/*
 * Mouse, wheel, resize and keyboard handlers turn pointer and typed input into view changes, snap
 * feedback and answers for the pending operation. A mouse move either pans or rotates the view
 * through graf, or passes the position to MouseMoveOperation and redraws the active rubber-band
 * preview (rectangle, line or polygon) from PtReversibleOriginal to the cursor. A mouse up
 * completes the pending step and may anchor the next preview. The three PtReversible points are
 * panel pixel positions shared by these handlers, so every pan or zoom must shift or re-project
 * them; PtReversibleLast.X == -1 means no preview has been drawn yet. The command box parses typed
 * points, numbers and angles according to OperationMode1, and OnGetText starts commands by
 * case-insensitive prefix match in a fixed order.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using ZalvaVia;
using SiGraphic;
using SiReferences;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.Linq;

namespace SiDraw
{
    public partial class UserGraphics : UserControl
    {
        /// <summary>
        /// Handles pointer motion in priority order: the guards, a possible switch to 3D, then a
        /// pan (which ends the handler), a rotation or operation feedback, then the coordinate
        /// display and the preview redraw.
        /// </summary>
        private void panelGraf_MouseMove(object sender, MouseEventArgs e)
        {
            if (eventsDisabled)
            {
                return;
            }

            if (graf == null)
            {
                return;
            }

            // With no operation pending, moving over the canvas takes keyboard focus back from the
            // command box. During an operation the box keeps focus so the user can type a value.
            if (textBoxCommand.Focused && OperationMode1 == OperationMode.None)
            {
                panelGraf.Focus();
            }

            // A left drag during an operation is ignored entirely, so neither the preview nor the
            // coordinates update while the left button is held.
            if (e.Button == MouseButtons.Left && OperationMode1 != OperationMode.None)
            {
                return;
            }

            try
            {
                // A rotate-button drag that starts in the flat view, with no operation of any kind
                // pending, switches to the 3D view first. Win3dX and Win3dY are reset to zero and
                // the change is announced before graf processes the move.
                if (view3DEnabled && e.Button == graf.MouseButtonRotate && graf.ViewNormal && OperationMode1 == OperationMode.None &&
                        OperationModeBase == OperationMode.None && OperationModeCmd == OperationMode.None)
                {
                    graf.ViewNormal = false;
                    graf.Win3dX = 0;
                    graf.Win3dY = 0;
                    GraphicsView2D3DChangedEvent(graf.ViewNormal);
                }

                // This is read before graf.MouseMove is called, so the pan branch can take this
                // move's pixel offset as PtSreen minus e.
                Point PtSreen = graf.LastMousePosition;

                SiGraphic.SiGrafics.MouseMoveAction action = graf.MouseMove(e, 3);

                if (action == SiGraphic.SiGrafics.MouseMoveAction.PanDone)
                {
                    if (PtReversibleLast.X != -1)
                    {
                        // The preview points move with the panned drawing by the same pixel
                        // offset. Example: previous position (100,50) and e at (110,45) give
                        // PtSreen.X - e.X = -10 and PtSreen.Y - e.Y = 5, so each point shifts by
                        // +10 in X and -5 in Y.
                        PtReversibleCurrent.X -= PtSreen.X - e.X;
                        PtReversibleCurrent.Y -= PtSreen.Y - e.Y;
                        PtReversibleLast.X -= PtSreen.X - e.X;
                        PtReversibleLast.Y -= PtSreen.Y - e.Y;
                        PtReversibleOriginal.X -= PtSreen.X - e.X;
                        PtReversibleOriginal.Y -= PtSreen.Y - e.Y;
                    }

                    // After a pan the handler returns, so this move makes no coordinate, snap or
                    // preview update.
                    panelGraf.Invalidate();
                    return;
                }

                // A finished rotation only rebuilds the graphic. The move is not passed to the
                // running operation.
                if (view3DEnabled && action == SiGraphic.SiGrafics.MouseMoveAction.RotationDone)
                {
                    RegenerateGraphic();
                }
                else
                {
                    MouseMoveOperation(e);
                }

                graf.TooltipShowCoordinates(panelGraf, e.Location);
                if (coordinatesEnabled)
                {
                    SiGraphic.SiGrafics gr = graf;
                    if (gr.ViewNormal)
                    {
                        // A point with NaN X is the same form the mouse-up path passes where no
                        // typed point exists. The keyboard path passes the parsed point instead.
                        SiPoint ptNull = new SiPoint(Double.NaN, 0);
                        SiPoint ptReal = Point_PickExactSnap(e.Location, ptNull, true);
                        // The display multiplies drawing units by the per-axis conversion factors,
                        // and typed input is divided by the same factors. Example: with a factor
                        // of 1000, a point at X 1.5 shows as 1500 and typing 1500 gives 1.5 back.
                        SetText(textBoxCoordinates, SiBase.DoubleToString(AxSettings.conversionFactorX * ptReal.X, 3) +
                                   "," + SiBase.DoubleToString(AxSettings.conversionFactorY * ptReal.Y, 3));
                        GraphicsMouseCoordinateEvent(ptReal);
                    }
                }

                // Each preview is first drawn again at the previous cursor position and then drawn
                // at the new one. This redraw pattern depends on the erase call using exactly the
                // points of the earlier draw, which is why PtReversibleLast is kept.
                if (ReversibleRectangleActive)
                {
                    PtReversibleCurrent = new Point(e.X, e.Y);
                    if (PtReversibleLast.X != -1)
                    {
                        DrawReversibleRectangleDashed(PtReversibleOriginal, PtReversibleLast);
                    }

                    PtReversibleLast = PtReversibleCurrent;
                    DrawReversibleRectangleDashed(PtReversibleOriginal, PtReversibleCurrent);
                }

                if (ReversibleLineActive)
                {
                    PtReversibleCurrent = new Point(e.X, e.Y);
                    if (PtReversibleLast.X != -1)
                    {
                        DrawReversibleLine(PtReversibleOriginal, PtReversibleLast);
                    }

                    PtReversibleLast = PtReversibleCurrent;
                    DrawReversibleLine(PtReversibleOriginal, PtReversibleCurrent);
                }

                // The polygon outline is drawn once with its old last vertex, then that vertex is
                // moved to the cursor and the outline is drawn again. The vertex moves only when
                // there are at least two vertices, so a single first vertex stays fixed.
                if (ReversiblePolygonActive)
                {
                    PtReversibleCurrent = new Point(e.X, e.Y);
                    if (PtReversibleLast.X != -1)
                    {
                        DrawReversiblePolygon(polySelect);
                    }

                    PtReversibleLast = PtReversibleCurrent;
                    int i = polySelect.NumVerts - 1;
                    if (i >= 1)
                    {
                        polySelect.VertexList[i].Point = new SiPoint(PtReversibleCurrent.X, PtReversibleCurrent.Y);
                    }

                    DrawReversiblePolygon(polySelect);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Ends a click: it waits for drawingThread, lets graf finish any pan or rotation, and
        /// treats the release as input only when neither happened. It may also anchor a new
        /// preview.
        /// </summary>
        private void panelGraf_MouseUp(object sender, MouseEventArgs e)
        {
            if (eventsDisabled)
            {
                return;
            }

            if (graf == null)
            {
                return;
            }

            PointXYZC ptScanZ = new PointXYZC();

            try
            {
                // The drawing thread is joined before the view state is read or changed here.
                drawingThread.Join();
                graf.MouseUp();

                // A release that ended a pan regenerates the graphic, and one that ended a
                // rotation does nothing more; neither counts as a pick.
                if (graf.Panned || graf.Rotated)
                {
                    if (graf.Panned)
                    {
                        RegenerateGraphic();
                    }
                }
                else
                {
                    if (e.Button == MouseButtons.Right)
                    {
                        // A right click during an operation goes to MouseUpRightOperation and
                        // returns before the preview anchoring below.
                        if (OperationMode1 != OperationMode.None)
                        {
                            MouseUpRightOperation(e.Location);
                            return;
                        }
                        else if (Control.ModifierKeys == Keys.Control)
                        {
                            // Ctrl alone with a right click, and no operation pending, opens the
                            // snap dialog. Its result becomes the snapActive bit mask that
                            // SnapPointHandling tests.
                            FormSnapControl frmSnapCtrl = new FormSnapControl(this);

                            if (frmSnapCtrl.ShowDialog() == DialogResult.OK)
                            {
                                snapActive = (int)frmSnapCtrl.result;
                            }

                            frmSnapCtrl.Dispose();
                            return;
                        }
                    }

                    // In the 3D view a left click first looks for a 3D point in OrgPliste. If that
                    // gives NaN X, it falls back to a point on a geometric object with Z set to 0.
                    // A found point is shown as X,Y,Z and raised through
                    // GraphicsGetScanPointEvent.
                    if (view3DEnabled && e.Button == MouseButtons.Left && graf.ViewNormal == false)
                    {
                        SiGeoObject objPicked = null;

                        ptScanZ = graf.Org3DPoint(graf.OrgPliste, e.Location, 2);
                        if (float.IsNaN(ptScanZ.X))
                        {
                            SiPoint3d pT3d = PickedOnGeometricObject(e.Location, 2, ref objPicked);
                            if (!double.IsNaN(pT3d.X))
                            {
                                ptScanZ = new PointXYZC(pT3d.Xf, pT3d.Yf, 0, Color.Empty);
                            }
                        }

                        if (!double.IsNaN(ptScanZ.X))
                        {
                            if (toolTipEnabled)
                            {
                                toolTipGraphics.Show(SiBase.DoubleToString(ptScanZ.X, 3) + "," + SiBase.DoubleToString(ptScanZ.Y, 3) + "," + SiBase.DoubleToString(ptScanZ.Z, 3), panelGraf, graf.ToolTipPoint.X, graf.ToolTipPoint.Y);
                            }

                            GraphicsGetScanPointEvent(ptScanZ);
                        }
                    }

                    // Right clicks returned above when an operation is active, so only other
                    // buttons get here. They pass the NaN-X point because no typed point exists.
                    if (OperationMode1 != OperationMode.None)
                    {
                        MouseUpOperation(e.Location, new SiPoint(Double.NaN, 0));
                    }
                }

                // When a preview was requested, its anchor is reversibleStartPoint converted to
                // panel pixels, not the raw click. Resetting PtReversibleLast to -1 makes the next
                // move draw without an erase. For a polygon, the click also becomes its first
                // vertex.
                if (ReversibleStart)
                {
                    ReversibleStart = false;
                    PtReversibleOriginal = graf.PanelPoint(reversibleStartPoint.PointF);
                    PtReversibleLast.X = -1; PtReversibleLast.Y = -1;

                    if (ReversiblePolygonActive)
                    {
                        polySelect.Add(e.Location.X, e.Location.Y);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Zooms at the cursor. The preview pixels are turned into drawing coordinates before
        /// ScaleWheel and back into pixels afterwards, so the preview stays on the same drawing
        /// positions at the new scale.
        /// </summary>
        private void panelGraf_MouseWheel(object sender, MouseEventArgs e)
        {                
            if (eventsDisabled)
            {
                return;
            }

            if (graf == null)
            {
                return;
            }

            try
            {
                SiGraphic.SiGrafics gr = graf;
                // Wheel messages go to the focused control, so they can arrive while the cursor is
                // outside the panel; such events are ignored.
                if (gr.PointInsidePanel(e.Location) == false)
                {
                    return;
                }

                PointF PtRevCurrentFloat = new PointF();
                PointF PtRevLastFloat = new PointF();
                PointF PtRevOriginalFloat = new PointF();

                if (PtReversibleLast.X != -1)
                {
                    PtRevCurrentFloat = graf.OrgPointF(PtReversibleCurrent);
                    PtRevLastFloat = graf.OrgPointF(PtReversibleLast);
                    PtRevOriginalFloat = graf.OrgPointF(PtReversibleOriginal);
                }

                graf.ScaleWheel(e.Location, e.Delta, mouseWheelDirection);

                if (PtReversibleLast.X != -1)
                {
                    PtReversibleCurrent = graf.PanelPoint(PtRevCurrentFloat);
                    PtReversibleLast = graf.PanelPoint(PtRevLastFloat);
                    PtReversibleOriginal = graf.PanelPoint(PtRevOriginalFloat);
                }

                RegenerateGraphic();
                // After each zoom the snap display is reset to no snap.
                SnapCtrl.update(ClassSnapControl.SnapMode.None, new SiPoint3d());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A double-click with Ctrl alone does the same fit to extents as ZoomExtend, written
        /// inline. Other double-clicks do nothing.
        /// </summary>
        private void panelGraf_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (eventsDisabled)
            {
                return;
            }

            if (graf == null)
            {
                return;
            }

            try
            {
                if (Control.ModifierKeys == Keys.Control)
                {
                    graf.ViewNormal = true;
                    GraphicsView2D3DChangedEvent(graf.ViewNormal);

                    double xmin = Double.MaxValue;
                    double ymin = Double.MaxValue;
                    double xmax = Double.MinValue;
                    double ymax = Double.MinValue;

                    if (graf.OrgPliste.Count > 0)
                    {
                        graf.OrgPliste.CalcMinMax();
                        xmin = graf.OrgPliste.Pmin.X;
                        ymin = graf.OrgPliste.Pmin.Y;
                        xmax = graf.OrgPliste.Pmax.X;
                        ymax = graf.OrgPliste.Pmax.Y;
                    }

                    if (geoDatabase.Count > 0)
                    {
                        SiPoint ll, ur;
                        geoDatabase.MinMaxPoint(out ll, out ur);
                        xmin = Math.Min(xmin, ll.X);
                        ymin = Math.Min(ymin, ll.Y);
                        xmax = Math.Max(xmax, ur.X);
                        ymax = Math.Max(ymax, ur.Y);
                    }

                    if (xmax > xmin)
                    {
                        graf.FrameCen = new PointF((float)(xmin + xmax) / 2.0F, (float)(ymin + ymax) / 2.0F);
                        double pixelSizeX = ((xmax - xmin) / panelGraf.Width) * 1.2;
                        double pixelSizeY = ((ymax - ymin) / panelGraf.Height) * 1.2;
                        graf.PixelSizeX = Math.Max(pixelSizeX, pixelSizeY);
                        graf.PixelSizeY = graf.PixelSizeX;
                    }

                    else
                    {
                        graf.FrameCen = new PointF(0, 0);
                    }

                    RegenerateGraphic();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Waits for the drawing thread, gives graf the new panel size and reinitializes it. The
        /// center and pixel size are saved before ReInit and restored after it, so resizing keeps
        /// the view's center and scale whatever ReInit sets.
        /// </summary>
        private void panelGraf_SizeChanged_1(object sender, EventArgs e)
        {
            if (graf != null)
            {
                try
                {
                    drawingThread.Join();
                    graf.PanelHeight = panelGraf.Height;
                    graf.PanelWidth = panelGraf.Width;
                    double w, h;
                    w = graf.FrameCenX;
                    h = graf.FrameCenY;
                    double pixelSizeXold = graf.PixelSizeX;
                    double pixelSizeYold = graf.PixelSizeY;
                    graf.ReInit(panelGraf);
                    graf.FrameCenX = w;
                    graf.FrameCenY = h;
                    graf.PixelSizeX = pixelSizeXold;
                    graf.PixelSizeY = pixelSizeYold;
                    RegenerateGraphic();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Compares the snap mode found at the cursor with the last one. On a change, a shown
        /// marker is cleared (only if the last mode was nonzero), the new mode is stored and
        /// nothing is shown yet, so a marker appears only when the next call finds the same mode
        /// again.
        /// </summary>
        private void SnapPointHandling(Point e, int delt)
        {
            SiPoint3d p = new SiPoint3d();
            ClassSnapControl.SnapMode snapModeTmp = ClassSnapControl.SnapMode.None;
            SnapOnGeometricObject(e, delt, ref p, ref snapModeTmp);

            if (lastSnap != snapModeTmp) 
            {
                if (lastSnap != 0)
                SnapCtrl.update(ClassSnapControl.SnapMode.None, new SiPoint3d());
            lastSnap = snapModeTmp;
            return;
            }

            // lastZoom is updated only when the snap mode is unchanged.
            lastZoom = graf.PixelSizeX;

            // The mode must have its bit in the snapActive mask. Example: with snapActive 5, a
            // mode of value 4 gives 4 & 5 = 4 and is shown, while a mode of value 2 gives 0 and is
            // cleared.
            if ((snapActive & (int)snapModeTmp) > 0)
            {
                if ((int)snapModeTmp != (int)ClassSnapControl.SnapMode.None)
                {
                    SnapCtrl.update(snapModeTmp, p);
                }
                else
                {
                    SnapCtrl.update(ClassSnapControl.SnapMode.None, new SiPoint3d());
                }
            }
            else
            {
                SnapCtrl.update(ClassSnapControl.SnapMode.None, new SiPoint3d());
            }
        }

        /// <summary>
        /// Fits everything into view: it returns to the 2D view and merges the OrgPliste bounds
        /// with the geoDatabase extents. It then centers the frame on them and uses one pixel size
        /// for both axes, which keeps the aspect ratio and leaves a 20 percent margin.
        /// </summary>
        public void ZoomExtend()
        {
            if (graf == null)
            {
                return;
            }

            try
            {
                graf.ViewNormal = true;
                GraphicsView2D3DChangedEvent(graf.ViewNormal);

                // Starting from MaxValue and MinValue lets the merges below work when either
                // source is empty. If both are empty, xmax stays below xmin, the frame is centered
                // on the origin and the scale is kept.
                double xmin = Double.MaxValue;
                double ymin = Double.MaxValue;
                double xmax = Double.MinValue;
                double ymax = Double.MinValue;

                if (graf.OrgPliste.Count > 0)
                {
                    graf.OrgPliste.CalcMinMax();
                    xmin = graf.OrgPliste.Pmin.X;
                    ymin = graf.OrgPliste.Pmin.Y;
                    xmax = graf.OrgPliste.Pmax.X;
                    ymax = graf.OrgPliste.Pmax.Y;
                }

                if (geoDatabase.Count > 0)
                {
                    SiPoint ll, ur;
                    geoDatabase.MinMaxPoint(out ll, out ur);
                    xmin = Math.Min(xmin, ll.X);
                    ymin = Math.Min(ymin, ll.Y);
                    xmax = Math.Max(xmax, ur.X);
                    ymax = Math.Max(ymax, ur.Y);
                }

                if (xmax > xmin)
                {
                    graf.FrameCen = new PointF((float)(xmin + xmax) / 2.0F, (float)(ymin + ymax) / 2.0F);
                    // Example: extents 0..1000 by 0..200 on a 500 by 400 panel give 2.4 and 0.6
                    // units per pixel. The larger value, 2.4, is used, so the width spans about
                    // 417 of the 500 pixels.
                    double pixelSizeX = ((xmax - xmin) / panelGraf.Width) * 1.2;
                    double pixelSizeY = ((ymax - ymin) / panelGraf.Height) * 1.2;
                    graf.PixelSizeX = Math.Max(pixelSizeX, pixelSizeY);
                    graf.PixelSizeY = graf.PixelSizeX;
                }

                else
                {
                    graf.FrameCen = new PointF(0, 0);
                }

                RegenerateGraphic();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Zooms to the rectangle between two drawing points, with no margin. Abs makes the corner
        /// order irrelevant. Example: (10,10) and (110,60) on a 500 by 400 panel give center
        /// (60,35) and sizes 0.2 and 0.125, so 0.2 is used.
        /// </summary>
        public void ZoomWindow(SiPoint p1, SiPoint p2)
        {
            if (graf == null)
            {
                return;
            }

            try
            {
                // Points closer than SiBase.MPrec do not form a window. The view is then
                // recentered on the origin, with no switch to 2D and no change of scale.
                if (p1.DistanceTo(p2) > SiBase.MPrec)
                {
                    graf.ViewNormal = true;
                    GraphicsView2D3DChangedEvent(graf.ViewNormal);
                    graf.FrameCen = new PointF((float)(p1.X + p2.X) / 2.0F, (float)(p1.Y + p2.Y) / 2.0F);
                    double pixelSizeX = Math.Abs(p2.X - p1.X) / panelGraf.Width;
                    double pixelSizeY = Math.Abs(p2.Y - p1.Y) / panelGraf.Height;
                    graf.PixelSizeX = Math.Max(pixelSizeX, pixelSizeY);
                    graf.PixelSizeY = graf.PixelSizeX;
                }

                else
                {
                    graf.FrameCen = new PointF(0, 0);
                }

                RegenerateGraphic();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Both overloads change the command line only while labelCmd is visible; a hidden label
        /// leaves the prompt and the text untouched. This overload can clear the typed text, while
        /// the other sets a default text.
        /// </summary>
        private void SetLabelCommand(string str, bool eraseText)
        {
            if (labelCmd.Visible)
            {
                if (eraseText)
                {
                    SetText(textBoxCommand, "");
                }

                labelCmd.Text = str;
            }
        }

        private void SetLabelCommand(string prompt, string vorgabe)
        {
            if (labelCmd.Visible)
            {
                SetText(textBoxCommand, vorgabe);
                SetText(labelCmd, prompt);
            }
        }

        public void SetTextBoxCommand(string str)
        {
            SetText(textBoxCommand, str);
        }

        public void SetTextBoxCoordinates(string str)
        {
            SetText(textBoxCoordinates, str);
        }

        #region Textbox Command

        private void textBoxCommand_MouseUp(object sender, MouseEventArgs e)
        {

        }

        private void textBoxCommand_KeyUp(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Escape cancels the pending operation in any mode. Every other key except Return is left
        /// to normal editing, and Return commits the line according to OperationMode1.
        /// </summary>
        private void textBoxCommand_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                OperationState1 = OperationState.Cancelled;
                EndOfOperation();
                return;
            }

            if (e.KeyCode != Keys.Return)
            {
                return;
            }

            getTextString = textBoxCommand.Text;

            if (OperationMode1 == OperationMode.None)
            {
                // With no operation pending, the typed line is raised as GraphicsGetTextEvent.
                GraphicsGetTextEvent(getTextString);
            }

            else
            {
                if (OperationMode1 == OperationMode.GetText)
                {
                    EndOfOperation();
                }

                else if (OperationMode1 == OperationMode.GetPoint)
                {
                    // A point must be exactly two comma-separated numbers in display units; any
                    // other count is ignored and the text stays as typed. Example: "1500,250" with
                    // both factors 1000 becomes drawing point (1.5,0.25). It is then projected to
                    // pixels and passed to MouseUpOperation like a click, with the typed point
                    // attached.
                    string[] s = getTextString.Split(new char[] { ',' });
                    double x = 0;
                    double y = 0;

                    if (s.Length == 2)
                    {
                        try
                        {
                            x = SiBase.StringToDouble(s[0]) / AxSettings.conversionFactorX;
                            y = SiBase.StringToDouble(s[1]) / AxSettings.conversionFactorY;
                            Point p = graf.PanelPoint(new PointF((float)x, (float)y));
                            MouseUpOperation(p, new SiPoint(x, y));

                            // This is the same preview anchoring as on mouse up, but anchored at
                            // the typed point's pixel position.
                            if (ReversibleStart)
                            {
                                ReversibleStart = false;
                                PtReversibleOriginal = p;
                                PtReversibleLast.X = -1; PtReversibleLast.Y = -1;

                                if (ReversiblePolygonActive)
                                {
                                    polySelect.Add(p.X, p.Y);
                                }
                            }
                        }

                        catch (Exception)
                        {
                            // A number that cannot be parsed selects the whole line so the user
                            // can retype it.
                            textBoxCommand.SelectAll();
                            textBoxCommand.Focus();
                            return;
                        }
                    }
                }

                else if (OperationMode1 == OperationMode.GetReal)
                {
                    try
                    {
                        // Real values are scaled by the X conversion factor like distances. A
                        // parse exception returns and leaves the text unselected, while NaN, zero
                        // or negative values select it for retyping.
                        getRealValue = SiBase.StringToDouble(getTextString) / AxSettings.conversionFactorX;
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    if (double.IsNaN(getRealValue) || getRealValue <= 0)
                    {
                        textBoxCommand.SelectAll();
                        textBoxCommand.Focus();
                        return;
                    }

                    EndOfOperation();
                }

                else if (OperationMode1 == OperationMode.GetDistance)
                {
                    try
                    {
                        getDistanceValue = SiBase.StringToDouble(getTextString) / AxSettings.conversionFactorX;
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    if (double.IsNaN(getDistanceValue) || getDistanceValue <= 0)
                    {
                        textBoxCommand.SelectAll();
                        textBoxCommand.Focus();
                        return;
                    }

                    EndOfOperation();
                }

                else if (OperationMode1 == OperationMode.GetInt)
                {
                    try
                    {
                        // Convert.ToInt32 uses the current culture and throws on empty text,
                        // decimals such as "2.5" or overflow. No unit factor is applied, and zero
                        // or negative values are accepted.
                        getIntValue = Convert.ToInt32(getTextString);
                    }
                    catch (Exception)
                    {
                        textBoxCommand.SelectAll();
                        textBoxCommand.Focus();
                        return;
                    }

                    EndOfOperation();
                }

                else if (OperationMode1 == OperationMode.GetAngle)
                {
                    double dangle = Double.NaN;
                    try
                    {
                        // Angles are typed in degrees with no conversion factor, then passed
                        // through SiAngle.RadFromDeg and SiAngle.AddAngle before being stored.
                        dangle = SiBase.StringToDouble(getTextString);
                    }
                    catch (Exception)
                    {
                        textBoxCommand.SelectAll();
                        textBoxCommand.Focus();
                        return;
                    }

                    if (Double.IsNaN(dangle))
                    {
                        textBoxCommand.SelectAll();
                        textBoxCommand.Focus();
                        return;
                    }

                    getAngleValue = SiAngle.RadFromDeg(dangle);
                    getAngleValue = SiAngle.AddAngle(getAngleValue, 0);
                    EndOfOperation();
                }
            }
        }

        private void UserGraphics_KeyUp(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Calls from another thread are queued to the UI thread with BeginInvoke. The queue is
        /// asynchronous, so the text may not have changed yet when the call returns.
        /// </summary>
        private void SetText(Control control, string text)
        {
            if (control.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(SetText);
                this.BeginInvoke(d, new object[] { control, text });
            }
            else
            {
                control.Text = text;
            }
        }

        private void UserGraphics_KeyDown(object sender, KeyEventArgs e)
        {

            // Return pressed while the control itself has focus, in the Third state of a Text
            // operation, ends it as a right click at (0,0) would.
            if (e.KeyCode == Keys.Return && (OperationMode1 == OperationMode.Text) && (OperationState1 == UserGraphics.OperationState.Third))
            {
                MouseUpRightOperation(new Point(0,0));
            }
        }


        #endregion Textbox Command

        private void checkBoxOrtho_CheckedChanged(object sender, EventArgs e)
        {
            // The setting is also stored in the registry as a DWORD, 0 or 1, under
            // UserGraphics/OrthoMode, whenever a registry object exists.
            orthoMode = checkBoxOrtho.Checked;

            if (registry != null)
            {
                registry.WriteKeyDWord("UserGraphics", "OrthoMode", Convert.ToInt32(orthoMode));
            }
        }

        private void panelGraf_MouseLeave(object sender, EventArgs e)
        {
            holdFocus = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the canvas, anchored on all sides, above the command label, the command box,
        /// the Ortho check box and a disabled coordinate box. It also wires the canvas mouse,
        /// paint, key and resize events, and the command box events, to their handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panelGraf = new SiGraphic.GraphicsPanel();
            this.toolTipGraphics = new System.Windows.Forms.ToolTip(this.components);
            this.labelCmd = new System.Windows.Forms.Label();
            this.textBoxCommand = new System.Windows.Forms.TextBox();
            this.toolTipInfo = new System.Windows.Forms.ToolTip(this.components);
            this.checkBoxOrtho = new System.Windows.Forms.CheckBox();
            this.textBoxCoordinates = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // panelGraf
            // 
            this.panelGraf.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelGraf.BackColor = System.Drawing.Color.Black;
            this.panelGraf.Location = new System.Drawing.Point(0, 0);
            this.panelGraf.Name = "panelGraf";
            this.panelGraf.Size = new System.Drawing.Size(400, 353);
            this.panelGraf.TabIndex = 0;
            this.panelGraf.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.panelGraf_MouseWheel);
            this.panelGraf.MouseLeave += new System.EventHandler(this.panelGraf_MouseLeave);
            this.panelGraf.Paint += new System.Windows.Forms.PaintEventHandler(this.panelGraf_Paint);
            this.panelGraf.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.panelGraf_PreviewKeyDown);
            this.panelGraf.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelGraf_MouseMove);
            this.panelGraf.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.panelGraf_MouseDoubleClick);
            this.panelGraf.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelGraf_MouseDown);
            this.panelGraf.MouseHover += new System.EventHandler(this.panelGraf_MouseHover);
            this.panelGraf.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelGraf_MouseUp);
            this.panelGraf.SizeChanged += new System.EventHandler(this.panelGraf_SizeChanged_1);
            // 
            // labelCmd
            // 
            this.labelCmd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelCmd.AutoSize = true;
            this.labelCmd.Location = new System.Drawing.Point(2, 358);
            this.labelCmd.Name = "labelCmd";
            this.labelCmd.Size = new System.Drawing.Size(57, 13);
            this.labelCmd.TabIndex = 1;
            this.labelCmd.Text = "Command:";
            // 
            // textBoxCommand
            // 
            this.textBoxCommand.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxCommand.Location = new System.Drawing.Point(0, 377);
            this.textBoxCommand.Name = "textBoxCommand";
            this.textBoxCommand.Size = new System.Drawing.Size(395, 20);
            this.textBoxCommand.TabIndex = 2;
            this.textBoxCommand.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxCommand_KeyDown);
            this.textBoxCommand.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxCommand_KeyUp);
            this.textBoxCommand.MouseUp += new System.Windows.Forms.MouseEventHandler(this.textBoxCommand_MouseUp);
            // 
            // checkBoxOrtho
            // 
            this.checkBoxOrtho.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxOrtho.AutoSize = true;
            this.checkBoxOrtho.Location = new System.Drawing.Point(230, 357);
            this.checkBoxOrtho.Name = "checkBoxOrtho";
            this.checkBoxOrtho.Size = new System.Drawing.Size(52, 17);
            this.checkBoxOrtho.TabIndex = 4;
            this.checkBoxOrtho.Text = "Ortho";
            this.checkBoxOrtho.UseVisualStyleBackColor = true;
            this.checkBoxOrtho.CheckedChanged += new System.EventHandler(this.checkBoxOrtho_CheckedChanged);
            // 
            // textBoxCoordinates
            // 
            this.textBoxCoordinates.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxCoordinates.Enabled = false;
            this.textBoxCoordinates.Location = new System.Drawing.Point(288, 355);
            this.textBoxCoordinates.Name = "textBoxCoordinates";
            this.textBoxCoordinates.Size = new System.Drawing.Size(105, 20);
            this.textBoxCoordinates.TabIndex = 5;
            this.textBoxCoordinates.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // UserGraphics
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.textBoxCoordinates);
            this.Controls.Add(this.checkBoxOrtho);
            this.Controls.Add(this.textBoxCommand);
            this.Controls.Add(this.labelCmd);
            this.Controls.Add(this.panelGraf);
            this.Name = "UserGraphics";
            this.Size = new System.Drawing.Size(400, 400);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.UserGraphics_KeyDown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Events raised to the host. GraphicsGetTextEvent, for example, receives the command line
        /// when Return is pressed with no operation pending.
        /// </summary>
        public event UserGraphicsGetPointEvent GraphicsGetPointEvent;
        public event UserGraphicsGetAngleEvent GraphicsGetAngleEvent;
        public event UserGraphicsGetRealEvent GraphicsGetRealEvent;
        public event UserGraphicsGetDistanceEvent GraphicsGetDistanceEvent;
        public event UserGraphicsGetIntEvent GraphicsGetIntEvent;
        public event UserGraphicsGetTextEvent GraphicsGetTextEvent;
        public event UserGraphicsSelectOneObjectEvent GraphicsSelectOneObjectEvent;
        public event UserGraphicsSelectWindowEvent GraphicSelectWindowEvent;
        public event UserGraphicsObjectsSelectedEvent GraphicsObjectsSelectedEvent;
        public event UserGraphicsEscapeOperationEvent GraphicsEscapeOperationEvent;
        public event UserGraphicsEndOfOperationEvent GraphicsEndOfOperationEvent;
        public event UserGraphicsLayerAddedEvent GraphicsLayerAddedEvent;
        public event UserGraphicsInfoPanelSwitchedOffEvent GraphicsInfoPanelSwitchedOffEvent;
        public event UserGraphicsDrawingNameChanged GraphicsDrawingNameChanged;

        private void OnGetInt(int i)
        {
        }

        /// <summary>
        /// Returns true when insertstr is a case-insensitive prefix of cmd, so "ci" matches
        /// "circle". An empty insertstr matches every command, and one longer than cmd never
        /// matches.
        /// </summary>
        private bool IsUsableCommand(string insertstr, string cmd)
        {
            if (insertstr.Length <= cmd.Length)
            {
                if (string.Compare(cmd.Substring(0, insertstr.Length), insertstr, true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        private void OnGetText(string str)
        {
            // In the Third state of a Text command, an empty line prompts again with
            // txtInsertText. A non-empty line becomes the text of textTemp, which is added to
            // geoDatabase and objectsAdded before the operation ends.
            if (OperationModeCmd == OperationMode.Text)
            {
                if (OperationStateCmd == OperationState.Third)
                {
                    if (str.Length == 0)
                    {
                        GetText(txtInsertText, true);
                    }

                    else
                    {
                        textTemp.Text = str;
                        geoDatabase.Add(textTemp);
                        objectsAdded.Add(textTemp);
                        OperationMode1 = OperationMode.Text;
                        EndOfOperation();
                    }
                }
            }

            else
            {
                if (OperationState1 == OperationState.None)
                {
                    // Order decides abbreviations: the first command in this list whose text
                    // starts with the typed line wins. A prefix shared by several commands, or an
                    // empty line, therefore starts the one listed earlier, and text matching none
                    // of them does nothing.
                    if (IsUsableCommand(str, txtCmdLine))
                    {
                        CmdLine(null);
                    }

                    else if (IsUsableCommand(str, txtCmdPolyline))
                    {
                        CmdPolyline();
                    }

                    else if (IsUsableCommand(str, txtCmdCircle))
                    {
                        CmdCircle(null);
                    }

                    else if (IsUsableCommand(str, txtCmdArc3P))
                    {
                        CmdArc3P(null);
                    }

                    else if (IsUsableCommand(str, txtCmdText))
                    {
                        CmdText();
                    }

                    else if (IsUsableCommand(str, txtCmdRectangle))
                    {
                        CmdRectangle();
                    }

                    else if (IsUsableCommand(str, txtCmdDimAligned))
                    {
                        CmdDimAligned(null, null);
                    }

                    else if (IsUsableCommand(str, txtCmdDimOrtho))
                    {
                        CmdDimOrtho();
                    }

                    else if (IsUsableCommand(str, txtCmdMove))
                    {
                        CmdMove();
                    }

                    else if (IsUsableCommand(str, txtCmdMoveDimText))
                    {
                        CmdMoveDimText();
                    }

                    else if (IsUsableCommand(str, txtCmdErase))
                    {
                        CmdErase();
                    }

                    else if (IsUsableCommand(str, txtCmdCopy))
                    {
                        CmdCopy();
                    }

                    else if (IsUsableCommand(str, txtCmdRotate))
                    {
                        CmdRotate();
                    }
                    
                    else if (IsUsableCommand(str, txtCmdMirror))
                    {
                        CmdMirror();
                    }

                    else if (IsUsableCommand(str, txtCmdAlign))
                    {
                        CmdAlign();
                    }

                    else if (IsUsableCommand(str, txtCmdTrim))
                    {
                        CmdTrim();
                    }

                    else if (IsUsableCommand(str, txtCmdStretch))
                    {
                        CmdStretch();
                    }

                    else if (IsUsableCommand(str, txtCmdMerge))
                    {
                        CmdMerge();
                    }

                    else if (IsUsableCommand(str, txtCmdProperties))
                    {
                        CmdProperties();
                    }

                    else if (IsUsableCommand(str, txtCmdSmooth))
                    {
                        CmdSmooth();
                    }

                    else if (IsUsableCommand(str, txtCmdDistance))
                    {
                        CmdDistance();
                    }

                    else if (IsUsableCommand(str, txtCmdPoint))
                    {
                        CmdPoint();
                    }

                    else if (IsUsableCommand(str, txtCmdImage))
                    {
                        CmdInsertImage();
                    }

                    else if (IsUsableCommand(str, txtCmdExplode))
                    {
                        CmdExplode();
                    }

                    else if (IsUsableCommand(str, txtCmdScale))
                    {
                        CmdScale();
                    }

                    else if (IsUsableCommand(str, txtCmdSave))
                    {
                        CmdSave();
                    }

                    else if (IsUsableCommand(str, txtCmdSaveAs))
                    {
                        CmdSaveAs();
                    }

                    else if (IsUsableCommand(str, txtCmdOpen))
                    {
                        CmdOpen();
                    }
                }
            }
        }
    }
}
