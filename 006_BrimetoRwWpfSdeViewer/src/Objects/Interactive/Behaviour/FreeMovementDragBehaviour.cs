/*
 * Uses the same projection steps as the axis behaviour but returns the unprojected point itself.
 * The object therefore follows the cursor at the window depth of its start point.
 */
using SharpGL;
using SharpGL.SceneGraph;
using System.Windows;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects.Interactive.Behaviour;

public class FreeMovementDragBehaviour : IDragBehaviour
{
    public Point3D Drag(OpenGL gl, Point screenPosition, Point3D cameraOffset, Point3D startPoint)
    {
        var startPointOpenGlVector =
            new Vertex(
                (float)(startPoint.X - cameraOffset.X),
                (float)(startPoint.Y - cameraOffset.Y),
                (float)(startPoint.Z - cameraOffset.Z));
        //Must project the start point to screen cordinate, to determina the depth
        var depth = gl.Project(startPointOpenGlVector).Z;
        // The camera offset is added back because projection ran on coordinates relative to it.
        return new Point3D(gl.UnProject(screenPosition.X, screenPosition.Y, depth)) + cameraOffset;
    }
}
