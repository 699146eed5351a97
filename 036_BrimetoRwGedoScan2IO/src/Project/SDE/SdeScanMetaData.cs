/*
 * Holds a scan's id, measurement and name as a data contract. All three members are required, so
 * deserializing an entry that lacks one fails. Values are set by the constructor or the serializer
 * only, through private setters.
 */
using System;
using System.Runtime.Serialization;
using log4net;
using System.Security.Cryptography;

namespace Brimeto.Rw.GedoScan2.IO.Project.SDE;

[DataContract(Name = "SdeScanMetaData", Namespace = "urn:Brimeto.Rw.GedoScan2")]
public class SdeScanMetaData
{
    [DataMember(Name = "ScanId", IsRequired = true, Order = 0)]
    public Guid ScanId { get; private set; }

    [DataMember(Name = "Measurement", IsRequired = true, Order = 1)]
    public string Measurement { get; private set; }

    [DataMember(Name = "Name", IsRequired = true, Order = 2)]
    public string Name { get; private set; }

    public SdeScanMetaData(Guid scanId, string measurement, string name)
    {
        ScanId = scanId;
        Measurement = measurement;
        Name = name;
    }
}
