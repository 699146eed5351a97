/*
 * Inconsistent-metadata error type for missing scan IDs; its message and Ids come from the base
 * class.
 */
using System;
using System.Collections.Generic;

namespace Brimeto.Rw.GedoScan2.IO.Exceptions {

    [Serializable]
    public sealed class ProjectHasMissingScanIdsException : InconsistentProjectMetadataException {

        public ProjectHasMissingScanIdsException(List<Guid> ids) : base(ids) { }
    }
}
