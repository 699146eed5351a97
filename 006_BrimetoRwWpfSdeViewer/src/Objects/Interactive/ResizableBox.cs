/*
 * Builds an editable box from a Box3D plus fifteen handles: eight corner spheres, three axis
 * arrows, six side cubes and a centre sphere, all kept in one component list. A ray test picks the
 * nearest handle and stores it as the active object. Later Drag calls route on that handle's type:
 * they either translate the whole box (centre sphere, arrows) or rewrite Origin and the three axes
 * (corners, side cubes). After any axis change, ResizeObjects rescales the handles and
 * RepositionObjects puts them back onto the new geometry with fresh drag axes. The expected call
 * order is RayTest, then repeated Drag calls, then Draging set to false, which raises both events.
 */
using SharpGL;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Wpf.SdeViewer.Objects.Interactive.Behaviour;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects.Interactive;

/// <summary>
/// Create an interactive 3D box that can be translated, shrink and grown in all directions.
/// The bot left corner is defined by the coordinate <see cref="Box3D.Origin"/>, also available as <see cref="ResizableBox.LowerLeft"/>,
/// the box axis and dimensions are defined by <see cref="Box3D.Axis1"/>, <see cref="Box3D.Axis2"/> and <see cref="Box3D.Axis3"/>.
/// </summary>
public class ResizableBox : Box3D, IInteractiveOpenGlObject
{
    private readonly InteractiveSphere[] _corners;
    private readonly InteractiveArrow[] _arrows;
    private readonly InteractiveSphere _center;
    private readonly InteractiveBox[] _sideBoxes;
    /// <summary>
    /// Filled in this order: corners 0–7, arrows 0–2, side boxes 0–5, and the centre sphere last.
    /// Draw and RayTest both walk this order.
    /// </summary>
    private readonly List<IInteractiveOpenGlObject> _components;
    //The last object hit by a ray test
    private IInteractiveOpenGlObject? _activeObject;
    public event EventHandler? SizeChanged;
    public event EventHandler? PositionChanged;

    /// <summary>
    /// Handle size as a fraction of the shortest edge. For example, 0.03 with a shortest edge of 2
    /// gives a sphere radius of 0.06.
    /// </summary>
    public double RelativeObjectSize { get; }

    public double Length
    { 
        get => Axis1.Length();
        set
        {
            // The tolerance skips the rebuild and the event for values that are practically
            // unchanged. Normalize keeps the direction, so only the edge length changes. Width and
            // Height follow the same pattern.
            if (Math.Abs(value - Axis1.Length()) > 0.00001)
            {
                Axis1 = Axis1.Normalize() * value;
                ResizeObjects();
                RepositionObjects();
                SizeChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public double Width
    { 
        get => Axis2.Length(); 
        set
        {
            if (Math.Abs(value - Axis2.Length()) > 0.00001)
            {
                Axis2 = Axis2.Normalize() * value;
                ResizeObjects();
                RepositionObjects();
                SizeChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public double Height
    { 
        get => Axis3.Length();
        set
        {
            if (Math.Abs(value - Axis3.Length()) > 0.00001)
            {
                Axis3 = Axis3.Normalize() * value;
                ResizeObjects();
                RepositionObjects();
                SizeChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Just an alias for <see cref="Box3D.Origin"/>
    /// </summary>
    public Point3D LowerLeft => Origin;

    /// <summary>
    /// Create a box from a given coordinate, the bottom left corner, and 3 vector, each describing an edge of the box
    /// in the directions x,y,z. Note that the vector dont need to describes the direction of positive x,y axis.
    /// </summary>
    public ResizableBox(Point3D bottomLeft, Vector3D axis1, Vector3D axis2, Vector3D axis3,
        double relativeObjectSize = 0.03)
        : base(bottomLeft, axis1, axis2, axis3, Color.FromRgb(100, 200, 200))
    {
        RelativeObjectSize = relativeObjectSize;
        var min = new[] { Axis1.Length(), Axis2.Length(), Axis3.Length() }.Min();
        var radius = RelativeObjectSize * min;
        // Offset 0 is the positive half diagonal, so Origin plus offset 0 is the centre. Corner i
        // sits at the centre minus offset i, which makes corner 0 equal to Origin and corner 7
        // equal to Origin + Axis1 + Axis2 + Axis3.
        var enumeratedOffsetCornersSorted = EnumerateRelativeCornerToCenter().ToArray();
        _center = new InteractiveSphere(radius, this.Origin + enumeratedOffsetCornersSorted[0], Color.FromRgb(100, 100, 255));
        _corners = new InteractiveSphere[8];
        for (var i = 0; i < 8; i++)
        {
            // Each corner can only be dragged along its own line through the box centre.
            _corners[i] = new InteractiveSphere(radius, _center.Center - enumeratedOffsetCornersSorted[i], Color.FromRgb(100, 100, 255),
                new AxisDragBehaviour(enumeratedOffsetCornersSorted[i]));
        }

        // Arrows use twice the sphere radius. With radius 0.06, the arrow radius is 0.12 and each
        // arrow starts 0.24 from the centre along its unit axis.
        var arrowComponentRadius = radius * 2;
        _arrows = new InteractiveArrow[3];
        _arrows[0] = new InteractiveArrow(2 * arrowComponentRadius, arrowComponentRadius, 0.2 * arrowComponentRadius, 0.5 * arrowComponentRadius, 32,
            _center.Center + 2 * arrowComponentRadius * Axis1.Normalize(), Axis1, new AxisDragBehaviour(Axis1))
        { ArrowColor = Color.FromRgb(250, 120, 120) };
        _arrows[1] = new InteractiveArrow(2 * arrowComponentRadius, arrowComponentRadius, 0.2 * arrowComponentRadius, 0.5 * arrowComponentRadius, 32,
            _center.Center + 2 * arrowComponentRadius * Axis2.Normalize(), Axis2, new AxisDragBehaviour(Axis2))
        { ArrowColor = Color.FromRgb(150, 255, 120) };
        _arrows[2] = new InteractiveArrow(2 * arrowComponentRadius, arrowComponentRadius, 0.2 * arrowComponentRadius, 0.5 * arrowComponentRadius, 32,
            _center.Center + 2 * arrowComponentRadius * Axis3.Normalize(), Axis3, new AxisDragBehaviour(Axis3))
        { ArrowColor = Color.FromRgb(150, 120, 255) };

        
        _sideBoxes = new InteractiveBox[6];
        var enumeratedOffsetSideCenterSorted = EnumerateRelativeSideToCenter().ToArray();
        for (var i = 0; i < 6; i++)
        {
            // Each side handle is a cube with edge 2·radius. Edge A points along the face normal.
            // Edge B is perpendicular to it via a cross product with Axis1, falling back to Axis2
            // when the normal is parallel to Axis1 (sides 0 and 3). Edge C completes the set.
            var boxWidthA = enumeratedOffsetSideCenterSorted[i].Normalize() * radius * 2;
            var boxWidthB = enumeratedOffsetSideCenterSorted[i].CrossProduct(Axis1);
            if (boxWidthB.Length() < 0.00001)
            {
                boxWidthB = enumeratedOffsetSideCenterSorted[i].CrossProduct(Axis2);
            }
            boxWidthB = boxWidthB.Normalize() * radius * 2;
            var boxWidthC = boxWidthB.CrossProduct(enumeratedOffsetSideCenterSorted[i]);
            boxWidthC = boxWidthC.Normalize() * radius * 2;

            // Subtracting half of the cube's diagonal centres the cube on the face centre instead
            // of placing its corner there.
            var pos = _center.Center + enumeratedOffsetSideCenterSorted[i] - 0.5 * (boxWidthA + boxWidthB + boxWidthC);
            _sideBoxes[i] = new InteractiveBox(pos, boxWidthA, boxWidthB, boxWidthC, Color.FromRgb(100, 100, 255),
                new AxisDragBehaviour(enumeratedOffsetSideCenterSorted[i])) { Fill = true };
        }

        // The extra 1 makes room for the centre sphere.
        var count = _corners.Length + _arrows.Length + _sideBoxes.Length + 1;
        _components = new List<IInteractiveOpenGlObject>(count);
        // SetCount gives the list its full length up front, so the span writes below fill it
        // directly without Add.
        CollectionsMarshal.SetCount(_components, count);
        var totalComponents = CollectionsMarshal.AsSpan(_components);
        var index = 0;
        foreach (var item in _corners)
        {
            totalComponents[index] = item;
            index++;
        }

        foreach (var item in _arrows)
        {
            totalComponents[index] = item;
            index++;
        }

        foreach (var item in _sideBoxes)
        {
            totalComponents[index] = item;
            index++;
        }

        totalComponents[index] = _center;
    }


    public override void Draw(OpenGL gl, Point3D cameraOffset)
    {
        // The box outline is drawn first and the handles afterwards.
        base.Draw(gl, cameraOffset);
        foreach (var component in _components)
        {
            component.Draw(gl, cameraOffset);
        }
    }

    public bool Selected
    {
        // Reports false until a ray test has hit a handle.
        get => _activeObject?.Selected ?? false;
        set
        {
            if (_activeObject != null)
            {
                _activeObject.Selected = value;
            }
        }
    }

    public bool Draging
    {
        get => _activeObject?.Draging ?? false;
        set
        {
            if (_activeObject != null)
            {
                _activeObject.Draging = value;
                // Ending a drag is the only place both events fire together. Drag itself changes
                // the geometry without raising them.
                if (!value)
                {
                    SizeChanged?.Invoke(this, EventArgs.Empty);
                    PositionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }

    /// <summary>
    /// Keeps the hit with the smallest w. The comparison is strict, so on a tie the earlier
    /// component in the list wins. On a miss, w stays double.MaxValue and the previous active
    /// handle is kept.
    /// </summary>
    public bool RayTest(Point3D origin, Vector3D ray, out double w)
    {
        w = double.MaxValue;
        IInteractiveOpenGlObject? objectWithInterceptionPoint = null;
        foreach (var item in _components)
        {
            if (item.RayTest(origin, ray, out var wW))
            {
                 if (w > wW)
                 {
                     w = wW;
                     objectWithInterceptionPoint = item;
                 }
            }
        }

        if (objectWithInterceptionPoint == null)
        {
            return false;
        }

        _activeObject = objectWithInterceptionPoint;
        return true;
    }

    public void Move(Vector3D movement)
    {
        // Shifts Origin and every handle by the same vector. No event is raised.
        Origin += movement;
        foreach (var item in _components)
        {
            item.Move(movement);
        }
    }

    /// <summary>
    /// Returns the centre sphere's position rather than Origin.
    /// </summary>
    public Point3D GetPosition() => _center.GetPosition();

    ///Set the origin (bottom left corner) of the box to the given position
    public void SetPosition(Point3D p)
    {
        Origin = p;
        RepositionObjects();
    }

    public void Drag(OpenGL gl, Point screenPosition, Point3D cameraOffset)
    {
        // Spheres are checked separately because both the centre sphere and the corners are
        // spheres, and they behave differently. With no active handle, nothing happens.
        if (_activeObject is InteractiveSphere sphere)
        {
            DragSphere(sphere, gl, screenPosition, cameraOffset);
            return;
        }
        if (_activeObject is InteractiveArrow arrow) TranslateAlongObject(arrow, gl, screenPosition, cameraOffset);
        if (_activeObject is InteractiveBox box) DragBox(box, gl, screenPosition, cameraOffset);
    }

    private void DragSphere(InteractiveSphere sphere, OpenGL gl, Point screenPosition, Point3D cameraOffset)
    {
        if (sphere.Equals(_center))
        {
            TranslateAlongObject(sphere, gl, screenPosition, cameraOffset);
        }
        if (_corners.Contains(sphere))
        {
            // The corner first moves along its own drag axis. The difference from its old position
            // is the displacement applied to the box.
            var positionBeforeManipulation = sphere.GetPosition();
            sphere.Drag(gl, screenPosition, cameraOffset);
            var displacement = new Vector3D(positionBeforeManipulation, sphere.GetPosition());
            // Stops when the displacement vector reports itself as undefined.
            if (displacement.IsUndefined) return;
            var enumeratedOffsetCornersSorted = EnumerateRelativeCornerToCenter().ToArray();
            var index = Array.IndexOf(_corners, sphere);
            // Corner 0 is Origin, so Origin follows the full displacement. Corner 7 leaves Origin
            // in place. For the other corners, Origin takes the displacement minus its projection
            // onto offset 0 minus this corner's offset. For corner 1 that vector is Axis1, so
            // Origin follows the drag only in the Axis2 and Axis3 directions.
            if (index != 7 && index != 0)
            {
                var relativeDiagonal = enumeratedOffsetCornersSorted[0] - enumeratedOffsetCornersSorted[index];
                Origin += displacement - relativeDiagonal * relativeDiagonal.DotProduct(displacement)
                                           / relativeDiagonal.SquaredLength();
            }
            if (index == 0)
            {
                Origin += displacement;
            }
            // Each axis changes by the displacement's component along it, with the sign taken from
            // the side of the box the corner is on. Example: for corner 0 with Axis1 of length 2,
            // a drag of 0.1 along Axis1 gives (A1·d)/|A1|² = 0.2/4 = 0.05, so Axis1 shrinks to
            // 1.9. For corner 7 the sign is negative and the axis grows instead.
            Axis1 = Axis1 - Axis1 * Math.Sign(enumeratedOffsetCornersSorted[index].DotProduct(Axis1)) * Axis1.DotProduct(displacement) / Axis1.SquaredLength();
            Axis2 = Axis2 - Axis2 * Math.Sign(enumeratedOffsetCornersSorted[index].DotProduct(Axis2)) * Axis2.DotProduct(displacement) / Axis2.SquaredLength();
            Axis3 = Axis3 - Axis3 * Math.Sign(enumeratedOffsetCornersSorted[index].DotProduct(Axis3)) * Axis3.DotProduct(displacement) / Axis3.SquaredLength();
            ResizeObjects();
            RepositionObjects();
        }
    }

    /// <summary>
    /// The handle drags itself first. Origin and every other handle then move by the same
    /// displacement, so the box moves as one rigid piece. The dragged handle is skipped because it
    /// has already moved.
    /// </summary>
    private void TranslateAlongObject(IInteractiveOpenGlObject glObject, OpenGL gl, Point screenPosition, Point3D cameraOffset)
    { 
        var position = glObject.GetPosition();
        glObject.Drag(gl, screenPosition, cameraOffset);
        var displacement = new Vector3D(position, glObject.GetPosition());
        Origin += displacement;
        foreach (var item in _components)
        {
            if (item.Equals(glObject)) continue;
            item.Move(displacement);
        }
    }

    private void DragBox(InteractiveBox box, OpenGL gl, Point screenPosition, Point3D cameraOffset)
    {
        if (!_sideBoxes.Contains(box)) return;
        var positionBeforeManipulation = box.GetPosition();
        box.Drag(gl, screenPosition, cameraOffset);
        var displacement = new Vector3D(positionBeforeManipulation, box.GetPosition());
        
        // Indices 3–5 sit on the negative faces. Their displacement moves Origin and changes each
        // axis in the opposite sense. Example: side 3 dragged 0.1 outward along −Axis1 (length 2)
        // gives Axis1 − Axis1·(−0.2/4), that is 1.05·Axis1, a length of 2.1.
        if (Array.IndexOf(_sideBoxes, box) > 2)
        {//we are modifying the bottom left corner
            Origin += displacement;
            Axis1 = Axis1 - Axis1 * Axis1.DotProduct(displacement) / Axis1.SquaredLength();
            Axis2 = Axis2 - Axis2 * Axis2.DotProduct(displacement) / Axis2.SquaredLength();
            Axis3 = Axis3 - Axis3 * Axis3.DotProduct(displacement) / Axis3.SquaredLength();
        }
        else
        {
            // Positive faces keep Origin fixed and add the displacement's component to each axis,
            // so dragging outward lengthens the box.
            Axis1 = Axis1 + Axis1 * Axis1.DotProduct(displacement) / Axis1.SquaredLength();
            Axis2 = Axis2 + Axis2 * Axis2.DotProduct(displacement) / Axis2.SquaredLength();
            Axis3 = Axis3 + Axis3 * Axis3.DotProduct(displacement) / Axis3.SquaredLength();
        }

        ResizeObjects();
        RepositionObjects();
    }

    private void RepositionObjects()
    {
        // The centre is moved first, because every other handle is placed relative to it.
        var centerDisplacement = new Vector3D(_center.Center, Origin + 0.5 * (Axis1 + Axis2 + Axis3));
        _center.Move(centerDisplacement);
        var enumeratedOffsetCornersSorted = EnumerateRelativeCornerToCenter().ToArray();
        for (var i = 0; i < enumeratedOffsetCornersSorted.Length; i++)
        {
            _corners[i].Move(new Vector3D(_corners[i].Center, _center.Center - enumeratedOffsetCornersSorted[i]));
            // The drag behaviour is rebuilt because the offsets change whenever the axes change.
            _corners[i].DragBehaviour = new AxisDragBehaviour(enumeratedOffsetCornersSorted[i]);
        }

        var enumeratedOffsetSidesSorted = EnumerateRelativeSideToCenter().ToArray();
        for (var i = 0; i < enumeratedOffsetSidesSorted.Length; i++)
        {
            _sideBoxes[i].Move(new Vector3D(_sideBoxes[i].GetPosition(), _center.Center + enumeratedOffsetSidesSorted[i]));
            _sideBoxes[i].DragBehaviour = new AxisDragBehaviour(enumeratedOffsetSidesSorted[i]);
        }

        var enumeratedOffsetArrowsSorted = EnumerateRelativeArrowToCenter().ToArray();
        for (var i = 0; i < enumeratedOffsetArrowsSorted.Length; i++)
        {
            _arrows[i].Move(new Vector3D(_arrows[i].GetPosition(),
                _center.Center + (1.5 * _arrows[i].Length) * enumeratedOffsetArrowsSorted[i]));
            _arrows[i].DragBehaviour = new AxisDragBehaviour(enumeratedOffsetArrowsSorted[i]);
        }
    }

    private void ResizeObjects()
    {
        var min = new[] { Axis1.Length(), Axis2.Length(), Axis3.Length() }.Min();
        // tr is the ratio of the wanted radius to the current one. Example: wanted 0.06 and
        // current 0.05 give tr = 1.2, and |1 − 1.2| is not below 0.2, so the handles are resized.
        // A current radius of 0.055 gives about 1.09, which is skipped.
        var tr = RelativeObjectSize * min / _center.Radius;
        if (Math.Abs(1 - tr) < 0.2) return;
        _center.Resize(tr);
        foreach (var item in _corners)
        {
            item.Resize(tr);
        }

        foreach (var item in _sideBoxes)
        {
            item.Resize(tr);
        }
        foreach (var item in _arrows)
        {
            item.Resize(tr);
        }
    }

    /// <summary>
    /// Method used to define the drag object such that <see cref="Box3D.Axis1"/> is always in the + direction, as the
    /// small - corners have index one and the + corners have index 0. the order is monotonically decreasing.
    /// </summary>
    private IEnumerable<Vector3D> EnumerateRelativeCornerToCenter()
    {
        // Offset 0 is all positive and offset 7 is all negative. Offsets 1–3 flip one axis each,
        // and offsets 4–6 flip two.
        yield return 0.5 * (Axis1 + Axis2 + Axis3);
        yield return 0.5 * (-Axis1 + Axis2 + Axis3);
        yield return 0.5 * (Axis1 - Axis2 + Axis3);
        yield return 0.5 * (Axis1 + Axis2 - Axis3);
        yield return 0.5 * (-Axis1 + Axis2 - Axis3);
        yield return 0.5 * (Axis1 - Axis2 - Axis3);
        yield return 0.5 * (-Axis1 - Axis2 + Axis3);
        yield return 0.5 * (-Axis1 - Axis2 - Axis3);
    }

    private IEnumerable<Vector3D> EnumerateRelativeSideToCenter()
    {
        // Indices 0–2 are the positive faces and 3–5 the negative ones. DragBox depends on this
        // split after index 2.
        yield return 0.5 * (Axis1);
        yield return 0.5 * (Axis2);
        yield return 0.5 * (Axis3);
        yield return 0.5 * (-Axis1);
        yield return 0.5 * (-Axis2);
        yield return 0.5 * (-Axis3);
    }

    private IEnumerable<Vector3D> EnumerateRelativeArrowToCenter()
    {
        // A zero-length axis yields a zero vector rather than normalizing a zero vector.
        yield return (Axis1.Length() > 0) ? Axis1.Normalize() : new Vector3D(0, 0, 0);
        yield return (Axis2.Length() > 0) ? Axis2.Normalize() : new Vector3D(0, 0, 0);
        yield return (Axis3.Length() > 0) ? Axis3.Normalize() : new Vector3D(0, 0, 0);
    }
}
