/*
 * Helpers on the stored 2D coordinate: Move gives a shifted copy and leaves the stored value as it
 * is.
 */
using Brimeto.Rw.GedoScan2.DB.ComplexTypes;

namespace Brimeto.Rw.GedoScan2.DB.Tools;

public static class DBCoordinate2DExtensions
{
    public static DBCoordinate2D Move(this DBCoordinate2D coordinate, double dx, double dy)
        => new DBCoordinate2D(coordinate.X + dx, coordinate.Y + dy);
}
