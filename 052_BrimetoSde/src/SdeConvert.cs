/*
 * Extension methods that convert the core vector-math point and vector into the engine types by
 * copying X, Y and Z.
 */
using Brimeto.Sde.Ext;
namespace Brimeto.Sde;

public static class SdeConvert
{
    public static Point3D ToSde(this Brimeto.Rw.Core.VectorMath.Point3D p)
    {
        return new Point3D(p.X, p.Y, p.Z);
    }
    public static Vector3D ToSde(this Brimeto.Rw.Core.VectorMath.Vector3D v)
    {
        return new Vector3D(v.X, v.Y, v.Z);
    }
}
