/*
 * Inconsistent-metadata error type for unknown cloud IDs; its message and Ids come from the base
 * class.
 */
using System;
using System.Collections.Generic;

namespace Brimeto.Rw.GedoScan2.IO.Exceptions {

    [Serializable]
    public sealed class ProjectHasUnknownCloudIdsException : InconsistentProjectMetadataException {

        public ProjectHasUnknownCloudIdsException(List<Guid> ids) : base(ids) { }
    }
}
