/*
 * Holds the type and title of one error entry, listed in ErrorContent.Errors.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// Details on which field or component caused the error
    /// </summary>
    public class ErrorInfo
    {
        public ErrorInfo()
        {
        }

        public string Type { get; set; }

        public string Title { get; set; }
    }
}
