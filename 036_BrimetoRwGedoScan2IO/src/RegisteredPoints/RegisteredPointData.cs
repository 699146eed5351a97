/*
 * One registered point as it is stored: number, code, position, creation time and the optional
 * track measurement.
 */
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.IO.RegisteredPoints;

public class RegisteredPointData
{
    public RegisteredPointData(string pointNumber, string code, Point3D point, RegisteredMeasurement measurement, DateTime creationTime)
    {
        PointNumber = pointNumber;
        Code = code;
        Point = point;
        Measurement = measurement;
        CreationTime = creationTime;
    }

    public string PointNumber { get; }

    public string Code { get; }

    public Point3D Point { get; }

    public RegisteredMeasurement Measurement { get; }

    public DateTime CreationTime { get; }
}
