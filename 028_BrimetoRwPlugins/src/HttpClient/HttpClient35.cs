/*
 * Minimal HTTP client built on HttpWebRequest. It resolves relative paths against a fixed absolute
 * base address and sends GET or empty POST requests. Error statuses come back as ordinary
 * responses, not exceptions, so callers must check the status code and dispose of the response.
 */
using System;
using System.Net;

namespace Brimeto.Rw.Plugins.HttpClient
{
    public class HttpClient35
    {
        public HttpClient35(string baseAddress)
            : this(new Uri(baseAddress))
        {
        }

        public HttpClient35(Uri baseAddress)
        {
            if (baseAddress == null)
            {
                throw new ArgumentNullException();
            }

            if (!baseAddress.IsAbsoluteUri)
            {
                throw new ArgumentException("baseAddress must be absolute");
            }

            // The JSON content type and 4000 ms timeout are copied into each request when it is
            // created, so a later change affects only later requests.
            ContentType = "application/json";
            TimeoutMs = 4000;
            BaseAddress = baseAddress;
        }

        public string ContentType { get; set; }

        public int TimeoutMs { get; set; }

        public Uri BaseAddress { get; }

        public HttpWebResponse Get(string relativePath)
        {
            // The string must be a relative reference; an absolute URL throws UriFormatException
            // here.
            var uri = new Uri(relativePath, UriKind.Relative);
            return Get(uri);
        }

        public HttpWebResponse Get(Uri relativeUri)
        {
            var request = CreateRequest("GET", relativeUri);
            return Send(request);
        }

        public HttpWebResponse PostWithoutContent(string relativePath)
        {
            var uri = new Uri(relativePath, UriKind.Relative);
            return PostWithoutContent(uri);
        }

        public HttpWebResponse PostWithoutContent(Uri relativeUri)
        {
            var request = CreateRequest("POST", relativeUri);
            // An explicit zero length sends Content-Length: 0 with no body.
            request.ContentLength = 0L;
            return Send(request);
        }

        public HttpWebRequest CreateRequest(string method, Uri relativeUri)
        {
            if (relativeUri == null)
            {
                throw new ArgumentNullException(nameof(relativeUri));
            }

            if (relativeUri.IsAbsoluteUri)
            {
                throw new ArgumentException("provide a relative URI to the BaseAddress");
            }

            var uri = new Uri(BaseAddress, relativeUri);
            var request = (HttpWebRequest) WebRequest.Create(uri);
            request.Method = method;
            request.ContentType = ContentType;
            request.Timeout = TimeoutMs;
            return request;
        }

        private static HttpWebResponse Send(WebRequest request)
        {
            WebResponse response;
            try
            {
                response = request.GetResponse();
            }
            catch (WebException exception)
            {
                // A WebException that carries a response, such as a 404 or 500 status, becomes a
                // normal return; one without a response, such as a timeout or a refused
                // connection, is rethrown.
                response = exception.Response;
                if (response == null)
                {
                    throw;
                }
            }

            var httpWebResponse = response as HttpWebResponse;
            if (httpWebResponse != null)
                return httpWebResponse;

            throw new WebException("Response is not a HTTP response!?");
        }
    }
}
