/*
 * Groups a station camera's intrinsic values: the principal point and focal length in pixels, and
 * the size of one pixel in metres. Each part is nullable and may be absent.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    public class StationCalibration
    {
        /// <summary>
        /// Station's principal point in pixels.
        /// </summary>
        public StationPrincipalPoint? PrincipalPointInPixels { get; set; }

        /// <summary>
        /// Station's focal length in pixels.
        /// </summary>
        public StationFocalLength? FocalLengthInPixels { get; set; }

        /// <summary>
        /// Station's camera's single pixel dimension in meters.
        /// </summary>
        public StationPixelDimension? SinglePixelDimensionInMetres { get; set; }

    }
}
