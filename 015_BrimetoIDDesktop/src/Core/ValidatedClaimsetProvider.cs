/*
 * Identity core (Brimeto.ID): validates a JWT's signature against the provider's keys and its
 * lifetime, then returns its claims. A token that fails validation raises AuthenticationException.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Brimeto.ID.Desktop;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Brimeto.ID
{
    public class ValidatedClaimsetProvider : IClaimsetProvider
    {
        private readonly OpenIdKeySetProvider _keySetProvider;

        public ValidatedClaimsetProvider(OpenIdKeySetProvider keySetProvider)
        {
            _keySetProvider = keySetProvider;
        }

        public async Task<IDictionary<string, object>> RetrieveClaimset(string token)
        {
            var parameters = new TokenValidationParameters
            {
                IssuerSigningKeys = await _keySetProvider.RetrieveKeySet().ConfigureAwait(false),
                ValidateIssuerSigningKey = true,
                ValidateIssuer = false,
                ValidateAudience = false,
                ValidateLifetime = true
            };
            var result = await new JsonWebTokenHandler().ValidateTokenAsync(token, parameters).ConfigureAwait(false);
            if (!result.IsValid)
            {
                throw new AuthenticationException("The ID token is not valid.", result.Exception);
            }
            return result.Claims;
        }
    }
}
