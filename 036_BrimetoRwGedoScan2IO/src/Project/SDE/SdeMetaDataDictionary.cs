/*
 * Maps scan ids to their SDE scan metadata, serialized as Entry elements that each hold a Key and
 * an SdeScanMetaData value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brimeto.Rw.GedoScan2.IO.Project.SDE;

[CollectionDataContract(Name = "SdeMetaDataDictionary", Namespace = "urn:Brimeto.Rw.GedoScan2", ItemName = "Entry", KeyName = "Key", ValueName = "SdeScanMetaData")]
internal class SdeMetaDataDictionary
    : Dictionary<Guid, SdeScanMetaData>;
