using System.Text.Json.Serialization;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images.Metadata
{
    public class FieldOfView
    {
        /// <summary>
        /// Vertical angle in radians - (-π, π).
        /// </summary>
        public double MinElevation { get; set; }

        /// <summary>
        /// Vertical angle in radians - (-π, π).
        /// </summary>
        public double MaxElevation { get; set; }

        /// <summary>
        /// Azimuth angle in radians, clockwise from north pointing direction - (0.0, 2π).
        /// </summary>
        public double StartAzimuth { get; set; }

        /// <summary>
        /// Azimuth angle in radians, clockwise from north pointing direction - (0.0, 2π).
        /// </summary>
        public double EndAzimuth { get; set; }
    }
}
