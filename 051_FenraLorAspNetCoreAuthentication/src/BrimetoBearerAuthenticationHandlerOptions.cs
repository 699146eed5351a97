/*
 * Per-scheme handler options: id token versus access token, and the header carrying the admin
 * mode's second user token.
 */
using Microsoft.AspNetCore.Authentication;


namespace FenraLor.AspNetCore.Authentication
{
    internal class BrimetoBearerAuthenticationHandlerOptions : AuthenticationSchemeOptions
    {
        public bool IsIdToken { get; set; }
        public string? AdditionalUserTokenHeader { get; set; } = "X-AtlasUserToken";
    }
}
