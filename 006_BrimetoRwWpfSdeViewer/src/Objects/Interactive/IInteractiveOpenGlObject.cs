/*
 * A drawable object that can be selected, hit by a ray with the hit parameter returned in w,
 * dragged on screen and moved.
 */
using System.Windows;
using SharpGL;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects.Interactive;

public interface IInteractiveOpenGlObject : IOpenGlObject
{
    bool Selected { get; set; }
    bool Draging { get; set; }

    bool RayTest(Point3D origin, Vector3D ray, out double w);
    void Drag(OpenGL gl, Point screenPosition, Point3D cameraOffset);
    void Move(Vector3D movement);
    Point3D GetPosition();
}
