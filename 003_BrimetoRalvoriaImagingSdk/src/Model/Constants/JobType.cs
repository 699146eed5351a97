namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Constants
{
    /// <summary>
    /// The operation a job performs.
    /// </summary>
    public enum JobType
    {
        /// <summary>
        /// Ingests the images of a whole dataset.
        /// </summary>
        DatasetIngestion,
        /// <summary>
        /// Ingests one image after its upload.
        /// </summary>
        ImageIngestion,
        /// <summary>
        /// Deletes the images below a path prefix.
        /// </summary>
        ImageDeletion,
        /// <summary>
        /// Processes an uploaded tileset.
        /// </summary>
        TilesetProcessing
    }
}
