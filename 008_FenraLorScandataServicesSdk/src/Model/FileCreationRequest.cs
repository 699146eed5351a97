namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// Represents the upload files creation request
    /// </summary>
    public class FileCreationRequest
    {
        /// <summary>
        /// The files that will be uploaded
        /// </summary>
        public FileCreation[] Files { get; set; }
    }
}
