/*
 * Gives a station's yaw, pitch and roll together with a free-text RotationOrder. The three angles
 * are value types, so an omitted angle reads as zero.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    public class StationOrientation
    {
        /// <summary>
        /// Station's yaw orientation.
        /// </summary>
        public double Yaw { get; set; }

        /// <summary>
        /// Station's pitch orientation.
        /// </summary>
        public double Pitch { get; set; }

        /// <summary>
        /// Station's roll orientation.
        /// </summary>
        public double Roll { get; set; }

        /// <summary>
        /// Positive RotationOrder in degrees.
        /// </summary>
        public string? RotationOrder { get; set; }
    }
}
