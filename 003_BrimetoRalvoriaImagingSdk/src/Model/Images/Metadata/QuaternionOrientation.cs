using System.Text.Json.Serialization;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images.Metadata
{
    /// <summary>
    /// Represents an orientation expressed as a quaternion with components W, X, Y and Z.
    /// </summary>
    public class QuaternionOrientation
    {
        #region [ Properties ]

        /// <summary>
        /// Gets or sets the scalar component of the quaternion.
        /// </summary>
        public double W { get; set; }

        /// <summary>
        /// Gets or sets the X component of the imaginary (vector) part of the quaternion.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the Y component of the imaginary (vector) part of the quaternion.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Gets or sets the Z component of the imaginary (vector) part of the quaternion.
        /// </summary>
        public double Z { get; set; }

        #endregion
    }
}
