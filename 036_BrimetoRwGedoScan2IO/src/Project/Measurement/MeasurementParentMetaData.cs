/*
 * Groups a list of measurement metadata under a parent name and serializes it as
 * MeasurementParent. Both members are required on reading. The constructor stores the given list
 * itself rather than a copy, so later changes to that list show here.
 */
using System.Collections.Generic;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brimeto.Rw.GedoScan2.IO.Project.Measurement
{
    [DataContract(Name="MeasurementParent", Namespace="urn:Brimeto.Rw.GedoScan2")]
    public class MeasurementParentMetaData
    {
        [DataMember(Name="Name", IsRequired = true, Order = 0)]
        public string Name { get; set; }

        [DataMember(Name = "Measurements", IsRequired = true, Order = 1)]
        public List<MeasurementMetadata> MeasurementMetadata { get; set; }

        public MeasurementParentMetaData(List<MeasurementMetadata> measurements, string name)
        {
            this.MeasurementMetadata = measurements;
            Name = name;
        }
    }
}
