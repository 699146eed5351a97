/*
 * Extension helpers on HttpWebResponse: two test whether the status code lies in the 2xx success
 * range, and one reads the whole body as text. Each throws InvalidOperationException on a null
 * response rather than failing later inside the call.
 */
using System.IO;
using System.Net;

namespace Brimeto.Rw.Plugins.HttpClient
{
    public static class WebResponseExtensions
    {
        public static void EnsureSuccessCode(this HttpWebResponse response)
        {
            if (response == null)
                throw new System.InvalidOperationException("response is null");

            HttpStatusCode statusCode = response.StatusCode;
            int statusCodeAsNumber = (int)statusCode;
            // Both bounds are inclusive: 200 and 299 return here, while 300 or 404 fall through to
            // the throw.
            if (200 <= statusCodeAsNumber && statusCodeAsNumber <= 299)
                return;

            // The message joins the number and the enum name, e.g. a 404 response gives "404
            // NotFound".
            throw new WebException($"{statusCodeAsNumber} {statusCode}");
        }

        public static bool IsSuccessCode(this HttpWebResponse response)
        {
            if (response == null)
                throw new System.InvalidOperationException("response is null");

            int statusCodeAsNumber = (int)response.StatusCode;
            return 200 <= statusCodeAsNumber && statusCodeAsNumber <= 299;
        }

        public static string AsString(this HttpWebResponse response)
        {
            if (response == null)
                throw new System.InvalidOperationException("response is null");

            using (Stream stream = response.GetResponseStream())
            {
                // A missing stream gives null, not an empty string, so callers must tell the two
                // apart.
                if (stream == null)
                    return null;

                using (StreamReader reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }
    }
}
