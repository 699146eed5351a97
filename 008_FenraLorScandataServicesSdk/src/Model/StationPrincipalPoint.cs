/*
 * Holds the camera principal point in pixels along X and Y, as part of a station's calibration.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    public class StationPrincipalPoint
    {
        /// <summary>
        /// Station's principal point along X axis.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Station's principal point along Y axis.
        /// </summary>
        public double Y { get; set; }
    }
}
