/*
 * Draws a fitted sphere as a green wireframe. It consists of three axis-aligned diameters, a fixed
 * horizontal circle and two vertical circles that spin about the Z axis. The spin angle comes from
 * the wall clock on every Draw call, so the animation only advances while the viewer keeps
 * redrawing.
 */
using SharpGL;
using SharpGL.Enumerations;
using System;
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.SphereFitter;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.OpenGlObjects;

public class SphereMarker : IOpenGlObject
{
    private readonly SphereFittingResult _sphere;

    public SphereMarker(SphereFittingResult sphere)
    {
        _sphere = sphere;
    }

    public void Draw(OpenGL? gl, Point3D cameraOffset)
    {
        if (gl == null)
        {
            return;
        }

        var powerPoint = _sphere;

        var center = powerPoint.Center - cameraOffset;
        var radius = powerPoint.Radius;

        gl.Color(0f, 1f, 0f);
        gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Lines);
        gl.LineWidth(1f);

        // Three line segments of length 2·radius cross at the centre, one along each axis.
        gl.Begin(BeginMode.Lines);
        gl.Vertex(center.X - radius, center.Y, center.Z);
        gl.Vertex(center.X + radius, center.Y, center.Z);
        gl.Vertex(center.X, center.Y - radius, center.Z);
        gl.Vertex(center.X, center.Y + radius, center.Z);
        gl.Vertex(center.X, center.Y, center.Z - radius);
        gl.Vertex(center.X, center.Y, center.Z + radius);
        gl.End();

        gl.Begin(BeginMode.LineLoop);
        const int n = 16;
        for (int i = 0; i < n; i++)
        {
            // The step divides by n-1, so i=0 and i=15 both give angle 0 and 2π. The loop has 15
            // distinct points, with the last one repeating the first.
            double dangle = ((double)i / (n - 1)) * 2 * Math.PI;

            double dx = Math.Sin(dangle) * radius;
            double dy = Math.Cos(dangle) * radius;

            gl.Vertex(center.X + dx, center.Y + dy, center.Z);
        }

        gl.End();

        // Draw spinning circles around the sphere.

        long t = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() % 4000;

        double angle = (2 * Math.PI) * t / 4000;
        // The second circle is drawn a quarter turn ahead, so the two vertical circles always stay
        // perpendicular.
        double rotation = angle + (Math.PI / 2);

        gl.Begin(BeginMode.LineLoop);
        const int slices = 16;
        foreach (var point in ComputeVerticalCircle(slices, radius, angle, center))
        {
            gl.Vertex(point);
        }

        gl.End();

        gl.Begin(BeginMode.LineLoop);
        foreach (var point in ComputeVerticalCircle(slices, radius, rotation, center))
        {
            gl.Vertex(point);
        }

        gl.End();
    }

    private static IEnumerable<Point3D> ComputeVerticalCircle(
        int slices,
        double radius,
        double rotationAngle,
        Point3D center)
    {
        // Each circle is first built in the XZ plane and then rotated about the vertical Z axis.
        // That keeps it standing upright while it spins.
        var rotation = Matrix3D.Rotate(Vector3D.ZAxis, rotationAngle);

        for (var i = 0; i < slices; i++)
        {
            var angle = ((double)i / (slices - 1)) * 2 * Math.PI;

            var x = Math.Sin(angle) * radius;
            var y = Math.Cos(angle) * radius;

            yield return center + (rotation * new Point3D(x, 0, y));
        }
    }
}
