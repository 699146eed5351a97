namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// Properties of the file that will be upload
    /// </summary>
    public class FileCreation
    {
        /// <summary>
        /// The name of the file to upload.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The size of the file to upload.
        /// </summary>
        public long Size { get; set; }
    }
}
