/*
 * Converts an internal station in metres to and from a hectometre and metre pair for data contract
 * serialization. Both members are private, so the implicit operators are the only way in or out.
 */
using System.Runtime.Serialization;

namespace Brimeto.Rw.GedoScan2.Core.Utils;

/// <summary>
/// Uses the official serialization syntax so that secondary
/// image files can give their station positions attached to
/// an internal station.
/// </summary>
[DataContract(Name = "Station", Namespace = "urn:Brimeto.Rw.Core")]
public struct SurrogateInternalStation
{
    public static implicit operator double(SurrogateInternalStation s) => s.Hectometer * 100.0 + s.Meter;

    /// <summary>
    /// For example, 1234.5 becomes Hectometer 12 and Meter 34.5, and 12 * 100 + 34.5 gives 1234.5
    /// back. Negative stations round-trip as well, because both the int cast and % keep the sign.
    /// </summary>
    public static implicit operator SurrogateInternalStation(double internalStation) => new SurrogateInternalStation
    {
        Hectometer = (int)(internalStation / 100.0),
        Meter = internalStation % 100.0
    };
    
    [DataMember(IsRequired = true, Order = 0)]
    private int Hectometer { get; set; }
    
    [DataMember(IsRequired = true, Order = 1)]
    private double Meter { get; set; }
}
