/*
 * Holds three double components used for a station transform's translation and scale. Because it
 * is a record, instances with equal components are equal.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    public record StationVector3 
    {
        /// <summary>
        /// X factor.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Y factor.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Z factor.
        /// </summary>
        public double Z { get; set; }
    }
}
