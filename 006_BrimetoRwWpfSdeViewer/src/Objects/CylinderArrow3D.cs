/*
 * A solid arrow: a cylinder tail and a cone head along a direction from a tail point (written from
 * its caller InteractiveArrow).
 */
using Brimeto.Rw.Core.VectorMath;
using SharpGL;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects;

/// <summary>
/// Draw rebuilds every vertex from _tail, _direction and the current length, radius and colour
/// properties, so a change to any of them shows on the next Draw without calling Update.
/// </summary>
public class CylinderArrow3D : IOpenGlObject
{
    private Point3D _tail;
    private Vector3D _direction;

    public CylinderArrow3D(double tailLength, double headLength, double innerRadius, double outerRadius, int slices,
        Point3D tailPoint, Vector3D direction)
    {
        TailLength = tailLength;
        HeadLength = headLength;
        InnerRadius = innerRadius;
        OuterRadius = outerRadius;
        // Fewer than three sides cannot enclose the cylinder or cone, so a smaller count is
        // raised: 1 becomes 3.
        Slices = Math.Max(3, slices);
        Update(tailPoint, direction);
    }

    public double TailLength { get; set; }
    public double HeadLength { get; set; }
    /// <summary>Radius of the tail cylinder.</summary>
    public double InnerRadius { get; set; }
    /// <summary>Radius of the head cone's base.</summary>
    public double OuterRadius { get; set; }
    public int Slices { get; }
    public double Length => TailLength + HeadLength;
    public System.Windows.Media.Color ArrowColor { get; set; } = System.Windows.Media.Colors.Orange;

    public void Update(Point3D tailPoint, Vector3D direction)
    {
        _tail = tailPoint;
        // The unit direction makes TailLength and HeadLength distances in the same units as the
        // tail point.
        _direction = direction.Normalize();
    }

    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
        var axis = _direction;
        // u must be perpendicular to the axis. Crossing with Z nearly vanishes when the arrow
        // points along Z, so below 1e-5 the X axis is crossed instead.
        var u = axis.CrossProduct(Vector3D.ZAxis);
        if (u.Length() < 1e-5)
            u = axis.CrossProduct(Vector3D.XAxis);
        u = u.Normalize();
        // v completes a frame with axis and u, so Ring traces circles that lie square to the
        // arrow.
        var v = axis.CrossProduct(u).Normalize();

        // The camera offset is taken off once here, so every later vertex is already
        // camera-relative.
        var tail = _tail - cameraOffset;
        var neck = tail + axis * TailLength;
        var tip = neck + axis * HeadLength;
        Vector3D Ring(double r, int i)
        {
            // At i = Slices the angle is 2π, the same point as i = 0, which closes the last side
            // of each ring.
            double a = 2 * Math.PI * i / Slices;
            return u * (r * Math.Cos(a)) + v * (r * Math.Sin(a));
        }

        gl.Color(ArrowColor);
        gl.Begin(OpenGL.GL_TRIANGLES);
        for (int i = 0; i < Slices; i++)
        {
            Vector3D r0 = Ring(InnerRadius, i), r1 = Ring(InnerRadius, i + 1);
            Vector3D c0 = Ring(OuterRadius, i), c1 = Ring(OuterRadius, i + 1);
            // Each slice gives 15 vertices, five triangles: two for the tail side, one for the
            // cone, and one fan piece each for the head base and tail cap. For example, 16 slices
            // give 80 triangles.
            Point3D[] triangles =
            [
                tail + r0, neck + r0, neck + r1, tail + r0, neck + r1, tail + r1, // tail side
                neck + c0, tip, neck + c1,                                         // head cone
                neck + c1, neck, neck + c0,                                        // head base
                tail + r1, tail, tail + r0,                                        // tail cap
            ];
            foreach (var p in triangles)
                gl.Vertex(p.X, p.Y, p.Z);
        }
        gl.End();
    }
}
