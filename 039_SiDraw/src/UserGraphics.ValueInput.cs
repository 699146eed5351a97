/*
 * Reacts to the values a running drawing command asks for: picked points, typed reals, distances
 * and angles. Each handler branches on OperationModeCmd and OperationStateCmd and keeps earlier
 * picks in operationPoint1 to operationPoint3. It then either advances the state and asks for the
 * next input through GetPoint, GetReal, GetDistance or GetAngle, or performs the command. The
 * replies to those requests come back into these handlers, so one command is a chain of such
 * calls. A finished command adds new objects to both geoDatabase and objectsAdded or changes
 * selectedObjects, sets OperationMode1 and OperationState1, and calls EndOfOperation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SiGraphic;
using ZalvaVia;
using SiReferences;

namespace SiDraw
{
  public partial class UserGraphics : System.Windows.Forms.UserControl
  {
    /// <summary>
    /// Acts on a typed number only in the text-size step (Text, Second) and the scale-factor step
    /// (Scale, Third); in any other mode or state it does nothing.
    /// </summary>
    private void OnGetReal(double real)
    {
      if (OperationModeCmd == OperationMode.Text && OperationStateCmd == OperationState.Second)
      {
        // A zero or negative value leaves textTemp's size as it was, but the command still goes on
        // to ask for the text.
        if (real > 0)
        {
          // When registry is null the size is still applied to textTemp but is not kept for the
          // next text command.
          if (registry != null)  // can be null
            registry.WriteKeyString("UserGraphics", "TextSize", getTextString);
            
          textTemp.TextSize = getRealValue;
        }
        // The state moves to Third before GetText asks for the text content.
        OperationStateCmd = OperationState.Third;
        GetText(txtInsertText, true);
      }
      // operationPoint1 here is the base point stored by the Scale branch of OnGetPoint.
      if (OperationModeCmd == OperationMode.Scale && OperationStateCmd == OperationState.Third)
      {
        selectedObjects.Scale(operationPoint1, real);
        // Dimension texts are strings, so each one is parsed, multiplied by the factor and written
        // back with dimensionDigits decimals; with factor 2, "12.5" becomes 25 in that format.
        foreach (SiGeoObject o in (List<SiGeoObject>)selectedObjects)
        {
          if (o is SiGeoDimension)
          {
            SiGeoDimension dim = (SiGeoDimension)o;
            double value = SiBase.StringToDouble(dim.Text.Text);
            value *= real;
            dim.Text.Text = SiBase.DoubleToString(value, dimensionDigits);
          }
        }

        // Unlike most branches, OperationStateCmd is left at Third; only OperationMode1 and
        // OperationState1 are marked finished.
        OperationState1 = OperationState.Finished;
        OperationMode1 = OperationModeCmd;
        EndOfOperation();
      }
    }

    /// <summary>
    /// Used only for the circle radius, which is asked for by the Circle branch of OnGetPoint with
    /// the centre in operationPoint1.
    /// </summary>
    private void OnGetDistance(double real)
    {
      if (OperationModeCmd == OperationMode.Circle && OperationStateCmd == OperationState.Second)
      {
        // The radius is stored with 4 decimals and used as the default radius on the next circle;
        // a non-positive radius is not stored, but a circle is still created with it.
        if (real > 0 && registry != null)  // can be null
          registry.WriteKeyString("UserGraphics", "LastRadius", SiBase.DoubleToString(real, 4));
        SiGeoCircle g = new SiGeoCircle(operationPoint1, real);
        g.SetLayerProperties(layerList.CurrentLayer);
        geoDatabase.Add(g);
        objectsAdded.Add(g);
        OperationStateCmd = OperationState.Finished;
        OperationMode1 = OperationMode.Circle;
        OperationState1 = OperationState.Finished;
        EndOfOperation();
      }
    }

    /// <summary>
    /// Handles only the Rotate command in state Third, whose angle request was started from the
    /// picked base point.
    /// </summary>
    private void OnGetAngle(SiPoint p, double angle)
    {
      if (OperationModeCmd == OperationMode.Rotate && OperationStateCmd == OperationState.Third)
      {
        // A non-negative angle rotates the selection about p at once. A negative value switches to
        // rotating by two picks instead: p is kept in operationPoint2 as the reference, and the
        // Fourth state of OnGetPoint finishes the rotation.
        if (angle >= 0)
        {
          selectedObjects.Rotate(p, angle);
          selectedObjects.SetHighLight(false);
          OperationMode1 = OperationMode.Rotate;
          OperationState1 = OperationState.Finished;
          EndOfOperation();
        }
        else
        {
          operationPoint2 = p.Clone();
          OperationStateCmd = OperationState.Fourth;
          GetPoint(operationPoint1, txtPointToDefineAngle, false);
        }
      }
    }

    /// <summary>
    /// With orthoMode on, p2 is snapped onto the horizontal or vertical through p1, chosen by the
    /// larger offset; p1 (0,0) and p2 (10,3) give (10,0), while the tie (5,5) gives (0,5). With
    /// orthoMode off, p2 is returned as it is.
    /// </summary>
    private Point GetOrthoPoint(Point p1, Point p2)
    {
      if (orthoMode)
      {
        if (Math.Abs(p1.X - p2.X) > Math.Abs(p1.Y - p2.Y))
        {
          return new Point(p2.X, p1.Y);
        }
        else
        {
          return new Point(p1.X, p2.Y);
        }
      }
      else return p2;
    }

    /// <summary>
    /// The same rule in drawing coordinates; every path returns a new point, so callers may change
    /// the result without touching p2.
    /// </summary>
    private SiPoint GetOrthoPoint(SiPoint p1, SiPoint p2)
    {
      if (orthoMode)
      {
        if (Math.Abs(p1.X - p2.X) > Math.Abs(p1.Y - p2.Y))
        {
          return new SiPoint(p2.X, p1.Y);
        }
        else
        {
          return new SiPoint(p1.X, p2.Y);
        }
      }
      else return p2.Clone();
    }

    /// <summary>
    /// The mode selects the command and the state tells which pick of that command this is; a mode
    /// or state not listed is ignored.
    /// </summary>
    private void OnGetPoint(SiPoint p)
    {
      if (OperationModeCmd == OperationMode.Line)
      {
        if (OperationStateCmd == OperationState.First)
        {
          operationPoint1 = p.Clone();
          OperationStateCmd = OperationState.Second;
          GetPoint(p, txtSecondPoint, false);
        }
        else if (OperationStateCmd == OperationState.Second)
        {
          // The state is cleared before the line is built, so the command takes no further picks
          // after this one.
          OperationStateCmd = OperationState.None;
          // Only the second point is snapped, relative to the first; lastLinePoint keeps the
          // snapped end.
          operationPoint2 = GetOrthoPoint(operationPoint1, p.Clone());
          lastLinePoint = operationPoint2.Clone();

          SiGeoLine line = new SiGeoLine(operationPoint1, operationPoint2);
          line.SetLayerProperties(layerList.CurrentLayer);

          objectsAdded.Add(line);
          geoDatabase.Add(line);
          OperationMode1 = OperationMode.Line;
          OperationState1 = OperationState.Finished;
          EndOfOperation();
        }
      }
      else if (OperationModeCmd == OperationMode.Polyline)
      {
        // The first vertex is taken as picked; each later one is snapped against the previous
        // vertex, which operationPoint1 carries between picks. This branch adds one vertex per
        // pick and never ends the command itself.
        if (polyTemp.NumVerts == 0)
        {
          operationPoint1 = p.Clone();
        }
        else
        {
          operationPoint1 = GetOrthoPoint(operationPoint1, p.Clone());
        }
        polyTemp.Add(new SiPoint(operationPoint1));

        GetPoint(p, txtNextPoint, false);
      }
      else if (OperationModeCmd == OperationMode.Arc3P)
      {
        // Three picks in a row; the arc is built from them in pick order.
        if (OperationStateCmd == OperationState.First)
        {
          operationPoint1 = p.Clone();
          OperationStateCmd = OperationState.Second;
          GetPoint(p, txtSecondPoint, false);
        }
        else if (OperationStateCmd == OperationState.Second)
        {
          operationPoint2 = p.Clone();
          OperationStateCmd = OperationState.Third;
          GetPoint(p, txtThirdPoint, false);
        }
        else if (OperationStateCmd == OperationState.Third)
        {
          OperationStateCmd = OperationState.None;
          operationPoint3 = p.Clone();

          // The last pick is kept in lastLinePoint, as in the Line command.
          lastLinePoint = p.Clone();
          SiGeoArc arc = new SiGeoArc(operationPoint1, operationPoint2, operationPoint3);
          arc.SetLayerProperties(layerList.CurrentLayer);
          objectsAdded.Add(arc);
          geoDatabase.Add(arc);
          OperationMode1 = OperationMode.Arc3P;
          OperationState1 = OperationState.Finished;
          EndOfOperation();
        }
      }
      else if (OperationModeCmd == OperationMode.Point)
      {
        // One pick creates one point object and ends the command.
        ZalvaVia.SiGeoPoint point = new SiGeoPoint(p.Clone());
        point.SetLayerProperties(layerList.CurrentLayer);
        geoDatabase.Add(point);
        objectsAdded.Add(point);

        OperationStateCmd = OperationState.Finished;
        OperationMode1 = OperationMode.Point;
        OperationState1 = OperationState.Finished;
        EndOfOperation();
      }
      else if (OperationModeCmd == OperationMode.Circle && OperationStateCmd == OperationState.First)
      {
        // The centre is stored first; the command box is pre-filled with the last radius, or "1.0"
        // when none is stored, and OnGetDistance receives the answer.
        operationPoint1 = p.Clone();
        OperationStateCmd = OperationState.Second;
        if (registry != null)  // can be null
          textBoxCommand.Text = registry.ReadKeyString("UserGraphics", "LastRadius", "1.0");
        else
          textBoxCommand.Text = "1.0";
        GetDistance(p, txtRadius, false);
      }

      else if (OperationModeCmd == OperationMode.Move)
      {
        // Move starts at state Second: a base pick, then a target pick.
        if (OperationStateCmd == OperationState.Second)
        {
          operationPoint1 = p.Clone();
          OperationStateCmd = OperationState.Third;
          GetPoint(p, txtToPoint, false);
        }
        else if (OperationStateCmd == OperationState.Third)
        {
          OperationStateCmd = OperationState.None;
          operationPoint2 = GetOrthoPoint(operationPoint1, p.Clone());
          // The selection is shifted by target minus base; base (1,1) and target (4,5) move it by
          // (3,4).
          selectedObjects.Move(operationPoint2.X - operationPoint1.X, operationPoint2.Y - operationPoint1.Y);
          selectedObjects.SetHighLight(false);
          OperationMode1 = OperationMode.Move;
          OperationState1 = OperationState.Finished;
          EndOfOperation();
        }
      }
      else if (OperationModeCmd == OperationMode.MoveDimText)
      {
        if (OperationStateCmd == OperationState.Second)
        {
          operationPoint1 = p.Clone();
          OperationStateCmd = OperationState.Third;
          GetPoint(p, txtToPoint, false);
        }
        else if (OperationStateCmd == OperationState.Third)
        {
          OperationStateCmd = OperationState.None;
          // Only the first selected object is used, and the cast throws InvalidCastException
          // unless it is a SiGeoDimension; only its text is shifted.
          SiGeoDimension dim = (SiGeoDimension)selectedObjects[0];

          operationPoint2 = GetOrthoPoint(operationPoint1, p.Clone());
          dim.Text.Move(operationPoint2.X - operationPoint1.X, operationPoint2.Y - operationPoint1.Y);
          selectedObjects.SetHighLight(false);
          OperationMode1 = OperationMode.MoveDimText;
          OperationState1 = OperationState.Finished;
          EndOfOperation();
        }
      }
      else if (OperationModeCmd == OperationMode.Copy)
      {
        if (OperationStateCmd == OperationState.Second)
        {
          operationPoint1 = p.Clone();
          OperationStateCmd = OperationState.Third;
          GetPoint(p, txtToPoint, false);
        }
        else if (OperationStateCmd == OperationState.Third)
        {
          OperationStateCmd = OperationState.None;
          operationPoint2 = GetOrthoPoint(operationPoint1, p.Clone());

          selectedObjects.SetHighLight(false);
          // The clones are added to geoDatabase and objectsAdded before they are moved, so the
          // same objects that were added receive the offset while the originals stay in place.
          SiGeoObjectList newGeos = selectedObjects.Clone();

          geoDatabase.AddRange(newGeos);
          objectsAdded.AddRange(newGeos);
          newGeos.Move(operationPoint2.X - operationPoint1.X, operationPoint2.Y - operationPoint1.Y);
          OperationMode1 = OperationMode.Copy;
          OperationState1 = OperationState.Finished;
          EndOfOperation();
        }
      }
      else if (OperationModeCmd == OperationMode.Text)
      {
        // The pick becomes the insertion point; the default size comes from the stored TextSize,
        // with "0.1" when nothing is stored or the stored value is empty, and OnGetReal takes the
        // answer.
        operationPoint1 = p.Clone();

        textTemp.InsertionPoint = new SiPoint(operationPoint1);

        OperationStateCmd = OperationState.Second;

        string value = "";
        if (registry != null)  // can be null
          value = registry.ReadKeyString("UserGraphics", "TextSize", "0.1");
        if (value.Length == 0) value = "0.1";

        textBoxCommand.Focus();
        GetReal(txtTextsize, value);
      }
      else if (OperationModeCmd == OperationMode.Rotate)
      {
        // Stores the centre and asks for an angle; OnGetAngle either rotates at once or returns
        // here in state Fourth.
        if (OperationStateCmd == OperationState.Second)
        {
          operationPoint1 = p.Clone();

          OperationStateCmd = OperationState.Third;
          GetAngle(p, txtRotateByAngle);
        }
        else if (OperationStateCmd == OperationState.Fourth)
        {
          // The rotation is the angle between the direction to this pick and the reference
          // direction from operationPoint2, taken around operationPoint1. It is applied about
          // lastGetPointPoint.
          double angle1 = operationPoint1.AngleTo(p);
          double angle2 = operationPoint1.AngleTo(operationPoint2);

          angle2 = -SiAngle.AddAngle(angle2, -angle1);
          selectedObjects.Rotate(lastGetPointPoint, angle2);
          selectedObjects.SetHighLight(false);

          OperationMode1 = OperationMode.Rotate;
          OperationState1 = OperationState.Finished;
          EndOfOperation();
        }
      }
      else if (OperationModeCmd == OperationMode.Mirror)
      {
        // The mirror axis runs from the first pick to the second, snapped by orthoMode.
        if (OperationStateCmd == OperationState.Second)
        {
          operationPoint1 = p.Clone();

          OperationStateCmd = OperationState.Third;
          GetPoint(p, txtSecondPointOfMirrorAxis, false);
        }
        else if (OperationStateCmd == OperationState.Third)
        {
          SiPoint pMirror = GetOrthoPoint(operationPoint1, p);
          selectedObjects.Mirror(operationPoint1, pMirror);
          selectedObjects.SetHighLight(false);

          OperationMode1 = OperationModeCmd;
          OperationState1 = OperationState.Finished;
          EndOfOperation();
        }
      }
      else if (OperationModeCmd == OperationMode.Align)
      {
        // Align takes four picks: first reference point, first target point, second reference
        // point and second target point.
        if (OperationStateCmd == OperationState.Second)
        {
          operationPoint1 = p.Clone();

          OperationStateCmd = OperationState.Third;
          GetPoint(p, txtFirstTargetPoint, false);
        }
        else if (OperationStateCmd == OperationState.Third)
        {
          operationPoint2 = p.Clone();

          OperationStateCmd = OperationState.Fourth;
          GetPoint(null, txtSecondReferencePoint, false);
        }
        else if (OperationStateCmd == OperationState.Fourth)
        {
          operationPoint3 = p.Clone();
          // A second reference point within MPrec of the first gives no direction, so the same
          // request is repeated.
          if (operationPoint3.DistanceTo(operationPoint1) < SiBase.MPrec)
          {
            OperationStateCmd = OperationState.Fourth;
            GetPoint(null, txtSecondReferencePoint, false);
          }
          else
          {
            OperationStateCmd = OperationState.Last;
            GetPoint(p, txtSecondTargetPoint, false);
          }
        }
        else if (OperationStateCmd == OperationState.Last)
        {
          // The same applies to a second target point within MPrec of the first target.
          if (p.DistanceTo(operationPoint2) < SiBase.MPrec)
          {
            OperationStateCmd = OperationState.Last;
            GetPoint(null, txtSecondTargetPoint, false);
          }
          else
          {
            OperationStateCmd = OperationState.Finished;
            GetPoint(p, txtSecondTargetPoint, false);

            // The selection is moved so the first reference point lands on the first target point,
            // then rotated about that target by the AngleDiff between the reference direction and
            // the target direction. For example, a reference direction of 0 and a target direction
            // of 90° give AngleDiff(0, 90°). The size is not changed.
            double angle1 = operationPoint1.AngleTo(operationPoint3);
            double angle2 = operationPoint2.AngleTo(p);
            double angle3 = SiAngle.AngleDiff(angle1, angle2);

            selectedObjects.Move(operationPoint2.X - operationPoint1.X, operationPoint2.Y - operationPoint1.Y);
            selectedObjects.Rotate(operationPoint2, angle3);
            selectedObjects.SetHighLight(false);

            OperationMode1 = OperationMode.Align;
            OperationState1 = OperationState.Finished;
            EndOfOperation();
          }
        }
      }
      else if (OperationModeCmd == OperationMode.Scale)
      {
        if (OperationStateCmd == OperationState.Second)
        {
          // The base point keeps the picked instance itself, not a clone; the factor then arrives
          // in OnGetReal.
          operationPoint1 = p;

          OperationStateCmd = OperationState.Third;
          GetReal(txtScaleFactor, true);
        }
      }
      else if (OperationModeCmd == OperationMode.Stretch)
      {
        // Stretch works on operationObject alone. The pick must lie within MPrec of a line end, a
        // polyline vertex or an image corner, otherwise the request is repeated in state Second.
        if (OperationStateCmd == OperationState.Second)
        {
          operationPoint1 = p;
          bool isInPoints = false;
          if (operationObject.GeoType == SiGeoObject.ObjType.Line)
          {
            SiGeoLine line = (SiGeoLine)operationObject;
            if (operationPoint1.DistanceTo(line.P1) < SiBase.MPrec || operationPoint1.DistanceTo(line.P2) < SiBase.MPrec)
            {
              isInPoints = true;
            }
          }
          else if (operationObject.GeoType == SiGeoObject.ObjType.Polyline)
          {
            SiGeoPolyline polyline = (SiGeoPolyline)operationObject;

            for (int i = 0; i < polyline.NumVerts; i++)
            {
              if (operationPoint1.DistanceTo(polyline.Point(i)) < SiBase.MPrec)
              {
                isInPoints = true;
                break;
              }
            }
          }
          else if (operationObject.GeoType == SiGeoObject.ObjType.Image)
          {
            // Image corners come from DestRect, computed with the current pixel size of graf.
            SiGeoPolyline polyline = ((SiGeoImage)operationObject).DestRect(graf.PixelSizeX, graf.PixelSizeY);

            for (int i = 0; i < polyline.NumVerts; i++)
            {
              if (operationPoint1.DistanceTo(polyline.Point(i)) < SiBase.MPrec)
              {
                isInPoints = true;
                break;
              }
            }
          }

          if (!isInPoints)
          {
            GetPoint(null, txtPickPointToMove, true);
            return;
          }

          OperationStateCmd = OperationState.Third;
          GetPoint(p, txtToPoint, true);


        }
        else if (OperationStateCmd == OperationState.Third)
        {
          OperationStateCmd = OperationState.None;
          // Calling GetOrthoPoint again on an already snapped point returns the same point, so the
          // line branch gets the same target.
          operationPoint2 = GetOrthoPoint(operationPoint1, p);

          if (operationObject.GeoType == SiGeoObject.ObjType.Line)
          {
            SiGeoLine line = (SiGeoLine)operationObject;
            if (operationPoint1.DistanceTo(line.P1) < SiBase.MPrec)
            {
              line.P1.Move(operationPoint1, GetOrthoPoint(operationPoint1, operationPoint2));
            }
            else if (operationPoint1.DistanceTo(line.P2) < SiBase.MPrec)
            {
              line.P2.Move(operationPoint1, GetOrthoPoint(operationPoint1, operationPoint2));
            }
          }
          else if (operationObject.GeoType == SiGeoObject.ObjType.Polyline)
          {
            SiGeoPolyline polyline = (SiGeoPolyline)operationObject;

            for (int i = 0; i < polyline.NumVerts; i++)
            {
              // Only the first vertex within MPrec is moved, even when several vertices lie on the
              // pick.
              if (operationPoint1.DistanceTo(polyline.Point(i)) < SiBase.MPrec)
              {
                polyline.VertexList[i].Move(operationPoint1, operationPoint2);
                break;
              }
            }
          }
          else if (operationObject.GeoType == SiGeoObject.ObjType.Image)
          {
            SiGeoImage image = (SiGeoImage)operationObject;
            SiGeoPolyline polyline = image.DestRect(graf.PixelSizeX, graf.PixelSizeY);


            // Corner indices follow DestRect order. The dragged corner moves by the full delta and
            // its two neighbours by one axis each, so the outline stays a rectangle. For index 0
            // and a delta of (2,3): vertex 0 moves (2,3), vertex 1 moves (0,3), vertex 3 moves
            // (2,0), and vertex 2 stays.
            int pointIndex = -1;
            for (int i = 0; i < polyline.NumVerts; i++)
            {
              if (operationPoint1.DistanceTo(polyline.Point(i)) < SiBase.MPrec)
              {
                pointIndex = i;
                break;
              }
            }

            double deltaX = operationPoint2.X - operationPoint1.X;
            double deltaY = operationPoint2.Y - operationPoint1.Y;
            if (pointIndex == 0)
            {
              polyline.VertexList[0].Move(deltaX, deltaY);
              polyline.VertexList[1].Move(0, deltaY);
              polyline.VertexList[3].Move(deltaX, 0);
            }
            else if (pointIndex == 1)
            {
              polyline.VertexList[1].Move(deltaX, deltaY);
              polyline.VertexList[0].Move(0, deltaY);
              polyline.VertexList[2].Move(deltaX, 0);
            }
            else if (pointIndex == 2)
            {
              polyline.VertexList[2].Move(deltaX, deltaY);
              polyline.VertexList[3].Move(0, deltaY);
              polyline.VertexList[1].Move(deltaX, 0);
            }
            else if (pointIndex == 3)
            {
              polyline.VertexList[3].Move(deltaX, deltaY);
              polyline.VertexList[0].Move(deltaX, 0);
              polyline.VertexList[2].Move(0, deltaY);
            }
            // If no corner matched, pointIndex stays -1 and the image is unchanged. Otherwise the
            // bounding box of the new corners sets the image: a minimum of (0,0) and a maximum of
            // (4,3) give insertion point (0,0), width 4 and height 3.
            if (pointIndex >= 0 && pointIndex <= 3)
            {
              SiPoint corner2 = new SiPoint();
              SiPoint corner1 = new SiPoint();
              polyline.MinMaxPoint(out corner1, out corner2);
              image.InsertionPoint = corner1.Clone();
              image.Width = corner2.X - image.InsertionPoint.X;
              image.Height = corner2.Y - image.InsertionPoint.Y;
            }


          }

          // After each stretch the state returns to Second for another pick, so this branch does
          // not end the command.
          RegenerateGraphic();
          OperationStateCmd = OperationState.Second;
          GetPoint(null, txtPickPointToMove, true);
        }
      }
      else if (OperationModeCmd == OperationMode.InsertVertex)
      {
        // ModifierKeys must equal Shift exactly, so Shift combined with another modifier still
        // inserts. With Shift alone a vertex is removed instead, and only while more than 2
        // vertices remain.
        if (OperationStateCmd == OperationState.Next && operationObject.GeoType == SiGeoObject.ObjType.Polyline)
        {
          SiGeoPolyline polyline = (SiGeoPolyline)operationObject;
          if (ModifierKeys != Keys.Shift)
            InsertVertex(polyline, p);
          else if (polyline.NumVerts > 2)
            RemoveVertex(polyline, p);
          RegenerateGraphic();
          GetPoint(null, txtPickPositionToInsertVertex, true);
        }
      }
      else if (OperationModeCmd == OperationMode.RemoveVertex)
      {
        // The reverse of InsertVertex: Shift alone inserts; otherwise a vertex is removed only
        // while the polyline has more than 2.
        if (OperationStateCmd == OperationState.Next && operationObject.GeoType == SiGeoObject.ObjType.Polyline)
        {
          SiGeoPolyline polyline = (SiGeoPolyline)operationObject;
          if (ModifierKeys == Keys.Shift)
            InsertVertex(polyline, p);
          else if (polyline.NumVerts > 2)
            RemoveVertex(polyline, p);
          RegenerateGraphic();
          GetPoint(null, txtPickVertexToRemove, true);
        }
      }
      else if (OperationModeCmd == OperationMode.Distance)
      {
        // Two picks; the result is shown in the command box and nothing is changed.
        if (OperationStateCmd == OperationState.First)
        {
          OperationStateCmd = OperationState.Second;
          operationPoint1 = new SiPoint(p);
          GetPoint(p, txtToPoint, true);
        }
        else if (OperationStateCmd == OperationState.Second)
        {
          operationPoint2 = new SiPoint(p);

          // The offsets are scaled per axis by the AxSettings factors, and the length comes from
          // the scaled offsets, while the angle uses the unscaled points. Picks (0,0) and (3,4)
          // with factors of 1 show 3.000, 4.000, 5.000 and the angle in degrees with 2 decimals.
          double dx = AxSettings.conversionFactorX * (operationPoint2.X - operationPoint1.X);
          double dy = AxSettings.conversionFactorY * (operationPoint2.Y - operationPoint1.Y);
          string txtX = SiBase.DoubleToString(dx, 3);
          string txtY = SiBase.DoubleToString(dy, 3);
          string txtL = SiBase.DoubleToString(Math.Sqrt(dx * dx + dy * dy), 3);
          string txtWinkel = SiBase.DoubleToString(SiAngle.DegFromRad(operationPoint1.AngleTo(operationPoint2)), 2);

          string str = string.Format(txtDx + ": {0}, " + txtDy + ": {1}, " + txtDistance + ": {2}, " + txtAngle + ": {3}°", txtX, txtY, txtL, txtWinkel);
          SetTextBoxCommand(str);

          OperationMode1 = OperationMode.Distance;
          OperationState1 = OperationState.Finished;
          EndOfOperation();
        }
      }
      else if (OperationModeCmd == OperationMode.DimensionManualHor ||
        OperationModeCmd == OperationMode.DimensionManualVert ||
        OperationModeCmd == OperationMode.DimensionManualAlign)
      {
        // Three picks: two measured points, then the position of the dimension line.
        if (OperationStateCmd == OperationState.First)
        {
          operationPoint1 = new SiPoint(p);
          OperationStateCmd = OperationState.Second;
          GetPoint(operationPoint1, txtSelectSecondPointOfDimension, false);
        }
        else if (OperationStateCmd == OperationState.Second)
        {
          operationPoint2 = new SiPoint(p);
          if (OperationModeCmd == OperationMode.DimensionManualHor ||
          OperationModeCmd == OperationMode.DimensionManualVert)
          {
            // For horizontal or vertical dimensions, the larger offset between the measured points
            // picks the direction: (0,0) and (10,2) give horizontal, and a tie gives vertical.
            if (Math.Abs(operationPoint1.X - operationPoint2.X) > Math.Abs(operationPoint1.Y - operationPoint2.Y))
              OperationModeCmd = OperationMode.DimensionManualHor;
            else
              OperationModeCmd = OperationMode.DimensionManualVert;
          }
          OperationStateCmd = OperationState.Third;
          GetPoint(null, txtSelectPositionOfDimension, false);
        }
        else if (OperationStateCmd == OperationState.Third)
        {
          operationPoint3 = new SiPoint(p);
          if (OperationModeCmd == OperationMode.DimensionManualHor)
          {
            // The dimension line keeps the measured X values at the Y of the position pick.
            SiPoint p1 = new SiPoint(operationPoint1.X, operationPoint3.Y);
            SiPoint p2 = new SiPoint(operationPoint2.X, operationPoint3.Y);

            DrawDimension0(operationPoint1, operationPoint2, p1, p2, operationPoint3);
          }
          if (OperationModeCmd == OperationMode.DimensionManualVert)
          {
            // The dimension line keeps the measured Y values at the X of the position pick.
            SiPoint p1 = new SiPoint(operationPoint3.X, operationPoint1.Y);
            SiPoint p2 = new SiPoint(operationPoint3.X, operationPoint2.Y);

            DrawDimension0(operationPoint1, operationPoint2, p1, p2, operationPoint3);
          }
          if (OperationModeCmd == OperationMode.DimensionManualAlign)
          {
            // A 10-unit line perpendicular to the measured line is drawn through the position
            // pick, and it meets the measured line at pIntersect. Shifting the measured line by
            // the pick minus pIntersect makes it parallel through the pick.
            SiGeoLine line1 = new SiGeoLine(operationPoint1, operationPoint2);
            SiPoint pDimLinePosition = operationPoint3;
            SiPoint pDimLinePosition2 = pDimLinePosition.Clone();
            pDimLinePosition2.Polar(line1.P1.AngleTo(line1.P2) + SiAngle.Rad90, 10);
            SiGeoLine line2 = new SiGeoLine(pDimLinePosition, pDimLinePosition2);
            SiPoint pIntersect = new SiPoint();
            line1.IntersectLine(line2, SiGeoObject.ConstIntersect.cnsObject, ref pIntersect);
            double deltaX = operationPoint3.X - pIntersect.X;
            double deltaY = operationPoint3.Y - pIntersect.Y;
            line1.Move(deltaX, deltaY);

            DrawDimension0(operationPoint1, operationPoint2, line1.P1, line1.P2, operationPoint3);
          }

          // OperationMode1 receives the mode settled in state Second, which is horizontal or
          // vertical for the manual horizontal and vertical dimensions.
          OperationMode1 = OperationModeCmd;
          OperationState1 = OperationState.Finished;
          EndOfOperation();
        }
      }
    }
  }
}
