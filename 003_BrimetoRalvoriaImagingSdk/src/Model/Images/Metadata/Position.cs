using System.Text.Json.Serialization;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images.Metadata
{
    /// <summary>
    /// Represents a 3D position with optional accuracy values for each axis.
    /// </summary>
    /// <remarks>
    /// This model is typically used to deserialize positional data (for example, GPS or sensor output)
    /// where coordinates and optional accuracy/uncertainty values are supplied.
    /// </remarks>
    public class Position
    {
        #region [ Properties ]

        /// <summary>
        /// Gets or sets the X coordinate (longitude) of the position. 
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the Y coordinate (latitude) of the position.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Gets or sets the Z coordinate (elevation) of the position, if available; otherwise, <c>0.0</c>.
        /// </summary>
        public double Z { get; set; }

        /// <summary>
        /// Gets or sets the X-axis accuracy (uncertainty) for the position, measured in metres.
        /// </summary>
        public double XAccuracy { get; set; }

        /// <summary>
        /// Gets or sets the Y-axis accuracy (uncertainty) for the position, measured in metres.
        /// </summary>
        public double YAccuracy { get; set; }

        /// <summary>
        /// Gets or sets the Z-axis accuracy (uncertainty) for the position, measured in metres.
        /// </summary>
        public double ZAccuracy { get; set; }

        #endregion
    }
}
