namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images.Metadata
{
    /// <summary>
    /// Represents physical dimensions in metres.
    /// </summary>
    public class PixelDimension
    {
        #region [ Properties ]

        /// <summary>
        /// Gets or sets the X dimension in metres.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the Y dimension in metres.
        /// </summary>
        public double Y { get; set; }

        #endregion
    }
}
