/*
 * Bounds the solid region a station covers, as minimum and maximum elevation plus start and end
 * azimuth, in degrees.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// The fields are non-nullable doubles, so a limit missing from the payload reads as 0 rather
    /// than null. A zero limit therefore cannot be told apart from an absent one.
    /// </summary>
    public class StationFieldOfView
    {
        /// <summary>
        /// Station's minimum elevation. Bottom limit of the vertical smallest angle of the solid region.
        /// </summary>
        public double MinElevation { get; set; }

        /// <summary>
        /// Station's maximum elevation. Upper limit of the vertical smallest angle of the solid region.
        /// </summary>
        public double MaxElevation { get; set; }

        /// <summary>
        /// Station's start azimuth. Left limit of the horizontal smallest angle of the solid region.
        /// </summary>
        public double StartAzimuth { get; set; }

        /// <summary>
        /// Station's end azimuth. Right limit of the horizontal smallest angle of the solid region.
        /// </summary>
        public double EndAzimuth { get; set; }

    }
}
