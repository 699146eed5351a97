/*
 * Holds the X and Y size of one pixel, in metres, as part of StationCalibration.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    public class StationPixelDimension
    {
        public double X { get; set; }

        public double Y { get; set; }
    }
}
