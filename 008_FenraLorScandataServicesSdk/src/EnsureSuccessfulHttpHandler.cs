/*
 * Two message handlers that pass a request on and then raise a StatusCodeException for any
 * non-success response. One is plain; the other runs the send through a Polly policy.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Http;
using Polly;

namespace FenraLor.ScandataServices.Sdk
{
    internal class EnsureSuccessfulHttpHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken);

            await HttpHelper.EnsureSuccessfulHttpResponses(request, response);
            return response;
        }
    }

    internal class EnsureSuccessfulHttpPolicyHandler : PolicyHttpMessageHandler
    {
        public EnsureSuccessfulHttpPolicyHandler(IAsyncPolicy<HttpResponseMessage> policy) : base(policy)
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The status check follows the whole policy, so it throws only once retries are used
            // up or the response was not one the policy retries.
            var response = await base.SendAsync(request, cancellationToken);

            await HttpHelper.EnsureSuccessfulHttpResponses(request, response);
            return response;
        }
    }
}
