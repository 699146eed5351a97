/*
 * A marked point: a small cross of the given size at the point and an optional label lifted by
 * the text offset (written from its callers in 005, 010, 021 and 032). Labels farther from the
 * camera offset than TextMaxRenderingDistanceSquared allows are not drawn.
 */
using Brimeto.Rw.Core.VectorMath;
using SharpGL;
using SharpGL.SceneGraph;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects;

public class OpenGl3DMarker : IOpenGlObject
{
    private readonly double _size;
    private readonly double _textOffset;
    private readonly string _fontName;
    private readonly float _lineWidth;

    public OpenGl3DMarker(Point3D position, string? text = null, double size = 0.1, double textOffset = 0.1,
        string fontName = "Arial", float lineWidth = 2f)
    {
        Position = position;
        Text = text;
        _size = size;
        _textOffset = textOffset;
        _fontName = fontName;
        _lineWidth = lineWidth;
    }

    public Point3D Position { get; }

    public string? Text { get; }

    public GLColor Color { get; set; } = new GLColor(1f, 1f, 0f, 1f);

    public double TextMaxRenderingDistanceSquared { get; set; } = double.MaxValue;

    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
        gl.Color(Color.R, Color.G, Color.B, Color.A);
        gl.LineWidth(_lineWidth);
        var p = Position - cameraOffset;
        double h = _size / 2;
        gl.Begin(OpenGL.GL_LINES);
        gl.Vertex(p.X - h, p.Y, p.Z); gl.Vertex(p.X + h, p.Y, p.Z);
        gl.Vertex(p.X, p.Y - h, p.Z); gl.Vertex(p.X, p.Y + h, p.Z);
        gl.Vertex(p.X, p.Y, p.Z - h); gl.Vertex(p.X, p.Y, p.Z + h);
        gl.End();
        gl.LineWidth(1f);
        DrawText(gl, cameraOffset);
    }

    private void DrawText(OpenGL gl, Point3D cameraOffset)
    {
        if (string.IsNullOrWhiteSpace(Text))
            return;
        var p = Position - cameraOffset;
        if (p.X * p.X + p.Y * p.Y + p.Z * p.Z > TextMaxRenderingDistanceSquared)
            return;

        // Lines of the label stack downwards from the lifted anchor, in the vertical plane.
        double height = Math.Max(_size, 0.05);
        var lines = Text.Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i].Length == 0)
                continue;
            gl.PushMatrix();
            gl.Translate(p.X, p.Y, p.Z + Math.Max(_textOffset, 0) - i * height * 1.2);
            gl.Rotate(90f, 1f, 0f, 0f);
            gl.Scale(height, height, height);
            gl.DrawText3D(_fontName, 1f, 0f, 0f, lines[i]);
            gl.PopMatrix();
        }
    }

    /// <summary>Draws the markers as points of one colour and size, then their labels.</summary>
    public static void DrawManyWithCommonStyle(OpenGL gl, Point3D cameraOffset, float r, float g, float b,
        IEnumerable<OpenGl3DMarker> markers, float pointSize)
    {
        var list = markers as IReadOnlyCollection<OpenGl3DMarker> ?? markers.ToArray();
        gl.PointSize(pointSize);
        gl.Color(r, g, b);
        gl.Begin(OpenGL.GL_POINTS);
        foreach (var marker in list)
        {
            var p = marker.Position - cameraOffset;
            gl.Vertex(p.X, p.Y, p.Z);
        }
        gl.End();
        gl.PointSize(1f);
        foreach (var marker in list)
            marker.DrawText(gl, cameraOffset);
    }
}
