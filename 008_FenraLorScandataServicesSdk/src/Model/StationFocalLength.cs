/*
 * Holds a camera focal length in pixels along X and Y, as part of a station's calibration.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    public class StationFocalLength
    {
        /// <summary>
        /// Station's focal length along X axis.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Station's focal length along Y axis.
        /// </summary>
        public double Y { get; set; }
    }
}
