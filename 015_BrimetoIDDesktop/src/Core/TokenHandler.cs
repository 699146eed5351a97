/*
 * Identity core (Brimeto.ID): a message handler that puts the provider's token on every request as
 * a bearer Authorization header. An empty token (FixedTokenProvider("")) sends no header.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Brimeto.ID
{
    public class TokenHandler : DelegatingHandler
    {
        private readonly ITokenProvider _tokenProvider;

        public TokenHandler(ITokenProvider tokenProvider)
        {
            _tokenProvider = tokenProvider;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var token = await _tokenProvider.RetrieveTokenAsync(cancellationToken).ConfigureAwait(false);
            if (!string.IsNullOrEmpty(token.Token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.Token);
            }
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
