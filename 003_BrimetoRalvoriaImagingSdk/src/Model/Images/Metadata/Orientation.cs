using System.Text.Json.Serialization;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images.Metadata
{
    /// <summary>
    /// Represents an orientation described by yaw, pitch and roll angles.
    /// </summary>
    public class Orientation
    {
        #region [ Properties ]

        /// <summary>
        /// Gets or sets the yaw (rotation around the vertical axis).
        /// </summary>
        public double Yaw { get; set; }

        /// <summary>
        /// Gets or sets the pitch (rotation around the lateral axis).
        /// </summary>
        public double Pitch { get; set; }

        /// <summary>
        /// Gets or sets the roll (rotation around the longitudinal axis).
        /// </summary>
        public double Roll { get; set; }

        #endregion
    }
}
