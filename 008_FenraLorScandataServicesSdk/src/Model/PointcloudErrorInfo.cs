/*
 * Explains why a processing run failed, with a free-text description and a PointcloudErrorType
 * category, both exposed through getters only.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    public record PointcloudErrorInfo
    {
        /// <summary>
        /// A description giving context to what happened
        /// </summary>
        public string? Description { get; }

        /// <summary>
        /// Categorization of the error
        /// </summary>
        public PointcloudErrorType Type { get; }
    }
}
