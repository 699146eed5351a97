/*
 * Turns a screen position during a drag into a new 3D point, starting from a given start point.
 */
using System.Windows;
using SharpGL;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects.Interactive.Behaviour;

public interface IDragBehaviour
{
    Point3D Drag(OpenGL gl, Point screenPosition, Point3D cameraOffset, Point3D startPoint);
}
