namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Constants
{
    /// <summary>
    /// Classification and convertibility of an image's content.
    /// </summary>
    public enum ImageType
    {
        /// <summary>
        /// Not yet known; concluded when the image is detected.
        /// </summary>
        Unknown,
        /// <summary>
        /// A standard image format that can be ingested.
        /// </summary>
        Standard,
        /// <summary>
        /// A raw camera format, which cannot be auto-ingested.
        /// </summary>
        Raw,
        /// <summary>
        /// A format the service cannot convert.
        /// </summary>
        Unsupported
    }
}
