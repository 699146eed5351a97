/*
 * An immutable box described by an origin, a size and a rotation in degrees about each axis, used
 * as an optional export filter. The constructor sets all three vectors once, and they are exposed
 * as get-only properties.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// Model that represents a clip box to be used applied to a point cloud. Points outside the clip box will not be processed.
    /// </summary>
    public class ClipBox
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ClipBox"/> class.
        /// </summary>
        /// <param name="rotation">
        /// The clip box rotation in degrees around each axis (X, Y and Z)
        /// </param>
        public ClipBox(Vector3 origin, Vector3 size, Vector3 rotation)
        { 
            // The values are stored as given, with no check on the sign of the size or the range
            // of the rotation.
            this.Origin = origin;
            this.Size = size;
            this.Rotation = rotation;
        }

        /// <summary>
        /// The clip box origin 
        /// </summary>
        public Vector3 Origin { get; }

        /// <summary>
        /// The clip box size
        /// </summary>
        public Vector3 Size { get; }

        /// <summary>
        /// The clip box rotation degrees around each axis (X, Y and Z)
        /// </summary>
        public Vector3 Rotation { get;  }
    }
}
