/*
 * Identity core (Brimeto.ID): fetches the provider's signing keys from its JWKS endpoint.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;

namespace Brimeto.ID
{
    public class OpenIdKeySetProvider
    {
        private readonly IEndpointProvider _endpointProvider;

        public OpenIdKeySetProvider(IEndpointProvider endpointProvider)
        {
            _endpointProvider = endpointProvider;
        }

        public async Task<IList<SecurityKey>> RetrieveKeySet()
        {
            var jwksUri = await _endpointProvider.RetrieveJWKSEndpoint().ConfigureAwait(false);
            using (var client = new HttpClient())
            {
                var json = await client.GetStringAsync(jwksUri).ConfigureAwait(false);
                return new JsonWebKeySet(json).GetSigningKeys();
            }
        }
    }
}
