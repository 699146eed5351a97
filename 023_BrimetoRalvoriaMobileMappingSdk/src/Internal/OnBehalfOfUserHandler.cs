/*
 * Adds an On-Behalf-Of-User header with the provider's user TRN to each outgoing request, skipping
 * it when the provider or its value is null or blank.
 */
namespace Brimeto.Ralvoria.MobileMapping.Sdk.Internal;

internal class OnBehalfOfUserHandler(IOnBehalfOfUserProvider provider) : DelegatingHandler
{
	private readonly IOnBehalfOfUserProvider _provider = provider;

	protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
	{
		var userId = _provider?.GetOnBehalfOfUserTrn();
		if (!string.IsNullOrWhiteSpace(userId))
		{
			request.Headers.Add("On-Behalf-Of-User", userId);
		}

		return await base.SendAsync(request, cancellationToken);
	}
}
