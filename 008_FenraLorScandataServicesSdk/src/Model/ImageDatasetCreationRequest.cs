namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// Properties of an image dataset that will be created
    /// </summary>
    public class ImageDatasetCreationRequest
    {
        /// <summary>
        /// Image dataset identifier. A null or empty Id will cause the creation of a randomized identifier.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Does the new image dataset contain panoramic images.
        /// </summary>
        public bool IsPanorama { get; set; }
    }
}
