/*
 * Stores a rotation as four quaternion components, kept exactly as given without normalisation.
 * Because it is a record, it compares by value: two instances with equal X, Y, Z and W are equal.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    public record StationQuaternion
    {
        /// <summary>
        /// Station's quaternion along X axis.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Station's quaternion along Y axis.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Station's quaternion along Z axis.
        /// </summary>
        public double Z { get; set; }

        /// <summary>
        /// Station's quaternion along W axis.
        /// </summary>
        public double W { get; set; }
    }
}
