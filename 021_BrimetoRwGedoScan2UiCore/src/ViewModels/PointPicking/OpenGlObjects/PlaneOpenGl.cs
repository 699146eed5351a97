/*
 * Draws a plane target as a translucent green disc with two orange diameters along in-plane axes.
 * GetDirections derives those axes from the plane normal. Draw and GetStorable both use it, so the
 * stored rim points line up with the drawn diameters. FromStorable rebuilds the plane and radius
 * from those two rim points and the centre. The resolution is not stored, so a restored object
 * always uses the default of 20 segments.
 */
using SharpGL;
using SharpGL.Enumerations;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.IO.CheckerBoard;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using System;
using System.Numerics;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.OpenGlObjects;

/// <summary>
///     Class to draw a circle on a plane.
/// </summary>
public class PlaneOpenGl : IOpenGlObject
{
    /// <summary>
    /// Disc radius, used both for the rim vertices and for the half-length of each direction line.
    /// </summary>
    private readonly double _radius;
    /// <summary>
    /// Number of rim vertices. A value of zero or less draws no disc.
    /// </summary>
    private readonly int _resolution;
    public Plane3D Plane { get; }

    /// <summary>
    ///     Initializes a new instance of the <see cref="PlaneOpenGl"/> class.
    /// </summary>
    /// <param name="plane">
    ///     The plane.
    /// </param>
    /// <param name="radius">
    ///     The circle radius in metres.
    /// </param>
    /// <param name="resolution">
    ///     The number of sections to divide the circle into to approximate its appearance.
    /// </param>
    public PlaneOpenGl(Plane3D plane, double radius, int resolution = 20)
    {
        Plane = plane;
        _radius = radius;
        _resolution = resolution;
    }

    /// <inheritdoc />
    public void Draw(OpenGL? gl, Point3D cameraOffset)
    {
        if (gl == null)
        {
            return;
        }

        var (perp1, perp2) = GetDirections();

        // Change the colour and mode.
        gl.Color(0f, 1f, 0f, 0.4f);
        gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Filled);
        gl.LineWidth(1f);

        // Draw the approximated circle.
        gl.Begin(BeginMode.TriangleFan);

        // Vertices are evenly spaced around the rim. With 20 segments the step is 18 degrees. The
        // fan pivots on the first rim vertex, which still covers the convex polygon.
        for (int i = 0; i < _resolution; i++)
        {
            double angle = 2 * Math.PI * i / _resolution;
            double x = _radius * Math.Cos(angle);
            double y = _radius * Math.Sin(angle);
            // The cosine goes along perp2 and the sine along perp1. Angle 0 therefore lands on the
            // perp2 axis, the same point GetStorable stores as its first edge.
            Point3D location = Plane.Point + (perp2 * x) + (perp1 * y);
            gl.Vertex(location - cameraOffset);
        }

        gl.End();

        gl.LineWidth(2f);

        // Draw the directions.
        gl.Begin(BeginMode.Lines);
        // Setting the colour inside Begin/End is valid in OpenGL, and it applies to all four
        // vertices that follow.
        gl.Color(1f, 0.5f, 0f);
        gl.Vertex(Plane.Point + (perp1 * _radius) - cameraOffset);
        gl.Vertex(Plane.Point - (perp1 * _radius) - cameraOffset);
        gl.Vertex(Plane.Point + (perp2 * _radius) - cameraOffset);
        gl.Vertex(Plane.Point - (perp2 * _radius) - cameraOffset);
        gl.End();
    }

    /// <summary>
    ///     Gets an instance of <see cref="StoredPointGraphics"/> that represents this object.
    /// </summary>
    /// <returns>
    ///     The <see cref="StoredPointGraphics"/> object.
    /// </returns>
    public StoredPointGraphics GetStorable()
    {
        var (perp1, perp2) = GetDirections();

        // Stores the centre plus one rim point on each in-plane axis. That is exactly three
        // points, enough for FromStorable to rebuild the plane.
        return new StoredPointGraphics(
            Plane.Point,
            new[]
            {
                Plane.Point + (perp2 * _radius),
                Plane.Point + (perp1 * _radius),
            });
    }

    /// <summary>
    ///     Creates an instance of <see cref="PlaneOpenGl"/> from the specified
    ///     storable <see cref="StoredPointGraphics"/>.
    /// </summary>
    /// <param name="graphics">
    ///     The store object.
    /// </param>
    /// <returns>
    ///     The <see cref="PlaneOpenGl"/> object.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    ///     <paramref name="graphics"/> is <c>null</c>.
    /// </exception>
    public static PlaneOpenGl FromStorable(StoredPointGraphics graphics)
    {
        if (graphics == null)
        {
            throw new ArgumentNullException(nameof(graphics));
        }

        // The plane is rebuilt through the centre and the two stored rim points. The radius is
        // recovered as the distance from the centre to the first rim point.
        var plane = new Plane3D(graphics.Center, graphics.Edges[0], graphics.Edges[1]);

        double radius = new Vector3D(graphics.Center, graphics.Edges[0]).Length();

        return new PlaneOpenGl(plane, radius);
    }

    private (Vector3D DirX, Vector3D DirY) GetDirections()
    {
        // Crossing the normal with the X axis gives a vector lying in the plane. If the normal is
        // parallel to X, the result's length falls below 1e-5, and the Y axis is used instead.
        var perp1 = Plane.NormalVector.CrossProduct(Vector3D.XAxis).Normalize();

        if (perp1.Length() < 1e-5)
        {
            perp1 = Plane.NormalVector.CrossProduct(Vector3D.YAxis).Normalize();
        }

        // perp2 is perpendicular to both the normal and perp1, completing an in-plane basis. For
        // normal (0,0,1), perp1=(0,1,0) and perp2=(-1,0,0).
        var perp2 = Plane.NormalVector.CrossProduct(perp1).Normalize();

        // The order is swapped on return: DirX is perp2 and DirY is perp1. Callers deconstruct in
        // that order.
        return (perp2, perp1);
    }

}
