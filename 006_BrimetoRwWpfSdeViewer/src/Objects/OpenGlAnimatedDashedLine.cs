/*
 * A line split into equal steps, each drawn or left out by a repeating on/off pattern that moves
 * along the line over time from start to end (written from its caller in 010).
 */
using Brimeto.Rw.Core.VectorMath;
using SharpGL;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects;

public class OpenGlAnimatedDashedLine : IOpenGlObject
{
    /// <summary>Time for the pattern to advance by one step.</summary>
    private const int StepMilliseconds = 100;

    private readonly Point3D _start;
    private readonly Point3D _end;
    private readonly bool[] _pattern;
    private readonly int _dashedSteps;

    public OpenGlAnimatedDashedLine(Point3D start, Point3D end, bool[] pattern, int dashedSteps)
    {
        _start = start;
        _end = end;
        _pattern = pattern is { Length: > 0 } ? pattern : [true];
        _dashedSteps = Math.Max(1, dashedSteps);
    }

    public byte R { get; set; } = 255;
    public byte G { get; set; } = 255;
    public byte B { get; set; } = 255;

    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
        int phase = (int)(Environment.TickCount64 / StepMilliseconds % _pattern.Length);
        gl.Color(R, G, B);
        gl.Begin(OpenGL.GL_LINES);
        for (int i = 0; i < _dashedSteps; i++)
        {
            if (!_pattern[((i - phase) % _pattern.Length + _pattern.Length) % _pattern.Length])
                continue;
            var a = Point3D.Lerp(_start, _end, (double)i / _dashedSteps) - cameraOffset;
            var b = Point3D.Lerp(_start, _end, (double)(i + 1) / _dashedSteps) - cameraOffset;
            gl.Vertex(a.X, a.Y, a.Z);
            gl.Vertex(b.X, b.Y, b.Z);
        }
        gl.End();
    }
}
