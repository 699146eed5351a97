/*
 * Shared by the validators: checks a JWT's signature against the signing keys that an identity
 * provider's discovery document names, and its lifetime, and gives back its claims as a principal.
 */
using System.Security.Claims;
using Brimeto.ID;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace FenraLor.AspNetCore.Authentication.TokenValidators
{
    internal static class JwtSignatureValidation
    {
        public static async Task<ClaimsPrincipal> ValidateAsync(string token, IEndpointProvider endpointProvider, string? validIssuer)
        {
            var parameters = new TokenValidationParameters
            {
                IssuerSigningKeys = await new OpenIdKeySetProvider(endpointProvider).RetrieveKeySet(),
                ValidateIssuerSigningKey = true,
                ValidateIssuer = validIssuer != null,
                ValidIssuer = validIssuer,
                ValidateAudience = false,
                ValidateLifetime = true
            };
            var result = await new JsonWebTokenHandler().ValidateTokenAsync(token, parameters);
            if (!result.IsValid)
            {
                throw result.Exception ?? new SecurityTokenValidationException("The token is not valid.");
            }
            return new ClaimsPrincipal(result.ClaimsIdentity);
        }
    }
}
