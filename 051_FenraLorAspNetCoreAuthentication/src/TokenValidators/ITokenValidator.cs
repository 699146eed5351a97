/*
 * Validates one kind of bearer token. CanReadToken tells whether the token is of that kind;
 * ValidateTokenAsync returns the token's principal and the token string to keep on the ticket, or
 * throws when the token is not valid.
 */
using System.Security.Claims;

namespace FenraLor.AspNetCore.Authentication.TokenValidators
{
    public interface ITokenValidator
    {
        bool CanReadToken(string token);

        Task<(ClaimsPrincipal, string)> ValidateTokenAsync(string token);
    }
}
