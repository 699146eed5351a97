/*
 * Turns a mouse position into a point limited to a line. The start point is projected to find its
 * window depth, the mouse is unprojected at that depth, and only the part of the movement along
 * the stored axis is kept. The camera offset is removed before projecting and added back
 * afterwards.
 */
using SharpGL;
using SharpGL.SceneGraph;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects.Interactive.Behaviour;

//An drag behaviour that moves the object along an axis
public class AxisDragBehaviour : IDragBehaviour
{
    private Vector3D _axis;

    public AxisDragBehaviour(Vector3D axis)
    {
        // Normalized here so that the dot product in Drag gives a distance along the axis.
        _axis = axis.Normalize();
    }

    public Point3D Drag(OpenGL gl, Point screenPosition, Point3D cameraOffset, Point3D startPoint)
    {
        var startPointOpenGlVector = new SharpGL.SceneGraph.Vertex(
            (float)(startPoint.X - cameraOffset.X),
            (float)(startPoint.Y - cameraOffset.Y),
            (float)(startPoint.Z - cameraOffset.Z));
        //Must project the start point to screen cordinate, to determina the depth
        var depth = gl.Project(startPointOpenGlVector).Z;

        var newPosition = new Point3D(gl.UnProject(screenPosition.X, screenPosition.Y, depth)) 
            + cameraOffset;
        var movement = new Vector3D(startPoint, newPosition);

        // Example: with axis (1,0,0) and movement (0.3,0.2,0), the result is startPoint +
        // (0.3,0,0).
        return startPoint + _axis.DotProduct(movement) * _axis;       
    }

}
