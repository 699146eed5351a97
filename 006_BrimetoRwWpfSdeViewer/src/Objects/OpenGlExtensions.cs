/*
 * Vertex and colour calls that take the project's point, vector and colour types, and quad
 * outlines from vertex lists (written from their callers in the viewer and in 005).
 */
using Brimeto.Rw.Core.VectorMath;
using SharpGL;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects;

public static class OpenGlExtensions
{
    public static void Vertex(this OpenGL gl, Point3D point) => gl.Vertex(point.X, point.Y, point.Z);

    public static void Vertex(this OpenGL gl, Vector3D vector) => gl.Vertex(vector.X, vector.Y, vector.Z);

    /// <summary>Vertex shifted by the camera offset.</summary>
    public static void Vertex(this OpenGL gl, Point3D point, Point3D cameraOffset) => gl.Vertex(point.X - cameraOffset.X, point.Y - cameraOffset.Y, point.Z - cameraOffset.Z);

    /// <summary>Vertex (x, y, z) shifted by the camera offset.</summary>
    public static void Vertex(this OpenGL gl, double[] vertex, Point3D cameraOffset) => gl.Vertex(vertex[0] - cameraOffset.X, vertex[1] - cameraOffset.Y, vertex[2] - cameraOffset.Z);

    public static void Color(this OpenGL gl, System.Windows.Media.Color color) => gl.Color(color.R, color.G, color.B, color.A);

    /// <summary>Outlines every four vertices (x, y, z) as one quad.</summary>
    public static void DrawQuads(this OpenGL gl, double[][] vertices, byte r, byte g, byte b, Point3D cameraOffset)
    {
        gl.Color(r, g, b);
        for (int i = 0; i + 3 < vertices.Length; i += 4)
            DrawQuad(gl, vertices, i, cameraOffset);
    }

    /// <summary>Like DrawQuads, with each further quad more transparent than the one before.</summary>
    public static void DrawFadingQuads(this OpenGL gl, double[][] vertices, byte r, byte g, byte b, Point3D cameraOffset)
    {
        int count = vertices.Length / 4;
        gl.Enable(OpenGL.GL_BLEND);
        gl.BlendFunc(OpenGL.GL_SRC_ALPHA, OpenGL.GL_ONE_MINUS_SRC_ALPHA);
        for (int q = 0; q < count; q++)
        {
            gl.Color(r, g, b, (byte)(255 - 200 * q / Math.Max(1, count)));
            DrawQuad(gl, vertices, 4 * q, cameraOffset);
        }
        gl.Disable(OpenGL.GL_BLEND);
    }

    private static void DrawQuad(OpenGL gl, double[][] vertices, int first, Point3D cameraOffset)
    {
        gl.Begin(OpenGL.GL_LINE_LOOP);
        for (int k = first; k < first + 4; k++)
            gl.Vertex(vertices[k][0] - cameraOffset.X, vertices[k][1] - cameraOffset.Y, vertices[k][2] - cameraOffset.Z);
        gl.End();
    }
}
