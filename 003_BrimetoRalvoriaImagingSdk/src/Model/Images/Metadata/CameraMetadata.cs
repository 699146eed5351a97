using System.Text.Json.Serialization;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Constants;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images.Metadata
{
    public class CameraMetadata
    {
        /// <summary>
        /// Camera make (manufacturer).
        /// </summary>
        public string? Make { get; set; }

        /// <summary>
        /// Camera model.
        /// </summary>
        public string? Model { get; set; }

        /// <summary>
        /// Lens model.
        /// </summary>
        public string? LensModel { get; set; }

        /// <summary>
        /// Camera body serial number.
        /// </summary>
        public string? BodySerialNumber { get; set; }

        /// <summary>
        /// Camera lens serial number.
        /// </summary>
        public string? LensSerialNumber { get; set; }

        /// <summary>
        /// Camera type.
        /// </summary>
        public CameraType? CameraType { get; set; }
    }
}
