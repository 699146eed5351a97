using System.Text.Json.Serialization;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images.Metadata
{
    /// <summary>
    /// https://en.wikipedia.org/wiki/Distortion_(optics)#Radial_distortion
    /// Represents radial distortion model parameters. Normally 3 coefficients are used: R1, R2, and R3 per the Brown-Conrady model.
    /// </summary>
    public class RadialDistortion
    {
        #region [ Properties ]

        /// <summary>
        /// Gets or sets the first radial distortion coefficient (K1) per the Brown-Conrady model (per https://en.wikipedia.org/wiki/Distortion_(optics)).
        /// </summary>
        public double R1 { get; set; }

        /// <summary>
        /// Gets or sets the second radial distortion coefficient (K2) per the Brown-Conrady model (per https://en.wikipedia.org/wiki/Distortion_(optics)).
        /// </summary>
        public double R2 { get; set; }

        /// <summary>
        /// Gets or sets the third radial distortion coefficient (K3) per the Brown-Conrady model (per https://en.wikipedia.org/wiki/Distortion_(optics)).
        /// </summary>
        public double R3 { get; set; }

        #endregion
    }
}
