/*
 * Triangle meshes of the viewer's solid objects (sphere, arrow), written from the objects that
 * draw them: positions relative to the object's own origin, three vertices a triangle.
 */
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Wpf.SdeViewer.Geometry;

internal static class Mesh
{
    /// <summary>UV sphere of the given radius around the origin.</summary>
    public static IEnumerable<Vector3D> Sphere(double radius, int slices = 16, int stacks = 12)
    {
        Vector3D At(int stack, int slice)
        {
            double theta = Math.PI * stack / stacks, phi = 2 * Math.PI * slice / slices;
            return new Vector3D(radius * Math.Sin(theta) * Math.Cos(phi), radius * Math.Sin(theta) * Math.Sin(phi), radius * Math.Cos(theta));
        }

        for (int i = 0; i < stacks; i++)
        for (int j = 0; j < slices; j++)
        {
            var a = At(i, j); var b = At(i + 1, j); var c = At(i + 1, j + 1); var d = At(i, j + 1);
            yield return a; yield return b; yield return c;
            yield return a; yield return c; yield return d;
        }
    }
}
