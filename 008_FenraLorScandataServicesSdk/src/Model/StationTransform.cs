/*
 * Combines the rotation, translation and scale that place a station. All three parts are nullable
 * records, so the whole transform compares by value, including its nested parts.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    public record StationTransform
    {
        /// <summary>
        /// A turn about the center of an object.
        /// </summary>
        /// <remarks>Orientation of the point cloud, which will define the lean of a station.</remarks>
        /// <value>Quaternion</value>
        public StationQuaternion? Quaternion { get; set; }

        /// <summary>
        /// Gets or sets the translation of point cloud, which will define the position of a station due to the translation that has occurred.
        /// </summary>
        public StationVector3? Translation { get; set; }

        /// <summary>
        /// Per-axis scale, held as a StationVector3 just like Translation.
        /// </summary>
        public StationVector3? Scale { get; set; }
    }
}
