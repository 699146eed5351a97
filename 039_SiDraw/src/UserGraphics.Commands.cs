/*
 * Turns picks, selection windows and command-line prompts into multi-step drawing and editing
 * commands. Each Cmd method clears objectsAdded and objectsRemoved, sets OperationModeCmd and
 * OperationStateCmd, and then asks for input through GetPoint, GetDistance, SelectObjects,
 * SelectOneObject or SelectWindow. Those request methods set OperationMode1, which names the input
 * currently awaited, and show a prompt. When the input arrives, OnSelectOneObject,
 * OnObjectsSelected or OnSelectWindow branch on OperationModeBase, OperationModeCmd and
 * OperationStateCmd. They then either ask for the next input or finish the command through
 * EndOfOperation. Commands and handlers share selectedObjects, operationObject, operationPoint1/2,
 * trimObjects and geoDatabase, so a Cmd method must run before the handlers that complete it.
 */
using ZalvaVia;
using SiGraphic;
using SiReferences;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using SiDraw;


namespace SiDraw
{
    public partial class UserGraphics : UserControl
    {
        #region Event Handlers
        /// <summary>
        /// Handles one pick; obj is null when nothing was hit, and p is the pick location. The base
        /// selection mode is checked before any command mode, so while SelectObjects is gathering
        /// objects, no command branch sees the pick. After a command branch accepts an object, it
        /// usually switches to GetPoint, so the next input comes in as a point rather than through
        /// this method.
        /// </summary>
        private void OnSelectOneObject(SiGeoObject obj, SiPoint p)
        {
            if (OperationModeBase == OperationMode.SelectGeoObjects)
            {
                if (obj != null)
                {
                    obj.HighLight = true;
                    // The test is exact equality with Keys.Shift, so Shift held together with Ctrl
                    // or Alt counts as a plain pick and adds the object.
                    if (Control.ModifierKeys == Keys.Shift)
                    {
                        obj.HighLight = false;
                        selectedObjects.RemoveObject(obj);
                    }
                    else
                    {
                        obj.HighLight = true;
                        selectedObjects.Add(obj);
                    }
                    // The display is redrawn before the prompt is repeated, so each pick shows at
                    // once and the user can keep adding objects until the selection is ended in
                    // OnSelectWindow.
                    RegenerateGraphic();
                    SelectOneObject(txtSelectObjects);
                }
                else
                {
                    // A pick on empty space starts a selection window with p as its first corner,
                    // and the finished window comes back through OnSelectWindow.
                    SelectWindow(p);
                }
                // Returning here keeps picks made while gathering a selection away from the
                // command branches below.
                return;
            }
            else if (OperationModeCmd == OperationMode.Trim)
            {
                // Picks to trim are only taken once the cutting edges have been chosen (Second) or
                // after an earlier trim pick (Next). In state First the pick falls through and is
                // ignored.
                if (OperationStateCmd == OperationState.Second || OperationStateCmd == OperationState.Next)
                {
                    if (obj != null)
                    {
                        // The state moves to Next, so the user can trim one object after another
                        // until the command is ended from outside.
                        OperationStateCmd = OperationState.Next;
                        // The cutting edges lose their highlight before the picked object is
                        // changed, so the redraw no longer shows them marked.
                        trimObjects.SetHighLight(false);
                        // Only open polylines and lines are changed here; closed polylines,
                        // circles, arcs and other types are ignored and the prompt is shown again.
                        if ((obj.GeoType == SiGeoObject.ObjType.Polyline && !((SiGeoPolyline)obj).IsClosed) || obj.GeoType == SiGeoObject.ObjType.GeoLine)
                        {
                            // With Shift held, ExecuteDehn runs instead of ExecuteTrim. Both take
                            // the cutting edges, the picked object and the pick point, and the
                            // display is redrawn only when they return true.
                            if (Control.ModifierKeys == Keys.Shift)
                            {
                                if (ExecuteDehn(trimObjects, obj, p))
                                {
                                    RegenerateGraphic();
                                }
                            }
                            else if (ExecuteTrim(trimObjects, obj, p))
                            {
                                RegenerateGraphic();
                            }
                        }
                    }
                    // The trim prompt is repeated after every pick, including a pick on empty
                    // space, so the loop stays open.
                    SelectOneObject(txtPickObjectToTrim);
                    return;
                }
            }
            else if (OperationModeCmd == OperationMode.Stretch)
            {
                // Stretch takes a single polyline, line or arc as operationObject and then asks
                // for the point to move. Any other pick, or a pick on nothing, only repeats the
                // object prompt.
                if (obj != null)
                {
                    if (obj.GeoType == SiGeoObject.ObjType.Polyline || obj.GeoType == SiGeoObject.ObjType.GeoLine || obj.GeoType == SiGeoObject.ObjType.GeoArc)
                    {
                        operationObject = obj;
                        operationObject.HighLight = true;
                        RegenerateGraphic();
                        OperationStateCmd = OperationState.Second;
                        GetPoint(null, txtPickPointToMove, true);
                        return;
                    }
                }
                SelectOneObject(txtSelectObject);
            }
            else if (OperationModeCmd == OperationMode.InsertVertex)
            {
                // A pick on nothing repeats the prompt in any state; an object is only taken while
                // the state is still First.
                if (obj == null)
                {
                    SelectOneObject(txtSelectPolyline);
                }
                else if (OperationStateCmd == OperationState.First)
                {
                    // Only a polyline is accepted; after that the state moves to Next and the
                    // insert position is asked for as a point.
                    if (obj.GeoType != SiGeoObject.ObjType.Polyline)
                    {
                        SelectOneObject(txtSelectPolyline);
                    }
                    else
                    {
                        operationObject = obj;
                        operationObject.HighLight = true;
                        RegenerateGraphic();
                        OperationStateCmd = OperationState.Next;
                        GetPoint(null, txtPickPositionToInsertVertex, true);
                    }
                }
            }
            else if (OperationModeCmd == OperationMode.RemoveVertex)
            {
                // Same pattern as InsertVertex: one polyline is taken in state First, and then the
                // vertex to remove is asked for as a point.
                if (obj == null)
                {
                    SelectOneObject(txtSelectPolyline);
                }
                else if (OperationStateCmd == OperationState.First)
                {
                    if (obj.GeoType != SiGeoObject.ObjType.Polyline)
                    {
                        SelectOneObject(txtSelectPolyline);
                    }
                    else
                    {
                        operationObject = obj;
                        operationObject.HighLight = true;
                        RegenerateGraphic();
                        OperationStateCmd = OperationState.Next;
                        GetPoint(null, txtPickVertexToRemove, true);
                    }
                }
            }
            else if (OperationModeCmd == OperationMode.PolySmooth)
            {
                // Smoothing needs no further input: the picked polyline is stored in
                // operationObject, ExecuteSmooth works on it, and the command ends at once.
                if (obj == null)
                {
                    SelectOneObject(txtSelectPolyline);
                }
                else if (OperationStateCmd == OperationState.First)
                {
                    if (obj.GeoType != SiGeoObject.ObjType.Polyline)
                    {
                        SelectOneObject(txtSelectPolyline);
                    }
                    else
                    {
                        operationObject = obj;
                        ExecuteSmooth();
                        // OperationMode1 is set to the finished command before EndOfOperation, the
                        // same pattern used at every command end in this file.
                        OperationMode1 = OperationMode.PolySmooth;
                        EndOfOperation();
                    }
                }
            }
            else if (OperationModeCmd == OperationMode.MoveDimText)
            {
                if (obj == null)
                {
                    SelectOneObject(txtSelectDimension);
                }
                else
                {
                    // The type test uses is rather than GeoType, so any object of type
                    // SiGeoDimension or a type derived from it is accepted.
                    if (obj is SiGeoDimension)  // Dimension erkannt
                    {
                        // selectedObjects is reduced to the single dimension, so the following
                        // steps of the command work on exactly that object.
                        selectedObjects.Clear();
                        selectedObjects.Add(obj);
                        obj.HighLight = true;
                        RegenerateGraphic();
                        OperationStateCmd = OperationState.Second;
                        GetPoint(null, txtFromPoint, true);
                    }
                    else
                    {
                        SelectOneObject(txtSelectDimension);
                    }
                }
            }

            return;
        }


        /// <summary>
        /// Runs when a multi-object selection is complete. It works on the selectedObjects field;
        /// the list parameter is not read. Move, copy, rotate, mirror, align and scale all move to
        /// state Second and differ only in the first point they ask for.
        /// </summary>
        private void OnObjectsSelected(SiGeoObjectList list)
        {
            if (OperationModeCmd == OperationMode.Move || OperationModeCmd == OperationMode.Copy)
            {
                OperationStateCmd = OperationState.Second;
                GetPoint(null, txtFromPoint, true);
            }
            else if (OperationModeCmd == OperationMode.Rotate)
            {
                OperationStateCmd = OperationState.Second;
                GetPoint(null, txtBasePoint, true);
            }
            else if (OperationModeCmd == OperationMode.Mirror)
            {
                OperationStateCmd = OperationState.Second;
                GetPoint(null, txtFirstPointOfMirrorAxis, true);
            }
            else if (OperationModeCmd == OperationMode.Align)
            {
                OperationStateCmd = OperationState.Second;
                GetPoint(null, txtFirstReferencePoint, true);
            }
            else if (OperationModeCmd == OperationMode.Scale)
            {
                OperationStateCmd = OperationState.Second;
                GetPoint(null, txtBasePoint, true);
            }
            else if (OperationModeCmd == OperationMode.Erase)
            {
                // Erase finishes without further input. The selection is copied into
                // objectsRemoved before it is taken out of geoDatabase, so the record of removed
                // objects holds exactly what was deleted.
                OperationStateCmd = OperationState.None;
                objectsRemoved.Clear();
                objectsRemoved.AddRange(selectedObjects);
                geoDatabase.RemoveObjectList(selectedObjects);
                OperationMode1 = OperationMode.Erase;
                OperationState1 = OperationState.Finished;
                EndOfOperation();
            }
            else if (OperationModeCmd == OperationMode.Trim)
            {
                if (OperationStateCmd == OperationState.First)
                {
                    // The cutting edges are the polylines, lines, circles and ellipses in the
                    // selection; arcs, text and other types are dropped. If none remain, the
                    // selection starts over, and SelectObjects clears the earlier picks.
                    trimObjects = selectedObjects.SelectObjectsOfType(SiGeoObject.ObjType.Polyline);
                    trimObjects.AddRange(selectedObjects.SelectObjectsOfType(SiGeoObject.ObjType.GeoLine));
                    trimObjects.AddRange(selectedObjects.SelectObjectsOfType(SiGeoObject.ObjType.GeoCircle));
                    trimObjects.AddRange(selectedObjects.SelectObjectsOfType(SiGeoObject.ObjType.GeoEllipse));
                    if (trimObjects.Count == 0)
                    {
                        SelectObjects(txtSelectObjects);
                    }
                    else
                    {
                        OperationStateCmd = OperationState.Second;
                        // selectedObjects gets a new empty list, so the later trim picks start
                        // with no selection while trimObjects keeps the edges.
                        selectedObjects = new SiGeoObjectList();
                        SelectOneObject(txtPickObjectToTrim);
                    }
                  }
            }
            else if (OperationModeCmd == OperationMode.Merge)
            {
                if (OperationStateCmd == OperationState.First)
                {
                    // Merge uses only polylines, lines and circles. selectedObjects is replaced by
                    // this filtered list before ExecuteMerge runs, so ExecuteMerge never sees the
                    // other types.
                    SiGeoObjectList mergeObjects = selectedObjects.SelectObjectsOfType(SiGeoObject.ObjType.Polyline);
                    mergeObjects.AddRange(selectedObjects.SelectObjectsOfType(SiGeoObject.ObjType.GeoLine));
                    mergeObjects.AddRange(selectedObjects.SelectObjectsOfType(SiGeoObject.ObjType.GeoCircle));
                    if (mergeObjects.Count == 0)
                    {
                        SelectObjects(txtSelectObjectsToMerge);
                        return;
                    }

                    selectedObjects = mergeObjects;
                    ExecuteMerge();
                    OperationMode1 = OperationMode.Merge;
                    EndOfOperation();
                }
            }
            else if (OperationModeCmd == OperationMode.Properties)
            {
                if (OperationStateCmd == OperationState.First)
                {
                    SiGeoObjectList propertiesObjects = selectedObjects.SelectObjectsOfType(SiGeoObject.ObjType.Polyline);
                    // Properties runs ExecuteProperties once on the selection made in state First
                    // and then ends the command.
                    ExecuteProperties();
                    OperationMode1 = OperationMode.Properties;
                    EndOfOperation();
                }
            }
            else if (OperationModeCmd == OperationMode.Explode)
            {
                // Explode runs on the whole selection in any state, and the running command mode
                // is passed on as the finished mode.
                Explode(selectedObjects);
                OperationMode1 = OperationModeCmd;
                EndOfOperation();
            }
        }


        /// <summary>
        /// Receives the selection rectangle as a polyline. A polyline with four vertices is a real
        /// window; during object selection, any other vertex count is taken as the signal to end
        /// the selection.
        /// </summary>
        private void OnSelectWindow(SiGeoPolyline poly)
        {
            if(OperationModeBase == OperationMode.SelectGeoObjects)
            {
                if (poly.NumVerts == 4)
                {
                    // Shift removes every object found in the window from the selection; otherwise
                    // they are all added, just as with single picks.
                    SiGeoObjectList selection = FindGeoObjectsByWindow(poly);
                    selection.SetHighLight(true);
                    if (Control.ModifierKeys == Keys.Shift)
                    {
                        selection.SetHighLight(false);
                        selectedObjects.RemoveObjectList(selection);
                    }
                    else
                    {
                        selection.SetHighLight(true);
                        selectedObjects.AddRange(selection);
                    }
                    SelectOneObject(txtSelectObjects);
                    RegenerateGraphic();
                }
                else
                {
                    // OperationModeBase is reset to None before the selection ends, so later
                    // single picks go to the command branches of OnSelectOneObject instead of the
                    // selection branch.
                    OperationModeBase = OperationMode.None;
                    OperationMode1 = OperationMode.SelectGeoObjects;
                    OperationState1 = OperationState.Finished;
                    EndOfOperation();
                }
                return;
            }
            if (OperationModeCmd == OperationMode.Rectangle)
            {
                if (poly.NumVerts == 4)
                {
                    // The rectangle is the window polyline itself. It takes the current layer's
                    // properties and is cloned into objectsAdded, which is then added to
                    // geoDatabase. A polyline without four vertices returns without ending the
                    // command.
                    poly.SetLayerProperties(layerList.CurrentLayer);
                    objectsAdded.Add(poly.Clone());
                    geoDatabase.AddRange(objectsAdded);
                    OperationModeCmd = OperationMode.None;
                    OperationMode1 = OperationMode.Rectangle;
                    OperationState1 = OperationState.Finished;
                    EndOfOperation();
                }
                return;
            }
            else if (OperationModeCmd == OperationMode.InsertImage)
            {
                // An empty file name skips the insertion, but EndOfOperation at the end of this
                // branch still runs, so the command always ends here.
                string filename = SiFile.SelectFileToOpen("Bild wählen", "Alle Dateien|*.*|Bitmap|*.bmp|Png-Datei|*.png|Jpg-Datei|*.jpg", "D:\\");
                if (filename.Length > 0)
                {
                    SiPoint p1 = null;
                    SiPoint p2 = null;
                    // MinMaxPoint fills p1 and p2 from the window corners. The image is anchored
                    // lower-left at p1, and its size is the difference between the two points. For
                    // example, p1 (2,3) and p2 (10,7) give width 8 and height 4.
                    poly.MinMaxPoint(out p1, out p2);
                    if (poly.NumVerts == 4)
                    {
                        SiGeoImage image = new SiGeoImage(filename);
                        image.SetLayerProperties(layerList.CurrentLayer);
                        image.InsertionPoint = p1.Clone();
                        image.Width = p2.X - p1.X;
                        image.Height = p2.Y - p1.Y;
                        image.Alignment = SiGeoImage.AlignmentType.LowerLeft;
                        objectsAdded.Add(image);
                        geoDatabase.AddRange(objectsAdded);
                        OperationModeCmd = OperationMode.None;
                        OperationMode1 = OperationMode.InsertImage;
                        OperationState1 = OperationState.Finished;
                    }
                }
                EndOfOperation();
            }
            else if (OperationModeCmd == OperationMode.Print)
            {
                SiPoint p1 = null;
                SiPoint p2 = null;
                // The print area is the extent of the window, taken the same way as for images and
                // passed to PrintDrawing.
                poly.MinMaxPoint(out p1, out p2);
                PrintDrawing(p1, p2);
                OperationMode1 = OperationModeCmd;
                OperationState1 = OperationState.Finished;
                EndOfOperation();
            }
            return;
        }


        private void OnEscape(OperationMode mode)
        {
            // Escape removes the highlight from every object in geoDatabase, whatever the mode,
            // and then redraws.
            geoDatabase.SetHighLight(false);
            RegenerateGraphic();
        }


        private void OnEndOfOperation(OperationMode mode, SiGeoObjectList added, SiGeoObjectList removed)
        {
        }


        private void OnInfoSwitchedOff()
        {
        }


        private void OnLayerAdded()
        {
        }


        private void OnNameChanged(string filename)
        {
        }
        #endregion


        #region Methods
        /// <summary>
        /// Externes Starten des Befehls "GetPoint"
        /// </summary> 
        public void GetPoint(SiPoint last, string prompt, bool eraseCommandLine)
        {
            // last is the anchor of the rubber-band line and may be null. getPointPoint.X is set
            // to NaN before each request, which clears the value left by any earlier request.
            lastGetPointPoint = last;
            getPointPoint.X = double.NaN;
            SetLabelCommand(prompt, eraseCommandLine);
            OperationMode1 = OperationMode.GetPoint;
            OperationState1 = OperationState.First;
            this.Cursor = cursorGetPoint;
            if (last != null)
            {
                // A rubber-band line from last to the cursor is started only when a previous point
                // is given.
                reversibleStartPoint = last.Clone();
                ReversibleStart = true;
                ReversibleLineActive = true;
            }
        }

        public void GetAngle(SiPoint last, string prompt) 
        {
            // With no reference point, the method returns without changing OperationMode1, so
            // whatever input was awaited before stays active.
            if (last == null)
            {
                return;
            }
            // getPointPoint refers to the caller's point object itself rather than a copy, unlike
            // reversibleStartPoint below.
            getPointPoint = last;
            OperationMode1 = OperationMode.GetAngle;
            OperationState1 = OperationState.First;
            SetLabelCommand(prompt, true);
            this.Cursor = cursorGetPoint;
            if (last != null)
            {
                reversibleStartPoint = last.Clone();
                ReversibleStart = true;
                ReversibleLineActive = true;
            }
        }

        /// <summary>
        /// Externes Starten des Befehls "GetDistance"
        /// </summary>
        public void GetDistance(SiPoint last, string prompt, bool eraseLine)
        {
            // A null start point returns without changing the awaited input, as in GetAngle.
            if (last == null)
            {
                return;
            }
            // The start point overwrites operationPoint1. CmdCircle relies on this because it sets
            // operationPoint1 to the same center just before calling here.
            operationPoint1 = last;
            OperationMode1 = OperationMode.GetDistance;
            OperationState1 = OperationState.First;
            SetLabelCommand(prompt, eraseLine);
            this.Cursor = cursorGetPoint;
            if (last != null)
            {
                reversibleStartPoint = last.Clone();
                ReversibleStart = true;
                ReversibleLineActive = true;
            }
        }


        /// <summary>
        /// Externes Starten des Befehls "GetReal"
        /// Die Variable OperationState ist nicht relevant
        /// </summary>
        public void GetReal(string prompt, bool eraseLine)
        {
            // Only the awaited input and the prompt change; the cursor and OperationState1 stay as
            // they were.
            OperationMode1 = OperationMode.GetReal;
            SetLabelCommand(prompt, eraseLine);
        }


        public void GetReal(string prompt, string vorgabe)
        {
            OperationMode1 = OperationMode.GetReal;
            // This overload passes the default text vorgabe to SetLabelCommand in place of the
            // erase flag; the GetText and GetInt pairs below follow the same pattern.
            SetLabelCommand(prompt, vorgabe);
        }


        /// <summary>
        /// Externes Starten des Befehls "GetText"
        /// Die Variable OperationState ist nicht relevant
        /// </summary>
        public void GetText(string prompt, bool eraseLine)
        {
            OperationMode1 = OperationMode.GetText;
            SetLabelCommand(prompt, eraseLine);
        }


        public void GetText(string prompt, string vorgabe)
        {
            OperationMode1 = OperationMode.GetText;
            SetLabelCommand(prompt, vorgabe);
        }


        public void GetInt(string prompt, bool eraseLine)
        {
            OperationMode1 = OperationMode.GetInt;
            SetLabelCommand(prompt, eraseLine);
        }


        public void GetInt(string prompt, string vorgabe)
        {
            OperationMode1 = OperationMode.GetInt;
            SetLabelCommand(prompt, vorgabe);
        }


        /// <summary>
        /// Externes Starten des Befehls "SelectOneObject"
        /// </summary>
        public void SelectOneObject(string prompt)
        {
            // The select cursor is shown, and the command line is always erased before the prompt.
            OperationMode1 = OperationMode.SelectOneObject;
            this.Cursor = cursorSelect;
            SetLabelCommand(prompt, true);
        }


        public void SelectPosition(string prompt)
        {
            OperationMode1 = OperationMode.SelectPosition;
            this.Cursor = cursorSelect;
            SetLabelCommand(prompt, true);
         }


        /// <summary>
        /// Externes Starten des Befehls "SelectWindow"
        /// </summary>
        public void SelectWindow(SiPoint pstart)
        {
            // polySelect is emptied so a new window never continues an earlier one.
            OperationMode1 = OperationMode.SelectWindow;
            polySelect.Clear();
            this.Cursor = cursorGetPoint;
            // With a known first corner, the request moves straight to state Second and shows a
            // rubber-band rectangle from pstart, converted to panel coordinates by
            // graf.PanelPoint. Without one, it waits in state First for the first corner.
            if (pstart != null)
            {
                operationPoint1 = pstart.Clone();
                ReversibleRectangleActive = true;
                PtReversibleOriginal = graf.PanelPoint(pstart.PointF);
                reversibleStartPoint = pstart.Clone();
                ReversibleStart = true;
                SetLabelCommand(txtOtherCorner, false);
                OperationState1 = OperationState.Second;
            }
            else
            {
                OperationState1 = OperationState.First;
                SetLabelCommand(txtFirstCorner, true);
            }
        }


        public void SelectObjects(string prompt)
        {
            // Setting OperationModeBase sends the following picks to the selection branch of
            // OnSelectOneObject. Clearing selectedObjects means each call starts an empty
            // selection.
            OperationModeBase = OperationMode.SelectGeoObjects;
            selectedObjects.Clear();
            SelectOneObject(prompt);
        }
        #endregion


        #region Commands
        /// <summary>
        /// Kommandozeile (Befehl: Linie)
        /// </summary>
        public void CmdLine(SiPoint p)
        {
            // Every command starts by clearing the lists of added and removed objects and by
            // storing itself in OperationModeLast. The drawing commands then stop with state
            // Cancelled when the current layer is locked, before any input is asked for.
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Line;
            OperationModeLast = OperationModeCmd;
            if (layerList.CurrentLayer.IsLocked)
            {
                OperationState1 = OperationState.Cancelled;
                EndOfOperation();
                return;
            }
            // Without a point, the command asks for the first point. A given point becomes the
            // first point, and the command goes straight to the second point with a rubber-band
            // line from p.
            if (p == null)
            {
                OperationStateCmd = OperationState.First;
                GetPoint(null, txtFirstPoint, true);
            }
            else
            {
                operationPoint1 = new SiPoint(p);
                PtReversibleOriginal = graf.PanelPoint(p.PointF);
                OperationStateCmd = OperationState.Second;
                GetPoint(p, txtSecondPoint, true);
            }
        }

        /// <summary>
        /// Kommandozeile (Befehl: Bogen 3P)
        /// </summary>
        public void CmdArc3P(SiPoint p)
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Arc3P;
            OperationModeLast = OperationModeCmd;
            if (layerList.CurrentLayer.IsLocked)
            {
                OperationState1 = OperationState.Cancelled;
                EndOfOperation();
                return;
            }
            // Same entry logic as CmdLine: a given point becomes the first of the three arc
            // points.
            if (p == null)
            {
                OperationStateCmd = OperationState.First;
                GetPoint(null, txtFirstPoint, true);
            }
            else
            {
                operationPoint1 = new SiPoint(p);
                PtReversibleOriginal = graf.PanelPoint(p.PointF);
                OperationStateCmd = OperationState.Second;
                GetPoint(p, txtSecondPoint, true);
            }
        }


        /// <summary>
        /// Kommandozeile (Befehl: Kreis)
        /// </summary>
        public void CmdCircle(SiPoint p)
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Circle;
            OperationModeLast = OperationModeCmd;
            if (layerList.CurrentLayer.IsLocked)
            {
                OperationState1 = OperationState.Cancelled;
                EndOfOperation();
                return;
            }
            if (p == null)
            {
                OperationStateCmd = OperationState.First;
                GetPoint(null, txtCenterPoint, true);
            }
            else
            {
                operationPoint1 = new SiPoint(p);
                PtReversibleOriginal = graf.PanelPoint(p.PointF);
                OperationStateCmd = OperationState.Second;
                // The last radius is read from the registry (key LastRadius, default "1.0") into
                // the command box. GetDistance then passes false for eraseLine, unlike the
                // false-free prompts elsewhere, so the prefilled text is not erased.
                textBoxCommand.Text = registry.ReadKeyString("UserGraphics", "LastRadius", "1.0");
                GetDistance(p, txtRadius, false);
            }
        }


        /// <summary>
        /// Kommandozeile (Befehl: Polyline)
        /// </summary>
        public void CmdPolyline()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Polyline;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            if (layerList.CurrentLayer.IsLocked)
            {
                OperationState1 = OperationState.Cancelled;
                EndOfOperation();
                return;
            }
            // The temporary polyline is added to geoDatabase before any point is given, so it
            // already belongs to the drawing while its vertices are gathered.
            polyTemp = new SiGeoPolyline();
            polyTemp.SetLayerProperties(layerList.CurrentLayer);
            geoDatabase.Add(polyTemp);
            GetPoint(null, txtFirstPoint, true);
        }


        /// <summary>
        /// Kommandozeile (Befehl: Punkt)
        /// </summary>
        public void CmdPoint()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Point;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            if (layerList.CurrentLayer.IsLocked)
            {
                OperationState1 = OperationState.Cancelled;
                EndOfOperation();
                return;
            }
            GetPoint(null, txtSetPoint, true);
        }


        /// <summary>
        /// Kommandozeile (Befehl: Text)
        /// </summary>
        public void CmdText()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Text;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            if (layerList.CurrentLayer.IsLocked)
            {
                OperationState1 = OperationState.Cancelled;
                EndOfOperation();
                return;
            }
            // The text object gets the current layer's properties now, but is not added to
            // geoDatabase here; only the insertion point is asked for.
            textTemp = new SiGeoText();
            textTemp.SetLayerProperties(layerList.CurrentLayer);
            GetPoint(null, txtInsertionPoint, true);
        }
        
        
        
        /// <summary>
        /// Kommandozeile (Befehl: Rechteck)
        /// </summary>
        public void CmdRectangle()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Rectangle;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            if (layerList.CurrentLayer.IsLocked)
            {
                OperationState1 = OperationState.Cancelled;
                EndOfOperation();
                return;
            }
            // The rectangle is drawn as a selection window, and the result is handled in the
            // Rectangle branch of OnSelectWindow.
            SelectWindow(null);
        }


        public void CmdDimOrtho()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            // The orthogonal dimension runs as DimensionManualHor and always starts by asking for
            // its first point.
            OperationModeCmd = OperationMode.DimensionManualHor;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            if (layerList.CurrentLayer.IsLocked)
            {
                OperationState1 = OperationState.Cancelled;
                EndOfOperation();
                return;
            }
            GetPoint(null, txtSelectFirstPointOfDimension, true);
        }


        public void CmdDimAligned(SiPoint p1, SiPoint p2)
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.DimensionManualAlign;
            OperationModeLast = OperationModeCmd;
            if (layerList.CurrentLayer.IsLocked)
            {
                OperationState1 = OperationState.Cancelled;
                EndOfOperation();
                return;
            }
            // Any combination of known points is accepted. With none, the first point is asked
            // for. With only p1, the second point is asked for, without a rubber-band line. With
            // only p2, p2 is passed to OnGetPoint in state First, the state used for the first
            // pick. With both, the state goes to Third and the dimension position is asked for.
            if (p1 == null && p2 == null)
            {
                OperationStateCmd = OperationState.First;
                GetPoint(null, txtSelectFirstPointOfDimension, true);
            }
            else if (p1 != null && p2 == null)
            {
                OperationStateCmd = OperationState.Second;
                operationPoint1 = p1.Clone();
                GetPoint(null, txtSelectSecondPointOfDimension, true);
            }
            else if (p1 == null && p2 != null)
            {
                OperationStateCmd = OperationState.First;
                OnGetPoint(p2);
            }
            else
            {
                operationPoint1 = p1.Clone();
                operationPoint2 = p2.Clone();
                OperationStateCmd = OperationState.Third;
                GetPoint(null, txtSelectPositionOfDimension, false);
            }
        }


        /// <summary>
        /// Kommandozeile (Befehl: Erase)
        /// </summary>
        public void CmdErase()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Erase;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            // Erase, like the other editing commands, has no locked-layer check. It gathers
            // objects with SelectObjects, and the deletion happens in OnObjectsSelected.
            SelectObjects(txtSelectObjectsToErase);
        }


        /// <summary>
        /// Kommandozeile (Befehl: Move)
        /// </summary>
        public void CmdMove()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Move;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            // The point prompts for move and copy follow from OnObjectsSelected once the selection
            // is complete.
            SelectObjects(txtSelectObjects);
        }


        /// <summary>
        /// Kommandozeile (Befehl: Copy)
        /// </summary>
        public void CmdCopy()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Copy;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            SelectObjects(txtSelectObjects);
        }


        /// <summary>
        /// Kommandozeile (Befehl: Rotate)
        /// </summary>
        public void CmdRotate()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Rotate;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            SelectObjects(txtSelectObjects);
        }


        /// <summary>
        /// Kommandozeile (Befehl: Mirror)
        /// </summary>
        public void CmdMirror()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Mirror;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            SelectObjects(txtSelectObjects);
        }


        /// <summary>
        /// Kommandozeile (Befehl: Align)
        /// </summary>
        public void CmdAlign()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Align;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            SelectObjects(txtSelectObjects);
        }


        /// <summary>
        /// Kommandozeile (Befehl: Verschiebe Bemaßungstext)
        /// </summary>
        public void CmdMoveDimText()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.MoveDimText;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            // Only one object is picked here, and OnSelectOneObject accepts it only if it is a
            // dimension.
            SelectOneObject(txtSelectDimension);
        }


        /// <summary>
        /// Kommandozeile (Befehl: Scale)
        /// </summary>
        public void CmdScale()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Scale;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            SelectObjects(txtSelectObjects);
        }


        /// <summary>
        /// Kommandozeile (Befehl: Trim)
        /// </summary>
        public void CmdTrim()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Trim;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            // The objects selected first are the cutting edges; the objects to trim are picked one
            // at a time afterwards.
            SelectObjects(txtSelectTrimObjects);
        }


        /// <summary>
        /// Kommandozeile (Befehl: Stretch)
        /// </summary>
        public void CmdStretch()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Stretch;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            // Stretch works on a single pick; the object types it accepts are checked in
            // OnSelectOneObject.
            SelectOneObject(txtSelectObject);
        }


        /// <summary>
        /// Kommandozeile (Befehl: Merge)
        /// </summary>
        public void CmdMerge()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.Merge;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            SelectObjects(txtSelectObjectsToMerge);
        }


        /// <summary>
        /// Kommandozeile (Befehl: InsertVertex)
        /// </summary>
        public void CmdInsertVertex()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.InsertVertex;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            // Only a polyline is accepted in the InsertVertex branch of OnSelectOneObject; any
            // other pick repeats this prompt.
            SelectOneObject(txtSelectPolyline);
        }


        /// <summary>
        /// Kommandozeile (Befehl: RemoveVertex)
        /// </summary>
        public void CmdRemoveVertex()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.RemoveVertex;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            SelectOneObject(txtSelectPolyline);
        }


        /// <summary>
        /// Kommandozeile (Befehl: InsertImage)
        /// </summary>
        public void CmdInsertImage()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.InsertImage;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            if (layerList.CurrentLayer.IsLocked)
            {
                OperationState1 = OperationState.Cancelled;
                EndOfOperation();
                return;
            }
            // Unlike the other editing commands, inserting an image checks for a locked layer. It
            // first asks for a window that sets the image's size, and the file is chosen in
            // OnSelectWindow.
            SelectWindow(null);
        }


        /// <summary>
        /// Kommandozeile (Befehl: PolySmooth)
        /// </summary>
        public void CmdSmooth()
        {
            objectsAdded.Clear();
            objectsRemoved.Clear();
            OperationModeCmd = OperationMode.PolySmooth;
            OperationStateCmd = OperationState.First;
            OperationModeLast = OperationModeCmd;
            // The smoothing itself runs in OnSelectOneObject as soon as a polyline is picked.
            SelectOneObject(txtSelectPolyToSmooth);
        }
        #endregion
    }
}
