using System.Text.Json.Serialization;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images.Metadata
{
    /// <summary>
    /// Represents tangential distortion model parameters (per https://en.wikipedia.org/wiki/Distortion_(optics)#Tangential_distortion).
    /// Normally 2 coefficients are used: T1 and T2 per the Brown-Conrady model (per https://en.wikipedia.org/wiki/Distortion_(optics)).
    /// </summary>
    public class TangentialDistortion
    {
        #region [ Properties ]

        /// <summary>
        /// Gets or sets the first tangential distortion coefficient (T1) per the Brown-Conrady model (per https://en.wikipedia.org/wiki/Distortion_(optics)).
        /// </summary>
        public double T1 { get; set; }

        /// <summary>
        /// Gets or sets the second tangential distortion coefficient (T2) per the Brown-Conrady model (per https://en.wikipedia.org/wiki/Distortion_(optics)).
        /// </summary>
        public double T2 { get; set; }

        #endregion
    }
}
