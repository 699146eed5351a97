/*
 * Abstract base for errors that name inconsistent project IDs. The message gives the count and
 * then each ID as 32 hex digits without hyphens, e.g. "2 invalid IDs: " followed by the two IDs,
 * and the list stays available in Ids.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Brimeto.Rw.GedoScan2.IO.Exceptions {

    [Serializable]
    public abstract class InconsistentProjectMetadataException : ApplicationException {

        protected InconsistentProjectMetadataException(List<Guid> ids) : base(CreateMessage(ids)) {
            this.Ids = ids;
        }

        public List<Guid> Ids { get; private set; }

        private static String CreateMessage(IList<Guid> ids) {
            var message = new StringBuilder();
            message.Append(ids.Count);
            message.Append(" invalid IDs:");
            foreach (var id in ids) {
                message.Append(' ');
                message.Append(id.ToString("N"));
            }
            return message.ToString();
        }

    }
}
