/*
 * Supplies the current request's token to services that ask for one. It first looks for a token
 * the authentication handler stored on the ticket, preferring id_token over access_token, and
 * otherwise falls back to the raw Authorization header. Outside a request it yields an empty
 * string.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;
using Brimeto.ID;


namespace FenraLor.AspNetCore.Authentication
{
    public class HttpContextTokenProvider : ITokenProvider
    {
        private readonly IHttpContextAccessor httpContextAccessor;

        public HttpContextTokenProvider(IHttpContextAccessor httpContextAccessor)
        {
            this.httpContextAccessor = httpContextAccessor;

        }

        public async Task<string?> RetrieveToken()
        {
            var securityToken = string.Empty;
            if (httpContextAccessor.HttpContext != null)
            {
                var accessToken = await httpContextAccessor.HttpContext.GetTokenAsync("access_token");
                var id_token = await httpContextAccessor.HttpContext.GetTokenAsync("id_token");
                // The header is used only when neither stored token exists; a header of "Bearer
                // abc" yields "abc", while a header without "Bearer" leaves the empty string.
                if (accessToken == null && id_token == null)
                {
                    var authHeader = httpContextAccessor.HttpContext.Request.Headers[HeaderNames.Authorization];
                    if (authHeader != StringValues.Empty)
                    {
                        var bearerToken = authHeader.ToString();
                        if (bearerToken.Contains("Bearer"))
                        {
                            securityToken = bearerToken.Replace("Bearer ", string.Empty);
                        }
                    }
                }
                else
                {

                    securityToken = id_token ?? accessToken;
                }
            }

            return securityToken;
        }
        public async ValueTask<AccessToken> RetrieveTokenAsync(CancellationToken cancellationToken)
        {
            var securityToken = await RetrieveToken();
            // The expiry is always one hour from now, whatever the token itself carries.
            return new AccessToken(securityToken!, DateTimeOffset.UtcNow.AddHours(1));
        }
    }
}
