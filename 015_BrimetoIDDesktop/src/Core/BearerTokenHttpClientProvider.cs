/*
 * Identity core (Brimeto.ID): builds HTTP clients for one base address that send through a
 * TokenHandler, so every request carries the provider's bearer token. Each client owns its handler
 * chain and disposes it with itself.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Brimeto.ID
{
    public class BearerTokenHttpClientProvider : IHttpClientProvider
    {
        private readonly ITokenProvider _tokenProvider;
        private readonly Uri _baseAddress;
        private HttpMessageHandler _httpMessageHandler;

        public BearerTokenHttpClientProvider(ITokenProvider tokenProvider, Uri baseAddress)
        {
            _tokenProvider = tokenProvider;
            _baseAddress = baseAddress;
        }

        public void SetHttpMessageHandler(HttpMessageHandler httpMessageHandler)
        {
            _httpMessageHandler = httpMessageHandler;
        }

        public Task<HttpClient> RetrieveClient()
        {
            var handler = new TokenHandler(_tokenProvider)
            {
                InnerHandler = _httpMessageHandler ?? new HttpClientHandler()
            };
            return Task.FromResult(new HttpClient(handler) { BaseAddress = _baseAddress });
        }
    }
}
