/*
 * Places a station by its X, Y and Z coordinates. All three are non-nullable doubles, so an absent
 * coordinate reads as zero rather than null.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    public class StationPosition
    {
        /// <summary>
        /// Station's position along X axis.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Station's position along Y axis.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Station's position along Z axis.
        /// </summary>
        public double Z { get; set; }
    }
}
