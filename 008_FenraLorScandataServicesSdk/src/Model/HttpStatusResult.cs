/*
 * Wraps one HttpStatusCode in a settable property, so a status can be returned or serialized as an
 * object.
 */
using System.Net;

namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// Container for the HTTP status code
    /// </summary>
    public class HttpStatusResult
    {
        public HttpStatusResult()
        { 
        }

        /// <summary>
        /// HTTP status code document upload
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }
    }
}
