using System.Text.Json.Serialization;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images.Metadata
{
    /// <summary>
    /// Represents the principal point of a camera calibration, which is the intersection point of the optical axis with the image plane.
    /// </summary>
    public class PrincipalPoint
    {
        /// <summary>
        /// The x-coordinate component of the principal point.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// The y-coordinate component of the principal point.
        /// </summary>
        public  double Y { get; set; }
    }
}
