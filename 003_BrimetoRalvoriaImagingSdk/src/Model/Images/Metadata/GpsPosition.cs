using System.Text.Json.Serialization;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images.Metadata
{
    /// <summary>
    /// Represents GPS position with latitude, longitude, altitude and accuracy information.
    /// </summary>
    public class GpsPosition
    {
        #region [ Properties ]

        /// <summary>
        /// Gets or sets the GPS latitude value for the position.
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// Gets or sets the reference indicating whether the latitude is north or south.
        /// </summary>
        public string? LatitudeRef { get; set; }

        /// <summary>
        /// Gets or sets the GPS longitude value for the position.
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// Gets or sets the GPS longitude reference indicating whether the longitude is east or west.
        /// </summary>
        public string? LongitudeRef { get; set; }

        /// <summary>
        /// Gets or sets the altitude of the GPS position.
        /// </summary>
        public double Altitude { get; set; }

        /// <summary>
        /// Gets or sets the horizontal accuracy of the position.
        /// </summary>
        public double HorizAccuracy { get; set; }

        /// <summary>
        /// Gets or sets the vertical accuracy of the position.
        /// </summary>
        public double VertAccuracy { get; set; }

        #endregion
    }
}
