namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// An image dataset: representing a grouping of images of a given type
    /// </summary>
    public class ImageDataset
    {
        /// <summary>
        /// The image dataset unique identifier.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Does this image dataset contain panoramic images.
        /// </summary>
        public bool IsPanorama { get; set; }

        /// <summary>
        /// The total size of the images.
        /// </summary>
        public long ImagesSize { get; set; }

        /// <summary>
        /// The count of the total images in the image dataset.
        /// </summary>
        public int ImagesCount { get; set; }
    }
}
