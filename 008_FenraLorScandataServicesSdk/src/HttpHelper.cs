/*
 * Throws a StatusCodeException built from the response whenever its status is outside 200–299;
 * successful responses pass through untouched.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace FenraLor.ScandataServices.Sdk
{
    internal abstract class HttpHelper
    {
        internal static async Task EnsureSuccessfulHttpResponses(HttpRequestMessage request, HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                throw await StatusCodeException.FromResponse(response);
            }
        }
    }
}
