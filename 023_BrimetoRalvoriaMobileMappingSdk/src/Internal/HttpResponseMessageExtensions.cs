/*
 * Turns any status outside 200–299 into the MobileMappingException built from the response,
 * attaching an optional inner exception; success returns silently.
 */
using Brimeto.Ralvoria.MobileMapping.Sdk.Exceptions;

namespace Brimeto.Ralvoria.MobileMapping.Sdk.Internal;

internal static class HttpResponseMessageExtensions
{
	internal static async Task ThrowIfResponseIsErrorAsync(this HttpResponseMessage response, Exception? innerException = null)
	{
		if (!response.IsSuccessStatusCode)
		{
			throw await MobileMappingException.FromResponse(response, innerException);
		}
	}
}
