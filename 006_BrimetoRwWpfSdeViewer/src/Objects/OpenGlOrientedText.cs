/*
 * Lines of text lying in the plane spanned by two directions at an anchor point, with an optional
 * leader line along the first direction (written from its callers in 005 and 006). The glyphs are
 * drawn with the context's outline font.
 */
using Brimeto.Rw.Core.VectorMath;
using SharpGL;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects;

public class OpenGlOrientedText : IOpenGlObject
{
    private readonly Point3D _anchor;
    private readonly Vector3D _right;
    private readonly Vector3D _up;
    private readonly string[] _lines;
    private readonly double _fontSize;
    private readonly byte _r, _g, _b;

    public OpenGlOrientedText(Point3D anchor, Vector3D right, Vector3D up, string[] lines, double fontSize, byte r, byte g, byte b)
    {
        _anchor = anchor;
        _right = right.Normalize();
        _up = up.Normalize();
        _lines = lines ?? [];
        _fontSize = fontSize;
        _r = r; _g = g; _b = b;
    }

    /// <summary>Length of a leader line from the anchor along the first direction; 0 draws none.</summary>
    public double OptionalLineExtent { get; set; }

    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
        var origin = _anchor - cameraOffset;
        gl.Color(_r, _g, _b);
        if (OptionalLineExtent != 0)
        {
            var end = origin + _right * OptionalLineExtent;
            gl.Begin(OpenGL.GL_LINES);
            gl.Vertex(origin.X, origin.Y, origin.Z);
            gl.Vertex(end.X, end.Y, end.Z);
            gl.End();
        }

        var normal = _right.CrossProduct(_up);
        for (int i = 0; i < _lines.Length; i++)
        {
            var p = origin - _up * (_fontSize * 1.2 * (i + 1));
            gl.PushMatrix();
            gl.MultMatrix(new[]
            {
                _right.X * _fontSize, _right.Y * _fontSize, _right.Z * _fontSize, 0,
                _up.X * _fontSize, _up.Y * _fontSize, _up.Z * _fontSize, 0,
                normal.X, normal.Y, normal.Z, 0,
                p.X, p.Y, p.Z, 1,
            });
            gl.DrawText3D("Arial", 1f, 0f, 0f, _lines[i]);
            gl.PopMatrix();
        }
    }
}
