/*
 * Pairs a chainage value with the 3D point it maps to. MeasurementMetadata builds these from a
 * track's synchronization chainage values and sorts them by chainage.
 */
using System.Runtime.Serialization;
using PointMarker = Brimeto.Rw.GedoScan2.Core.Synchronization.PointMarker;
using CorePoint = Brimeto.Rw.Core.VectorMath.Point3D;

namespace Brimeto.Rw.GedoScan2.IO.Project.Measurement;

[DataContract(Name = "MeasurementSynchronizationChainage", Namespace = "urn:Brimeto.Rw.GedoScan2")]
public class MeasurementSynchronizationChainage
{
    [DataMember(Name = "Chainage", IsRequired = true, Order = 0)]
    public double Chainage { get; private set; }

    [DataMember(Name = "Point", IsRequired = true, Order = 1)]
    public CorePoint Point { get; private set; }

    public MeasurementSynchronizationChainage(double chainage, CorePoint point)
    {
        Chainage = chainage;
        Point = point;
    }

    public override string ToString()
    {
        // Uses three decimals in the current culture, so 12.3456 gives "12.346m => " followed by
        // the point's text, and the decimal mark follows the culture.
        return string.Format("{0:F3}m => {1}", Chainage, Point);
    }
}
