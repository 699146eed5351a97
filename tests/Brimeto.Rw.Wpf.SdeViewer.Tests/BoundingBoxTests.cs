/*
 * Checks BoundingBox.TryGetIntersection with a ray from (0.5, 0.5, 5) pointing straight down into
 * a unit box. The top face at z = 1 lies 4 below the start, so the hit parameter w is 4, checked
 * to 9 decimals.
 */
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.Wpf.SdeViewer.Objects.Interactive;
using Xunit;

namespace Brimeto.Rw.Wpf.SdeViewer.Tests;

public class BoundingBoxTests
{
    [Fact]
    public void VerticalRayHitsTheTopFaceFirst()
    {
        // A unit box at the origin, seen straight from above.
        var box = new BoundingBox(new Point3D(0, 0, 0), new Vector3D(1, 0, 0), new Vector3D(0, 1, 0), new Vector3D(0, 0, 1));
        var ray = new Line3D(new Point3D(0.5, 0.5, 5), new Vector3D(0, 0, -1));

        Assert.True(box.TryGetIntersection(ray, out var w));
        Assert.Equal(4, w, 9);
    }
}
