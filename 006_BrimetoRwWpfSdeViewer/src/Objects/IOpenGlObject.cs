/*
 * Anything that can be drawn into an OpenGL context relative to a camera offset.
 */
using SharpGL;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects;

public interface IOpenGlObject
{
    void Draw(OpenGL gl, Point3D cameraOffset);
}
