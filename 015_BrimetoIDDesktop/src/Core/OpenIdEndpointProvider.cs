/*
 * Identity core (Brimeto.ID): reads the endpoints from an OpenID discovery document, which is
 * fetched once on first use and kept. Staging and Production name the provider's two discovery
 * documents; any other provider is reached by giving its discovery URL.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Brimeto.ID
{
    public class OpenIdEndpointProvider : IEndpointProvider
    {
        public static readonly OpenIdEndpointProvider Staging = new OpenIdEndpointProvider(new Uri("https://stage.id.brimeto.com/.well-known/openid-configuration"));

        public static readonly OpenIdEndpointProvider Production = new OpenIdEndpointProvider(new Uri("https://id.brimeto.com/.well-known/openid-configuration"));

        private readonly Uri _discoveryUri;
        private readonly HttpMessageHandler _httpMessageHandler;
        private Task<JObject> _configuration;

        /// <param name="discoveryUri">The URL of the discovery document (.well-known/openid-configuration).</param>
        /// <param name="httpMessageHandler">The handler the document is fetched through; null for the default.</param>
        public OpenIdEndpointProvider(Uri discoveryUri, HttpMessageHandler httpMessageHandler = null)
        {
            _discoveryUri = discoveryUri ?? throw new ArgumentNullException(nameof(discoveryUri));
            _httpMessageHandler = httpMessageHandler;
        }

        public Task<Uri> RetrieveAuthorizationEndpoint() => RetrieveEndpoint("authorization_endpoint");

        public Task<Uri> RetrieveTokenEndpoint() => RetrieveEndpoint("token_endpoint");

        public Task<Uri> RetrieveTokenRevocationEndpoint() => RetrieveEndpoint("revocation_endpoint");

        public Task<Uri> RetrieveEndSessionEndpoint() => RetrieveEndpoint("end_session_endpoint");

        public Task<Uri> RetrieveJWKSEndpoint() => RetrieveEndpoint("jwks_uri");

        private async Task<Uri> RetrieveEndpoint(string name)
        {
            var configuration = await RetrieveConfiguration().ConfigureAwait(false);
            var value = (string)configuration[name];
            if (string.IsNullOrEmpty(value))
            {
                throw new InvalidOperationException($"The discovery document {_discoveryUri} has no {name}.");
            }
            return new Uri(value, UriKind.Absolute);
        }

        private Task<JObject> RetrieveConfiguration()
        {
            // A failed fetch is not kept, so the next call tries again.
            if (_configuration == null || _configuration.IsFaulted || _configuration.IsCanceled)
            {
                _configuration = FetchConfiguration();
            }
            return _configuration;
        }

        private async Task<JObject> FetchConfiguration()
        {
            using (var client = _httpMessageHandler == null ? new HttpClient() : new HttpClient(_httpMessageHandler, false))
            using (var response = await client.GetAsync(_discoveryUri).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                return JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }
    }
}
