/*
 * A track station stored as a complex property: the station value and whether it lies in an
 * over-length section become the columns DbStation_Station and DbStation_IsOverLength.
 */
namespace Brimeto.Rw.GedoScan2.DB.ComplexTypes;

public class DBStation
{
    public double Station { get; set; }
    public bool IsOverLength { get; set; }

    public DBStation(double station, bool isOverLength)
    {
        Station = station;
        IsOverLength = isOverLength;
    }
}
