/*
 * Holds a structured error body: type, title, numeric status, detail and a list of ErrorInfo
 * entries.
 */
using System.Collections.Generic;

namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// Structured error as returned by SDS
    /// </summary>
    public class ErrorContent
    {
        /// <summary>
        /// The public parameterless constructor lets a JSON deserializer create the object and then
        /// fill its setters.
        /// </summary>
        public ErrorContent()
        {
        }

        public string Type { get; set; }

        public string Title { get; set; }

        public int Status { get; set; }

        public string Detail { get; set; }

        public IEnumerable<ErrorInfo> Errors { get; set; }
    }
}
