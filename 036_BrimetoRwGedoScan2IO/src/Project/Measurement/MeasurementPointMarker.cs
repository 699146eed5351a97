/*
 * Stores a surveyed point marker's number, code and coordinate for the project file.
 * MeasurementMetadata fills these from the track's Surveyed annotations.
 */
using System.Runtime.Serialization;
using CorePoint = Brimeto.Rw.Core.VectorMath.Point3D;

namespace Brimeto.Rw.GedoScan2.IO.Project.Measurement;

[DataContract(Name = "MeasurementPointMarker", Namespace = "urn:Brimeto.Rw.GedoScan2")]
public class MeasurementPointMarker
{
    [DataMember(Name = "PointNumber", IsRequired = true, Order = 0)]
    public string PointNumber { get; private set; }

    /// <summary>
    /// Shares Order 0 with PointNumber. The serializer then orders equal members by name, so Code
    /// is written before PointNumber.
    /// </summary>
    [DataMember(Name = "Code", IsRequired = true, Order = 0)]
    public string PointCode { get; private set; }

    [DataMember(Name = "Point", IsRequired = true, Order = 1)]
    public CorePoint Point { get; private set; }

    public MeasurementPointMarker(string pointNumber, string pointCode, CorePoint point)
    {
        PointNumber = pointNumber;
        PointCode = pointCode;
        Point = point;
    }
}
