/*
 * Validates share tokens issued by the Connect API at the ConnectAPIBaseUrl setting: JWTs whose
 * issuer is that address, signed with the keys named by its discovery document
 * (<ConnectAPIBaseUrl>/.well-known/openid-configuration). Without that setting it reads no token.
 */
using System.Security.Claims;
using Brimeto.ID;
using Microsoft.IdentityModel.JsonWebTokens;

namespace FenraLor.AspNetCore.Authentication.TokenValidators
{
    public class ConnectShareTokenValidator : ITokenValidator
    {
        private readonly string? issuer;
        private readonly IEndpointProvider? endpointProvider;
        private readonly JsonWebTokenHandler tokenHandler = new();

        public ConnectShareTokenValidator(AuthenticationSettings authenticationSettings)
        {
            if (!string.IsNullOrEmpty(authenticationSettings.ConnectAPIBaseUrl))
            {
                issuer = authenticationSettings.ConnectAPIBaseUrl.TrimEnd('/');
                endpointProvider = new OpenIdEndpointProvider(new Uri(issuer + "/.well-known/openid-configuration"));
            }
        }

        public bool CanReadToken(string token)
        {
            return issuer != null && tokenHandler.CanReadToken(token) && tokenHandler.ReadJsonWebToken(token).Issuer?.TrimEnd('/') == issuer;
        }

        public async Task<(ClaimsPrincipal, string)> ValidateTokenAsync(string token)
        {
            if (endpointProvider == null)
            {
                throw new InvalidOperationException("ConnectAPIBaseUrl is not set.");
            }
            var principal = await JwtSignatureValidation.ValidateAsync(token, endpointProvider, tokenHandler.ReadJsonWebToken(token).Issuer);
            return (principal, token);
        }
    }
}
