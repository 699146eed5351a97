/*
 * Turns any status outside 200–299 into the ProblemDetailsException built from the response;
 * success returns silently.
 */
using Brimeto.Ralvoria.Imaging.Sdk.Exceptions;

namespace Brimeto.Ralvoria.Imaging.Sdk.Internal;

internal static class HttpResponseMessageExtensions
{
    internal static async Task ThrowIfResponseIsErrorAsync(this HttpResponseMessage response)
    {
        if (!response.IsSuccessStatusCode)
        {
            throw await ProblemDetailsException.FromResponseAsync(response).ConfigureAwait(false);
        }
    }
}
