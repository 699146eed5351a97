/*
 * Handles the interactive side of the drawing panel: it builds the pixel template for point
 * markers, turns key presses and mouse clicks into steps of the running operation, and draws
 * rubber-band feedback while the mouse moves. Three groups of mode fields are shared between these
 * methods. OperationMode1/OperationState1 hold the current prompt, such as picking a point, angle,
 * window or object. OperationModeCmd/OperationStateCmd hold the drawing or editing command around
 * that prompt, and OperationModeBase holds an outer selection. Clicks and keys set OperationState1
 * to Finished or Cancelled and then call EndOfOperation, which resets the shared state and raises
 * the matching event. Rubber bands are drawn by XOR, so a line drawn once shows it and drawn again
 * at the same spot erases it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SiDraw
{
    using SiBase = SiReferences.SiBase;
    using SiPoint = ZalvaVia.SiPoint;
    using SiPoint3d = ZalvaVia.SiPoint3d;


    public partial class UserGraphics : UserControl
    {
        #region user

        /// <summary>
        /// Fills pointFormTemplate with polylines, in pixels around (0,0), that together draw one
        /// point marker. A positive size is in drawing units and is divided by the pixel size; a
        /// negative one is a percentage of the smaller panel side. Example: size -2 on an 800x600
        /// panel gives 600*2/100 = 12 pixels, and size 5 with PixelSizeX 0.01 gives 500.
        /// </summary>
        private void CreatePointFormTemplate(int pStyle, double size)
        {
            int len = 0;
            if (size > 0.0)
                len = (int)(size / graf.PixelSizeX);
            else
                len = (int)(Math.Min(graf.PanelWidth, graf.PanelHeight) * Math.Abs(size) / 100.0);

            // Clamps to 2..1000 pixels. A size of 0 lands in the percentage branch and yields 0,
            // so it still becomes a visible 2-pixel marker.
            len = Math.Min(Math.Max(2, len), 1000);

            // The template is rebuilt from scratch on every call, so it holds only the shapes of
            // the latest style.
            pointFormTemplate.Clear();
            // The low three bits pick one base shape: 0 dot, 2 upright cross, 3 diagonal cross, 4
            // tick. Values 1, 5, 6 and 7 add no base shape, which leaves only the circle or square
            // bits tested below.
            if ((pStyle & 7) == 0)          //dot
            {
                // A zero-length segment from (0,0) to (0,0) stands for the dot.
                Point[] line = { new Point(0, 0), new Point(0, 0) };
                pointFormTemplate.Add(line);
            }
            else if ((pStyle & 7) == 2)     //cross +
            {
                // Each arm spans -len..len, so the upright cross is 2*len pixels wide and tall.
                Point[] line1 = { new Point(-len, 0), new Point(len, 0) };
                pointFormTemplate.Add(line1);
                Point[] line2 = { new Point(0, -len), new Point(0, len) };
                pointFormTemplate.Add(line2);
            }
            else if ((pStyle & 7) == 3)     //cross x
            {
                // Scaling both coordinates by 0.707 keeps each diagonal half-arm about len long.
                // For example, len 12 gives lenHalf 8, so the first arm runs from (-8,-8) to
                // (8,8).
                int lenHalf = (int)(len * 0.707);
                Point[] line1 = { new Point(-lenHalf, -lenHalf), new Point(lenHalf, lenHalf) };
                pointFormTemplate.Add(line1);
                Point[] line2 = { new Point(-lenHalf, lenHalf), new Point(lenHalf, -lenHalf) };
                pointFormTemplate.Add(line2);
            }
            else if ((pStyle & 7) == 4)     //vtick
            {
                // The tick starts at the point and runs len/2 pixels along +y only, so unlike the
                // crosses it is one-sided.
                Point[] line1 = { new Point(0, 0), new Point(0, len / 2) };
                pointFormTemplate.Add(line1);
            }


            // Bits 32 and 64 are tested separately from the base shape, so a circle or square is
            // drawn on top of it. For example, pStyle 34 (32 + 2) gives an upright cross inside a
            // circle.
            if ((pStyle & 32) == 32)       //circle
            {
                double angle = 0.0;
                // The circle is a polygon of 4 to 12 vertices, one per pixel of len in between. So
                // len 3 still gets 4 vertices and len 500 is capped at 12.
                int numPoints = Math.Max(4, Math.Min(12, len));
                // One extra point is stored: at i = numPoints the angle has reached a full turn,
                // which closes the outline back at its start.
                Point[] line = new Point[numPoints + 1];
                for (int i = 0; i < numPoints + 1; i++)
                {
                    // The radius is len/2, so the circle's diameter equals len; with len 12 the
                    // first point is (6,0).
                    line[i] = new Point((int)(len * Math.Cos(angle) / 2.0), (int)(len * Math.Sin(angle) / 2.0));
                    angle += 2.0 * Math.PI / numPoints;
                }
                pointFormTemplate.Add(line);
            }

            if ((pStyle & 64) == 64)   //square
            {
                // The square has side len (two halves of len/2) and repeats its first corner as a
                // fifth point to close the outline.
                int lenHalf = len / 2;
                Point[] line = { new Point(-lenHalf, -lenHalf),
                                 new Point(lenHalf, -lenHalf),
                                 new Point(lenHalf, lenHalf),
                                 new Point(-lenHalf, lenHalf),
                                 new Point(-lenHalf, -lenHalf)
                            };
                pointFormTemplate.Add(line);
            }


        }

        /// <summary>
        /// Ends the current prompt or command. It resets the cursor, the snap marker and the
        /// rubber-band state, then raises exactly one event, chosen from the mode and state held
        /// before the reset.
        /// </summary>
        public void EndOfOperation()
        {
            this.Cursor = Cursors.Default;
            SnapCtrl.update(ClassSnapControl.SnapMode.None, new SiPoint3d());
            // (-1,-1) marks that no rubber line is on screen; MouseMoveOperation checks X != -1
            // before erasing a previous line.
            PtReversibleLast = new Point(-1, -1);
            PtReversibleOriginal = new Point(-1, -1);
            ReversibleLineActive = false;
            ReversibleRectangleActive = false;
            ReversiblePolygonActive = false;
            // Mode and state are saved first and then cleared. The branches below dispatch on the
            // saved copies, while the handlers they call already see a reset OperationMode1 and
            // can start a new prompt.
            OperationMode mCmd = OperationMode1;
            OperationState sCmd = OperationState1;
            OperationMode1 = OperationMode.None;
            OperationState1 = OperationState.None;
            // The second argument is false only when the finished prompt was Distance.
            SetLabelCommand(txtCommand, mCmd != OperationMode.Distance);
            // A cancel takes priority over every mode. The command mode is dropped and only the
            // escape event fires, with no result values and no added or removed objects.
            if (sCmd == OperationState.Cancelled)
            {
                OperationModeCmd = OperationMode.None;
                //Panel raus, event gleich rein!
                GraphicsEscapeOperationEvent.Invoke(mCmd);
            } //ENDE OPERATION STATE CANCELLED
            else if (mCmd == OperationMode.GetPoint)
            {
                // Each Get* prompt reports the value stored by MouseUpOperation or the text box
                // handler. OperationModeCmd is left untouched here, so the surrounding command can
                // go on with its next step.
                GraphicsGetPointEvent.Invoke(getPointPoint.Clone());
            }
            else if (mCmd == OperationMode.GetAngle)
            {
                GraphicsGetAngleEvent.Invoke(getPointPoint.Clone(), getAngleValue);
            }
            else if (mCmd == OperationMode.GetDistance)
            {
                GraphicsGetDistanceEvent.Invoke(getDistanceValue);
            }
            else if (mCmd == OperationMode.SelectOneObject)
            {
                GraphicsSelectOneObjectEvent.Invoke(operationObject, selectOneObjectPoint.Clone());
            }
            else if (mCmd == OperationMode.SelectWindow)        //from Window Rubberband
            {
                // polySelect is the closed rectangle built from the two window corners in
                // MouseUpOperation.
                GraphicSelectWindowEvent.Invoke(polySelect);
            }
            else if (mCmd == OperationMode.GetReal)
            {
                GraphicsGetRealEvent.Invoke(getRealValue);
            }
            else if (mCmd == OperationMode.GetInt)
            {
                GraphicsGetIntEvent.Invoke(getIntValue);
            }
            else if (mCmd == OperationMode.GetText)
            {
                GraphicsGetTextEvent.Invoke(getTextString);
            }
            else if (mCmd == OperationMode.SelectGeoObjects)
            {
                // Reached when MouseUpRightOperation ends an outer object selection;
                // selectedObjects is reported as it stands.
                GraphicsObjectsSelectedEvent.Invoke(selectedObjects);
            }
            else
            {
                // Any other mode is a whole command finishing normally. The command state is
                // cleared, highlights are removed and the view is regenerated before the end event
                // reports the added and removed objects.
                OperationModeCmd = OperationMode.None;
                OperationStateCmd = OperationState.None;
                geoDatabase.SetHighLight(false);
                RegenerateGraphic();

                GraphicsEndOfOperationEvent.Invoke(mCmd, objectsAdded, objectsRemoved);
            }

        }   //ENDE EndOfOperation()

        /// <summary>
        /// Routes keys pressed on the drawing panel. Escape ends or cancels, Enter confirms or
        /// repeats the last command, and other keys are sent into the command text box.
        /// </summary>
        private void panelGraf_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // A lone Shift, Ctrl or Alt modifier stops here. The test is for equality, so
            // combinations such as Ctrl+Shift pass through to the checks below.
            if (e.Modifiers == Keys.Shift || e.Modifiers == Keys.Control || e.Modifiers == Keys.Alt)
                return;

            // ESC
            if (e.KeyCode == Keys.Escape)
            {
                // Escape does not cancel polyline and trim; it finishes them the way a right click
                // does, so a polyline with at least two vertices is kept. Every other operation is
                // marked Cancelled before EndOfOperation runs.
                if (OperationModeCmd == OperationMode.Polyline)       // during polyline operation
                {
                    MouseUpRightOperation(new Point(0, 0));
                }
                else if (OperationMode1 == OperationMode.Trim)
                {
                    MouseUpRightOperation(new Point(0, 0));
                }
                else
                    OperationState1 = OperationState.Cancelled;

                if (OperationMode1 != OperationMode.None || OperationState1 != OperationState.None)
                    EndOfOperation();


            }    // ESC
            else if (e.KeyCode == Keys.Return)              // ENTER
            {
                // With nothing running, Enter first executes text already typed into the command
                // box; otherwise it restarts the last command.
                if (OperationMode1 == OperationMode.None && OperationModeCmd == OperationMode.None && OperationModeBase == OperationMode.None)
                {
                    if (textBoxCommand.Text != "")
                    {
                        textBoxCommand_KeyDown(null, new KeyEventArgs(Keys.Return));
                        return;
                    }
                    if (OperationModeLast == OperationMode.Line)        // can be repeated
                    {
                        // The rubber band is anchored at lastLinePoint, converted to panel pixels,
                        // before the command restarts from that point.
                        PtReversibleOriginal = graf.PanelPoint(lastLinePoint.PointF);
                        CmdLine(lastLinePoint);
                    }
                    if (OperationModeLast == OperationMode.Arc3P)        // can be repeated
                    {
                        PtReversibleOriginal = graf.PanelPoint(lastLinePoint.PointF);
                        CmdArc3P(lastLinePoint);
                        return;
                    }
                    else if (OperationModeLast == OperationMode.Circle)   // can be repeated
                    {
                        CmdCircle(null);
                        return;
                    }
                    else if (OperationModeLast == OperationMode.Polyline)       // can be repeated
                    {
                        CmdPolyline();
                        return;
                    }
                    else if (OperationModeLast == OperationMode.Point)       // can be repeated
                    {
                        CmdPoint();
                        return;
                    }
                    else if (OperationModeLast == OperationMode.Text)       // can be repeated
                    {
                        CmdText();
                        return;
                    }
                    else if (OperationModeLast == OperationMode.DimensionManualHor || OperationModeLast == OperationMode.DimensionManualVert)       // can be repeated
                    {
                        CmdDimOrtho();
                        return;
                    }
                    else if (OperationModeLast == OperationMode.DimensionManualAlign)       // can be repeated
                    {
                        CmdDimAligned(null, null);
                        return;
                    }
                    else if (OperationModeLast == OperationMode.Erase)       // can be repeated
                    {
                        CmdErase();
                        return;
                    }
                    else if (OperationModeLast == OperationMode.Move)       // can be repeated
                    {
                        CmdMove();
                        return;
                    }
                    else if (OperationModeLast == OperationMode.MoveDimText)       // can be repeated
                    {
                        CmdMoveDimText();
                        return;
                    }
                    else if (OperationModeLast == OperationMode.Copy)       // can be repeated
                    {
                        CmdCopy();
                        return;
                    }
                    else if (OperationModeLast == OperationMode.Rotate)       // can be repeated
                    {
                        CmdRotate();
                        return;
                    }
                    else if (OperationModeLast == OperationMode.Trim)       // can be repeated
                    {
                        CmdTrim();
                        return;
                    }
                    else if (OperationModeLast == OperationMode.InsertVertex)       // can be repeated
                    {
                        CmdInsertVertex();
                        return;
                    }
                    else if (OperationModeLast == OperationMode.RemoveVertex)       // can be repeated
                    {
                        CmdRemoveVertex();
                        return;
                    }
                    else if (OperationModeLast == OperationMode.Stretch)       // can be repeated
                    {
                        CmdStretch();
                        return;
                    }
                    else if (OperationModeLast == OperationMode.Merge)       // can be repeated
                    {
                        CmdMerge();
                        return;
                    }
                    else if (OperationModeLast == OperationMode.Distance)
                    {
                        CmdDistance();
                        return;
                    }
                    else if (OperationModeLast == OperationMode.Properties)
                    {
                        CmdProperties();
                        return;
                    }
                    return;
                }
                else if (OperationMode1 == OperationMode.Text ||
                         OperationMode1 == OperationMode.GetAngle ||
                         OperationMode1 == OperationMode.GetText ||
                         OperationMode1 == OperationMode.GetReal ||
                         OperationMode1 == OperationMode.GetInt)
                {
                    // Prompts that take typed input (text, angle, real, integer) are confirmed
                    // through the same handler as pressing Enter in the text box.
                    textBoxCommand_KeyDown(null, new KeyEventArgs(Keys.Return));
                    return;
                }

                // During any other operation Enter acts as a right click, which finishes or
                // cancels depending on the running command.
                MouseUpRightOperation(new Point(0, 0));

            }
            else
            {
                // KeyValue is cast straight to a char, so letter keys arrive as their capital
                // letters.
                char c = (char)e.KeyValue;
                // A printable key replaces the whole command text with that one character, which
                // starts a new typed entry.
                if (char.IsDigit(c) || char.IsLetterOrDigit(c) || char.IsNumber(c) || char.IsPunctuation(c))
                    textBoxCommand.Text = c.ToString();

                // Caret and focus move to the text box even when the key changed nothing, so
                // further typing goes there.
                textBoxCommand.SelectionStart = textBoxCommand.Text.Length;       //place cursor at the end of the string
                textBoxCommand.Focus();       //focus on the textBox	
            }
        } // ENDE PreviewKeyDown

        /// <summary>
        /// Handles a right click; Escape and Enter also call it with a dummy point, and that point
        /// is never read. It finishes or cancels the prompt or command according to the mode
        /// fields, checked in the order below.
        /// </summary>
        public void MouseUpRightOperation(Point e)
        {
            // An outer selection is finished by switching OperationMode1 to SelectGeoObjects, so
            // EndOfOperation reports selectedObjects.
            if (OperationModeBase == OperationMode.SelectGeoObjects)
            {
                OperationModeBase = OperationMode.None;
                OperationMode1 = OperationMode.SelectGeoObjects;
                EndOfOperation();
                return;
            }
            else if (OperationMode1 == OperationMode.SelectOneObject)
            {
                // A right click while picking one object reports null as the chosen object.
                operationObject = null;
                EndOfOperation();
            }
            if (OperationMode1 == OperationMode.GetPoint ||
                OperationMode1 == OperationMode.SelectWindow)
            {
                // A bare point or window prompt with no command or selection around it is ended
                // here. Inside a command, the command branches below decide instead.
                if (OperationModeBase == OperationMode.None &&
                    OperationModeCmd == OperationMode.None)
                {
                    EndOfOperation();
                }
            }
            if (OperationModeCmd == OperationMode.Line)
            {
                // Line and arc commands discard the list of added objects and end as Cancelled, so
                // EndOfOperation raises only the escape event.
                objectsAdded.Clear();
                OperationMode1 = OperationMode.Line;
                OperationState1 = OperationState.Cancelled;
                EndOfOperation();
            }
            else if (OperationModeCmd == OperationMode.Arc3P)
            {
                objectsAdded.Clear();
                OperationMode1 = OperationMode.Arc3P;
                OperationState1 = OperationState.Cancelled;
                EndOfOperation();
            }
            else if (OperationModeCmd == OperationMode.Rectangle)
            {
                objectsAdded.Clear();
                OperationMode1 = OperationMode.Rectangle;
                OperationState1 = OperationState.Cancelled;
                EndOfOperation();
            }
            else if (OperationModeCmd == OperationMode.Stretch)
            {
                // Stretch ends as Finished, so EndOfOperation takes its final branch and raises
                // the end-of-operation event with Stretch as the mode.
                OperationModeCmd = OperationMode.Stretch;
                OperationStateCmd = OperationState.None;
                OperationMode1 = OperationMode.Stretch;
                OperationState1 = OperationState.Finished;
                EndOfOperation();
            }
            else if (OperationModeCmd == OperationMode.Polyline)
            {
                OperationMode1 = OperationMode.Polyline;
                // A polyline with fewer than two vertices is removed from the database and the
                // command is cancelled. Otherwise the polyline is purged with SiBase.MPrec and
                // reported as the only added object.
                if (polyTemp.NumVerts < 2)   // Angefangene Polyline verwerfen
                {
                    geoDatabase.RemoveObject(polyTemp);
                    objectsAdded.Clear();
                    RegenerateGraphic();
                    OperationState1 = OperationState.Cancelled;
                }
                else
                {
                    polyTemp.Purge(SiBase.MPrec);
                    objectsAdded.Clear();
                    objectsAdded.Add(polyTemp);
                    OperationMode1 = OperationMode.Polyline;
                    OperationState1 = OperationState.Finished;
                }
                EndOfOperation();
            }
            else if (OperationModeCmd == OperationMode.Trim)
            {
                // In the First and Second trim states a right click is ignored. In any other state
                // it removes the trim highlights and finishes.
                if (OperationStateCmd == OperationState.First ||
                    OperationStateCmd == OperationState.Second)
                    return;
                else
                {
                    trimObjects.SetHighLight(false);
                    OperationMode1 = OperationMode.Trim;
                    OperationState1 = OperationState.Finished;
                    EndOfOperation();
                }
            }
            else if (OperationModeCmd == OperationMode.InsertVertex || OperationModeCmd == OperationMode.RemoveVertex)
            {
                // Vertex insert and remove finish under their own mode, so the end event names the
                // command that ran.
                OperationMode1 = OperationModeCmd;
                OperationState1 = OperationState.Finished;
                EndOfOperation();
            }
        }   // ENDE MouseUpRight

        /// <summary>
        /// Picks the model point for a click, in priority order. An exact coordinate in pExact (X
        /// not NaN) wins, then the active snap point if checkSnap allows snapping, then the cursor
        /// converted by graf.OrgPointF. Example: with a snap mode active, checkSnap true returns
        /// SnapCtrl.pOrg, while checkSnap false returns the cursor position.
        /// </summary>
        private SiPoint Point_PickExactSnap(Point e, SiPoint pExact, bool checkSnap)
        {
            if (!double.IsNaN(pExact.X))     // exact x koordinate
            {
                return pExact.Clone();
            }

            if (checkSnap == false)
                return new SiPoint(graf.OrgPointF(e));
            if (SnapCtrl.mode != ClassSnapControl.SnapMode.None)
                return new SiPoint(SnapCtrl.pOrg.X, SnapCtrl.pOrg.Y);

            return new SiPoint(graf.OrgPointF(e));
        }

        /// <summary>
        /// during operation, not just point
        /// </summary>
        /// <param name="e"></param>
        /// <param name="pExact"></param>
        private void MouseUpOperation(Point e, SiPoint pExact)
        {
            // Stores the picked point for EndOfOperation to report.
            if (OperationMode1 == OperationMode.GetPoint)
            {
                getPointPoint = Point_PickExactSnap(e, pExact, true);
                OperationState1 = OperationState.Finished;
                EndOfOperation();
            }

            else if (OperationMode1 == OperationMode.GetAngle)
            {
                SiPoint arrow = Point_PickExactSnap(e, pExact, true);
                // The angle is measured from the point stored by the previous pick to the new one,
                // and the new point then replaces it. So the event reports the arrow tip together
                // with the angle.
                getAngleValue = getPointPoint.AngleTo(arrow);
                getPointPoint = arrow;
                while (getAngleValue >= 0.0) getAngleValue -= SiReferences.SiAngle.Rad360;
                OperationState1 = OperationState.Finished;
                EndOfOperation();
            }
            else if (OperationMode1 == OperationMode.GetDistance)
            {
                // The distance runs from operationPoint1, which must already hold the base point,
                // to the snapped pick.
                getDistanceValue = operationPoint1.DistanceTo(Point_PickExactSnap(e, pExact, true));
                OperationState1 = OperationState.Finished;
                EndOfOperation();
            }

            else if (OperationMode1 == OperationMode.SelectOneObject)
            {
                // Object selection uses the cursor position without snapping, and FindOneGeoObject
                // works on the panel pixel position.
                selectOneObjectPoint = Point_PickExactSnap(e, pExact, false);
                operationObject = FindOneGeoObject(e);
                OperationState1 = OperationState.Finished;
                EndOfOperation();
            }
            else if (OperationMode1 == OperationMode.SelectWindow)
            {
                // Window selection takes two clicks. The first stores a corner and starts the
                // rubber rectangle; the second builds the selection polygon and ends the prompt.
                if (OperationState1 == OperationState.First)
                {
                    // Only image insertion snaps its corners; plain window selection, here and in
                    // the second step, uses the unsnapped cursor.
                    if (OperationModeCmd == OperationMode.InsertImage)
                    {
                        operationPoint1 = Point_PickExactSnap(e, pExact, true);
                    }
                    else
                    {
                        operationPoint1 = Point_PickExactSnap(e, pExact, false);
                    }

                    // Activates the rubber rectangle from the first corner, then prompts for the
                    // opposite corner.
                    ReversibleRectangleActive = true;
                    reversibleStartPoint = operationPoint1.Clone();
                    ReversibleStart = true;
                    labelCmd.Text = txtOtherCorner;
                    this.Cursor = cursorGetPoint;
                    OperationState1 = OperationState.Second;
                }
                else if (OperationState1 == OperationState.Second)
                {
                    if (OperationModeCmd == OperationMode.InsertImage)
                    {
                        operationPoint2 = Point_PickExactSnap(e, pExact, true);
                    }
                    else
                    {
                        operationPoint2 = Point_PickExactSnap(e, pExact, false);
                    }

                    // Corners are stored in the order p1, (x2,y1), p2, (x1,y2) and the polygon is
                    // closed. For p1 = (0,0) and p2 = (4,3) that gives (0,0), (4,0), (4,3), (0,3),
                    // whichever way the user dragged.
                    polySelect = new ZalvaVia.SiGeoPolyline();
                    polySelect.IsClosed = true;
                    polySelect.Add(operationPoint1.X, operationPoint1.Y);
                    polySelect.Add(operationPoint2.X, operationPoint1.Y);
                    polySelect.Add(operationPoint2.X, operationPoint2.Y);
                    polySelect.Add(operationPoint1.X, operationPoint2.Y);

                    OperationState1 = OperationState.Finished;
                    EndOfOperation();
                }
            }
        }   // ENDE MouseUpOperation

        /// <summary>
        /// Runs on every mouse move. It hides the info tooltip outside ShowInfo, updates the snap
        /// marker during point prompts and redraws the dimension rubber line. In ShowInfo mode it
        /// builds a tooltip for the object under the cursor.
        /// </summary>
        private void MouseMoveOperation(MouseEventArgs e)
        {
            if (OperationMode1 != OperationMode.ShowInfo)
            {
                // Clearing toolTipInfoStr makes the next ShowInfo pass show its text again, even
                // if it matches the last one.
                toolTipInfoStr = "";
                toolTipInfo.Hide(panelGraf);
                GraphicsInfoPanelSwitchedOffEvent?.Invoke();
            }

            // während einer Operation
            if (OperationMode1 == OperationMode.Distance ||
                OperationMode1 == OperationMode.GetPoint ||
                OperationMode1 == OperationMode.GetAngle ||
                OperationMode1 == OperationMode.GetDistance ||
                (OperationMode1 == OperationMode.SelectWindow && OperationModeCmd == OperationMode.InsertImage))
            {
                // The snap search radius is half the pick box size.
                SnapPointHandling(e.Location, PickBoxSize / 2);
            }

            if (OperationModeCmd == OperationMode.DimensionManualHor ||
                OperationModeCmd == OperationMode.DimensionManualVert ||
                OperationModeCmd == OperationMode.DimensionManualAlign)
            {
                // The rubber dimension line is drawn only in the third step, after both measured
                // points are held in operationPoint1 and operationPoint2.
                if (OperationStateCmd == OperationState.Third)
                {
                    if (OperationModeCmd == OperationMode.DimensionManualHor ||
                        OperationModeCmd == OperationMode.DimensionManualVert)
                    {
                        PointF fp = new PointF();
                        fp = graf.OrgPointF(e.Location);
                        // Horizontal and vertical dimensions swap on their own as the cursor
                        // moves. Beside both points and between their Y values, horizontal turns
                        // vertical; above or below both and between their X values, it turns back.
                        // Example: with points (0,0) and (10,5), a cursor at (15,2) switches to
                        // vertical and one at (5,8) back to horizontal.
                        if (OperationModeCmd == OperationMode.DimensionManualHor)
                        {
                            if (SiBase.Between(operationPoint1.Y, fp.Y, operationPoint2.Y, SiBase.MPrec) &&
                                ((fp.X < operationPoint1.X && fp.X < operationPoint2.X) ||
                                (fp.X > operationPoint1.X && fp.X > operationPoint2.X)))
                            {
                                OperationModeCmd = OperationMode.DimensionManualVert;
                            }
                        }
                        else
                        {
                            if (SiBase.Between(operationPoint1.X, fp.X, operationPoint2.X, SiBase.MPrec))
                            {
                                if ((fp.Y < operationPoint1.Y && fp.Y < operationPoint2.Y) ||
                                   (fp.Y > operationPoint1.Y && fp.Y > operationPoint2.Y))
                                {
                                    OperationModeCmd = OperationMode.DimensionManualHor;
                                }
                            }
                        }
                    }

                    if (OperationModeCmd == OperationMode.DimensionManualHor)
                    {
                        SnapPointHandling(e.Location, PickBoxSize / 2);
                        // The horizontal rubber line runs at the cursor's Y, from the X of the
                        // first measured point to the X of the second.
                        Point pP = new Point(graf.PanelValueX(operationPoint2.Xf), e.Y);
                        // The previous line is drawn again first to erase it by XOR; then the new
                        // one is drawn and remembered for the next move.
                        if (PtReversibleLast.X != -1)
                            DrawReversibleLine(PtReversibleOriginal, PtReversibleLast);
                        PtReversibleLast = pP;
                        PtReversibleOriginal = new Point(graf.PanelValueX(operationPoint1.Xf), e.Y);
                        DrawReversibleLine(PtReversibleOriginal, pP);
                    }
                    else if (OperationModeCmd == OperationMode.DimensionManualVert)
                    {
                        SnapPointHandling(e.Location, PickBoxSize / 2);
                        // In the vertical case the line runs at the cursor's X, between the Y
                        // values of the two measured points.
                        Point pP = new Point(e.X, graf.PanelValueY(operationPoint2.Yf));
                        if (PtReversibleLast.X != -1)
                            DrawReversibleLine(PtReversibleOriginal, PtReversibleLast);
                        PtReversibleLast = pP;
                        PtReversibleOriginal = new Point(e.X, graf.PanelValueY(operationPoint1.Yf));
                        DrawReversibleLine(PtReversibleOriginal, pP);
                    }
                    else if (OperationModeCmd == OperationMode.DimensionManualAlign)
                    {
                        SnapPointHandling(e.Location, PickBoxSize / 2);

                        // The aligned dimension line is the measured segment shifted so that it
                        // passes through the cursor. A perpendicular through the cursor is
                        // intersected with the segment's line, and the segment is moved by the
                        // offset from that foot point to the cursor.
                        ZalvaVia.SiGeoLine line = new ZalvaVia.SiGeoLine(operationPoint1, operationPoint2);

                        //calculate according measure
                        SiPoint orthoPoint = new SiPoint(graf.OrgPointF(e.Location));
                        SiPoint bufPoint = orthoPoint.Clone();
                        // A helper point 10 units away, at a right angle to the segment, defines
                        // the perpendicular through the cursor.
                        bufPoint.Polar(line.P1.AngleTo(line.P2) + SiReferences.SiAngle.Rad90, 10.0);
                        ZalvaVia.SiGeoLine cutLine = new ZalvaVia.SiGeoLine(orthoPoint, bufPoint);
                        SiPoint sp = new SiPoint();
                        line.IntersectLine(cutLine, ZalvaVia.SiGeoObject.ConstIntersect.ExtendNeitherLine, ref sp);
                        // dX and dY are the cursor position minus the foot point, so the moved
                        // segment stays parallel to the measured one and passes through the
                        // cursor.
                        double dX = graf.OrgValueX(e.Location.X) - sp.X;
                        double dY = graf.OrgValueY(e.Location.Y) - sp.Y;
                        line.Move(dX, dY);

                        Point pointNew = graf.PanelPoint(new PointF(line.P2.Xf, line.P2.Yf));
                        Point pointOld = graf.PanelPoint(new PointF(line.P1.Xf, line.P1.Yf));
                        Point pPm = pointNew;
                        if (PtReversibleLast.X != -1)
                            DrawReversibleLine(PtReversibleOriginal, PtReversibleLast);
                        PtReversibleLast = pPm;
                        PtReversibleOriginal = pointOld;
                        DrawReversibleLine(PtReversibleOriginal, pPm);
                    }
                }
            }
            else if (OperationMode1 == OperationMode.ShowInfo)     //Geoobjekt-abhängige Infos anzeigen
            {
                graf.TooltipShowCoordinates(panelGraf, e.Location);
                ZalvaVia.SiGeoObject geoFound = null;
                SiPoint3d foundPoint = new SiPoint3d();
                SiPoint3d distToSelfPoint = new SiPoint3d();
                // The object lookup uses the same half pick box radius as snapping.
                foundPoint = PickedOnGeometricObject(e.Location, PickBoxSize / 2, ref geoFound);

                string s = "";
                if (geoFound != null)
                {
                    // A layer not found in layerList is replaced by a placeholder layer, so the
                    // text can still be built.
                    ZalvaVia.SiLayer layer = layerList.GetByName(geoFound.Layer);
                    if (layer is null)        //testet layer gegen layerlista
                        layer = new ZalvaVia.SiLayer("Unknown layer");
                    if (geoFound.GeoType == ZalvaVia.SiGeoObject.ObjType.GeoPolyline)
                    {
                        string sOpen = txtOpen;
                        ZalvaVia.SiSegment sgm = null;
                        (geoFound as ZalvaVia.SiGeoPolyline).GetSegmentAtPoint(new SiPoint(foundPoint.X, foundPoint.Y), out sgm);
                        if ((geoFound as ZalvaVia.SiGeoPolyline).IsClosed)
                            sOpen = txtClosed;
                        s = txtPolyline + ", " + sOpen + "\n" + txtLayer + " = " + layer.UserName;
                        s += string.Format("\n" + txtVerteces + ": {0}", (geoFound as ZalvaVia.SiGeoPolyline).NumVerts.ToString());
                        // Lengths use two decimals and radii three; arc start angles are shown
                        // with one decimal and end angles with two.
                        s += string.Format("\n" + txtLength + ": {0} m", SiBase.DoubleToString((geoFound as ZalvaVia.SiGeoPolyline).Length, 2));
                        s += string.Format("\n" + txtSegment + ": {0} m", SiBase.DoubleToString(sgm.Length, 2));
                    }
                    else if (geoFound.GeoType == ZalvaVia.SiGeoObject.ObjType.GeoLine)
                    {
                        s = txtLine + "\n" + txtLayer + " = " + layer.UserName;
                        s += string.Format("\n" + txtLength + ": {0} m", SiBase.DoubleToString((geoFound as ZalvaVia.SiGeoLine).Length, 2));
                    }
                    else if (geoFound.GeoType == ZalvaVia.SiGeoObject.ObjType.GeoDimension)
                    {

                        s = txtDimension + "\n" + txtLayer + " = " + layer.UserName;
                        s += string.Format("\n" + txtValue + ": {0} m", SiBase.DoubleToString((geoFound as ZalvaVia.SiGeoDimension).Line.Length, 2));
                    }
                    else if (geoFound.GeoType == ZalvaVia.SiGeoObject.ObjType.GeoCircle)
                    {
                        s = txtCircle + "\n" + txtLayer + " = " + layer.UserName;
                        s += string.Format("\n" + txtRadius + ": {0} m", SiBase.DoubleToString((geoFound as ZalvaVia.SiGeoCircle).Radius, 3));
                    }
                    else if (geoFound.GeoType == ZalvaVia.SiGeoObject.ObjType.GeoArc)
                    {
                        s = txtArc + "\n" + txtLayer + " = " + layer.UserName;
                        s += string.Format("\n" + txtRadius + ": {0} m", SiBase.DoubleToString((geoFound as ZalvaVia.SiGeoArc).Radius, 3));
                        s += string.Format("\n" + txtStartAngle + ": {0} °", SiBase.DoubleToString(SiReferences.SiAngle.DegFromRad((geoFound as ZalvaVia.SiGeoArc).StartAngle), 1));
                        s += string.Format("\n" + txtEndAngle + ": {0} °", SiBase.DoubleToString(SiReferences.SiAngle.DegFromRad((geoFound as ZalvaVia.SiGeoArc).EndAngle), 2));
                    }

                    // The tooltip is shown again only when its text changes, so moving along the
                    // same object does not re-show it.
                    if (s != toolTipInfoStr)
                    {
                        toolTipInfoStr = s;
                        toolTipInfo.Show(toolTipInfoStr, panelGraf);
                    }
                }
                else		//Wenn nix gepickt: hide Infobox
                {
                    // With nothing under the cursor, the tooltip is hidden and its remembered text
                    // cleared, so the next hit shows it again.
                    toolTipInfo.Hide(panelGraf);
                    toolTipInfoStr = "";
                }
            }
        }

        #endregion

        #region reversible


        public void DrawReversibleRectangleDashed(Point p1, Point p2)
        {
            DrawReversibleRectangle(p1, p2, FrameStyle.Dashed);
        }

        public void DrawReversibleRectangleThick(Point p1, Point p2)
        {
            DrawReversibleRectangle(p1, p2, FrameStyle.Thick);
        }

        // draws in Client(), Panel=Client()
        public void DrawReversibleRectangle(Point p1, Point p2, FrameStyle fs)
        {
            Rectangle rect = default(Rectangle);

            // Both corners are clamped to the panel bounds before being shifted by the panel
            // location.
            p1.X = Math.Min(Math.Max(p1.X, panelGraf.Location.X), panelGraf.Location.X + panelGraf.Width);
            p1.Y = Math.Min(Math.Max(p1.Y, panelGraf.Location.Y), panelGraf.Location.Y + panelGraf.Height);
            p2.X = Math.Min(Math.Max(p2.X, panelGraf.Location.X), panelGraf.Location.X + panelGraf.Width);
            p2.Y = Math.Min(Math.Max(p2.Y, panelGraf.Location.Y), panelGraf.Location.Y + panelGraf.Height);

            // ControlPaint.DrawReversibleFrame works in screen coordinates, so the corners are
            // converted with PointToScreen.
            p1 = PointToScreen(new Point(p1.X + panelGraf.Location.X, p1.Y + panelGraf.Location.Y));
            p2 = PointToScreen(new Point(p2.X + panelGraf.Location.X, p2.Y + panelGraf.Location.Y));
            // The two corners are normalised into a rectangle with positive width and height. For
            // example, corners (50,40) and (10,20) give X 10, Y 20, width 40 and height 20.
            rect.X = Math.Min(p1.X, p2.X);
            rect.Y = Math.Min(p1.Y, p2.Y);
            rect.Width = Math.Abs(p2.X - p1.X);
            rect.Height = Math.Abs(p2.Y - p1.Y);

            // Drawing the same rectangle twice with the same style restores the pixels, which is
            // how a caller erases it.
            ControlPaint.DrawReversibleFrame(rect, Color.DarkGray, fs);
        }


        /// <summary>
        /// Draws or erases one XOR rubber line between two panel points.
        /// </summary>
        public void DrawReversibleLine(Point p1, Point p2)
        {
            // For these commands the end point is forced horizontal or vertical by GetOrthoPoint.
            // While the command stays the same, the erasing call applies the same rule to the same
            // points and so hits the same pixels.
            if (OperationModeCmd == OperationMode.Line ||
                OperationModeCmd == OperationMode.Polyline ||
                OperationModeCmd == OperationMode.Copy ||
                OperationModeCmd == OperationMode.Stretch ||
                OperationModeCmd == OperationMode.Move ||
                OperationModeCmd == OperationMode.MoveDimText ||
                OperationModeCmd == OperationMode.Mirror)
            {
                p2 = GetOrthoPoint(p1, p2);		// horizontal oder vertikal
            }

            // Both ends are clamped to the panel bounds before the shift to the screen coordinates
            // that ControlPaint.DrawReversibleLine works in.
            p1.X = Math.Min(Math.Max(p1.X, panelGraf.Location.X), panelGraf.Location.X + panelGraf.Width);
            p1.Y = Math.Min(Math.Max(p1.Y, panelGraf.Location.Y), panelGraf.Location.Y + panelGraf.Height);
            p2.X = Math.Min(Math.Max(p2.X, panelGraf.Location.X), panelGraf.Location.X + panelGraf.Width);
            p2.Y = Math.Min(Math.Max(p2.Y, panelGraf.Location.Y), panelGraf.Location.Y + panelGraf.Height);


            p1 = PointToScreen(new Point(p1.X + panelGraf.Location.X, p1.Y + panelGraf.Location.Y));
            p2 = PointToScreen(new Point(p2.X + panelGraf.Location.X, p2.Y + panelGraf.Location.Y));

            ControlPaint.DrawReversibleLine(p1, p2, Color.DarkGray);
        }


        #endregion


    }
}
