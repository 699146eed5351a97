using System.Text.Json.Serialization;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images.Metadata
{
    /// <summary>
    /// Represents affine deformation parameters.
    /// </summary>
    /// <remarks>
    /// Affine deformation is a linear transformation that can include scaling, rotation, shearing, and translation.
    /// </remarks>
    public class AffineDeformation
    {
        #region [ Properties ]

        /// <summary>
        /// Gets or sets the C component of the affine transformation, representing the translation in the X-axis.
        /// </summary>
        public double C { get; set; }

        /// <summary>
        /// Gets or sets the D component of the affine transformation, representing the translation in the Y-axis.
        /// </summary>
        public double D { get; set; }

        /// <summary>
        /// Gets or sets the E component of the affine transformation, representing the scaling factor in the X-axis.
        /// </summary>
        public double E { get; set; }

        /// <summary>
        /// Gets or sets the F component of the affine transformation, representing the scaling factor in the Y-axis.
        /// </summary>
        public double F { get; set; }

        #endregion
    }
}
