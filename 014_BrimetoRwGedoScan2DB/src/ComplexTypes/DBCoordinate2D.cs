/*
 * A 2D coordinate stored as a complex property: its X and Y become REAL columns of the owning
 * entity's table (for example LeftRail_X and LeftRail_Y in ClearRouteTrack).
 */
namespace Brimeto.Rw.GedoScan2.DB.ComplexTypes;

public class DBCoordinate2D
{
    public double X { get; set; }
    public double Y { get; set; }

    public DBCoordinate2D(double x, double y)
    {
        X = x;
        Y = y;
    }
}
