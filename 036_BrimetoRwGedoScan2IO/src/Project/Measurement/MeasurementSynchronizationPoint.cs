/*
 * Pairs a reference point number with its 3D coordinate, built by MeasurementMetadata from a
 * track's synchronization reference points. Both members are required when reading. ToString gives
 * "number => point".
 */
using System.Runtime.Serialization;
using CorePoint = Brimeto.Rw.Core.VectorMath.Point3D;

namespace Brimeto.Rw.GedoScan2.IO.Project.Measurement;

[DataContract(Name = "MeasurementSynchronizationPoint", Namespace = "urn:Brimeto.Rw.GedoScan2")]
public class MeasurementSynchronizationPoint
{
    [DataMember(Name = "PointNumber", IsRequired = true, Order = 0)]
    public string PointNumber { get; private set; }

    [DataMember(Name = "Point", IsRequired = true, Order = 1)]
    public CorePoint Point { get; private set; }

    public MeasurementSynchronizationPoint(string pointNumber, CorePoint point)
    {
        PointNumber = pointNumber;
        Point = point;
    }

    public override string ToString()
    {
        return $"{PointNumber} => {Point}";
    }
}
