namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// represents en Ingestion
    /// </summary>
    public class Ingestion
    {
        /// <summary>
        /// The ingestion unique identifier.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The current ingestion process status.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// The link to open this ingestion in Brimeto Connect for Browser.
        /// </summary>
        public string ViewInConnectUrl { get; set; }
    }
}
