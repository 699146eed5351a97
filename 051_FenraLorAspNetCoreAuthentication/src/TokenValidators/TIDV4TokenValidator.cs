/*
 * Validates JWTs issued by the Brimeto identity service: the signature against the keys of the
 * service's JWKS endpoint, and the lifetime. The token itself is kept on the ticket.
 */
using System.Security.Claims;
using Brimeto.ID;
using Microsoft.IdentityModel.JsonWebTokens;

namespace FenraLor.AspNetCore.Authentication.TokenValidators
{
    public class TIDV4TokenValidator : ITokenValidator
    {
        private readonly IEndpointProvider endpointProvider;
        private readonly JsonWebTokenHandler tokenHandler = new();

        public TIDV4TokenValidator(IEndpointProvider endpointProvider)
        {
            this.endpointProvider = endpointProvider;
        }

        public bool CanReadToken(string token)
        {
            return tokenHandler.CanReadToken(token);
        }

        public async Task<(ClaimsPrincipal, string)> ValidateTokenAsync(string token)
        {
            return (await JwtSignatureValidation.ValidateAsync(token, endpointProvider, null), token);
        }
    }
}
