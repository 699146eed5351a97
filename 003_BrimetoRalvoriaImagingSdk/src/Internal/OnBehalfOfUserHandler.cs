/*
 * Adds an On-Behalf-Of-User header with the provider's user TRN to each outgoing request, skipping
 * it when the provider or its value is null or blank.
 */
namespace Brimeto.Ralvoria.Imaging.Sdk.Internal;

internal class OnBehalfOfUserHandler(IOnBehalfOfUserProvider? provider) : DelegatingHandler
{
    internal const string HeaderName = "On-Behalf-Of-User";

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var userTrn = provider?.GetOnBehalfOfUserTrn();
        if (!string.IsNullOrWhiteSpace(userTrn))
        {
            request.Headers.Add(HeaderName, userTrn);
        }

        return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
    }
}
