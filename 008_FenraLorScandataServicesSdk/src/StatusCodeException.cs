/*
 * Carries the HTTP status and the request URL of an unexpected service response. Instances come
 * only from FromResponse, because the constructor is protected. FromResponse reads the response
 * body and uses it as the exception message.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace FenraLor.ScandataServices.Sdk
{
    /// <summary>
    /// Exception implementation to be used when a status code is not what is expected
    /// </summary>
    public class StatusCodeException : Exception
    {
        /// <summary>
        /// Status code of the service response
        /// </summary>
        public HttpStatusCode StatusCode { get; }

        /// <summary>
        /// Request URL that gets the status code
        /// </summary>
        public string RequestURL { get; }

        protected StatusCodeException(string reqeustURL, HttpStatusCode statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
            RequestURL = reqeustURL;
        }

        internal static async Task<StatusCodeException> FromResponse(HttpResponseMessage response)
        {
            string message = null;
            // Any failure while reading the body is swallowed, so building the exception never
            // throws in its place. The message then stays null.
            try
            {
                if (null != response.Content)
                {
                    message = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception) { }

            // A null message falls back to "Service error", while an empty body string is kept as
            // the message. RequestMessage must be set on the response, because its URI is read
            // here.
            return new StatusCodeException(response.RequestMessage.RequestUri.ToString(), response.StatusCode, message ?? "Service error");
        }
    }
}
