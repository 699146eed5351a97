/*
 * Explains why a processing run failed, with a free-text description and a PointcloudErrorType
 * category, both exposed as properties that are set only at initialisation.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    public record PointcloudErrorInfo
    {
        /// <summary>
        /// A description giving context to what happened
        /// </summary>
        public string? Description { get; init; }

        /// <summary>
        /// Categorization of the error
        /// </summary>
        public PointcloudErrorType Type { get; init; }
    }
}
