/*
 * Vertex calls that take the project's point and vector types (written from their callers in the
 * viewer's objects and cameras).
 */
using Brimeto.Rw.Core.VectorMath;
using SharpGL;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects;

public static class OpenGlExtensions
{
    public static void Vertex(this OpenGL gl, Point3D point) => gl.Vertex(point.X, point.Y, point.Z);

    public static void Vertex(this OpenGL gl, Vector3D vector) => gl.Vertex(vector.X, vector.Y, vector.Z);

    public static void Color(this OpenGL gl, System.Windows.Media.Color color) => gl.Color(color.R, color.G, color.B, color.A);
}
