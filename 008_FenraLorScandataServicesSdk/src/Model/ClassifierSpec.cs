using System.Collections.Generic;

namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// A configuration entry for classifying points in a point cloud.
    /// </summary>
    public record ClassifierSpec
    {
        /// <summary>
        /// The model identifier corresponding to the configuration for classifying points in a point cloud.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The parameters that configure the associated model of classifying points in a point cloud.
        /// </summary>
        public Dictionary<string, string> Parameters { get; set; }
    }
}
