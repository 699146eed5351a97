/*
 * A filled sphere at a centre point, drawn as triangles in one colour (written from its callers in
 * 005, 006 and 010).
 */
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Wpf.SdeViewer.Geometry;
using SharpGL;
using Color = System.Windows.Media.Color;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects;

public class OpenGlSphere : IOpenGlObject
{
    /// <summary>Triangle vertices relative to the centre.</summary>
    protected Vector3D[] _vertices;

    public OpenGlSphere(double radius, Color color, Point3D center = default)
    {
        Color = color;
        Center = center;
        _vertices = GenerateTriangleVertices(radius).ToArray();
    }

    public Point3D Center { get; set; }

    public Color Color { get; set; }

    protected static IEnumerable<Vector3D> GenerateTriangleVertices(double radius) => Mesh.Sphere(radius);

    /// <summary>Moves the sphere to position and draws it there.</summary>
    public void DrawAt(Point3D position, OpenGL gl, Point3D cameraOffset)
    {
        Center = position;
        Draw(gl, cameraOffset);
    }

    public virtual void Draw(OpenGL gl, Point3D cameraOffset)
    {
        var c = Center - cameraOffset;
        gl.Color(Color);
        gl.Begin(OpenGL.GL_TRIANGLES);
        foreach (var v in _vertices)
            gl.Vertex(c.X + v.X, c.Y + v.Y, c.Z + v.Z);
        gl.End();
    }
}
