using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// represents en export - aka a set of point cloud files downloadable
    /// </summary>
    public class Export
    {
        /// <summary>
        /// The export unique identifier.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The current export status, see <see cref="ExportStatus"/>
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ExportStatus Status { get; set; }

        /// <summary>
        /// Export name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// When Status is ready, list of the files available for this export. Null otherwise.
        /// </summary>
        public IEnumerable<DownloadableFile> ExportedFiles { get; set; }
    }
}
