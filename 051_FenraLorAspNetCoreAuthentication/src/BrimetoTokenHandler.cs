/*
 * Authenticates each request from a bearer token. It reads the token from a header or the query
 * string and returns a cached ticket while it is unexpired. Otherwise it tries the validators in
 * turn, adds a role claim and caches the new ticket until the token's exp. The token is stored in
 * the ticket under id_token or access_token, depending on the option, and HttpContextTokenProvider
 * and sign-out read it back from there. Sign-out revokes that token at the identity service's
 * revocation endpoint and evicts it, and the request token that keys the cached ticket, from the
 * shared memory cache.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using Brimeto.ID;
using FenraLor.AspNetCore.Authentication.TokenValidators;

namespace FenraLor.AspNetCore.Authentication
{
    internal class BrimetoTokenHandler : AuthenticationHandler<BrimetoBearerAuthenticationHandlerOptions>, IAuthenticationSignOutHandler
    {
        private readonly AuthenticationSettings authenticationSettings;
        private readonly IMemoryCache authTicketCache;
        private readonly ITokenValidator[] validators;
        private readonly IEndpointProvider endpointProvider;

        public BrimetoTokenHandler(
            IOptionsMonitor<BrimetoBearerAuthenticationHandlerOptions> options,
            AuthenticationSettings authenticationSettings,
            IEndpointProvider endpointProvider,
            ILoggerFactory logger,
            UrlEncoder encoder,
            IMemoryCache memoryCache,
            ConnectShareTokenValidator connectShareTokenValidator,
            TIDV4TokenValidator tIDV4TokenValidator)
            : base(options, logger, encoder)
        {
            this.authenticationSettings = authenticationSettings;
            this.endpointProvider = endpointProvider;
            // Order matters: TIDV4TokenValidator gets the first chance at any token both can read.
            this.validators = new ITokenValidator[] { tIDV4TokenValidator, connectShareTokenValidator };
            this.authTicketCache = memoryCache;
        }
        private string TokenName()
        {
            return Options.IsIdToken ? "id_token" : "access_token";
        }


        public async Task SignOutAsync(AuthenticationProperties? properties)
        {
            // GetTokenAsync reads the value that HandleAuthenticateAsync stored on the ticket
            // under the same name.
            var currentAccessToken = await Context.GetTokenAsync(TokenName());
            if (!string.IsNullOrEmpty(currentAccessToken))
            {
                var requestMessage = new HttpRequestMessage(HttpMethod.Post, await endpointProvider.RetrieveTokenRevocationEndpoint());
                // The client authenticates with HTTP Basic of ConsumerKey:ConsumerSecret,
                // Base64-encoded, and the hint names the token kind.
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(
                    "Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes($"{authenticationSettings.ConsumerKey}:{authenticationSettings.ConsumerSecret}")));
                List<KeyValuePair<string, string>> parameters = new()
                {
                     new KeyValuePair<string, string>("token", currentAccessToken),
                     new KeyValuePair<string, string>("token_type_hint", TokenName())
                };
                requestMessage.Content = new FormUrlEncodedContent(parameters);

                using var httpClient = new HttpClient();
                await httpClient.SendAsync(requestMessage, Context.RequestAborted);
                authTicketCache.Remove(currentAccessToken);
                authTicketCache.Remove(ReadSecurityToken());
            }
        }

        protected override async Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            // Reuses the authenticate result already computed for this request; on success the
            // challenge leaves the response untouched.
            var result = await HandleAuthenticateOnceSafeAsync();
            if (!result.Succeeded)
            {
                Response.StatusCode = 401;
                Response.Headers[HeaderNames.WWWAuthenticate] = new string[] { Scheme!.Name };
            }
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            // A principal set earlier in the pipeline is left alone.
            if (Context.User?.Identity?.IsAuthenticated == true)
            {
                return AuthenticateResult.NoResult();
            }
            try
            {
                var securityToken = ReadSecurityToken();
                if (string.IsNullOrEmpty(securityToken))
                {
                    return AuthenticateResult.NoResult();
                }

                // A hit must also be unexpired; a value of another type under the same key, such
                // as the admin handler's sub strings, is not a hit.
                if (this.authTicketCache.TryGetValue(securityToken, out AuthenticationTicket? cachedAuthTicket) &&
                    DateTimeOffset.UtcNow < cachedAuthTicket!.Properties.ExpiresUtc)
                {
                    return AuthenticateResult.Success(cachedAuthTicket);
                }

                ClaimsPrincipal? principal = null;
                string securityTicket = string.Empty;
                foreach (var validator in validators)
                {
                    if (validator.CanReadToken(securityToken))
                    {
                        try
                        {
                            (principal, securityTicket) = await validator.ValidateTokenAsync(securityToken);
                            break;
                        }
                        catch (TaskCanceledException ex)
                        {
                            // Cancellation ends authentication at once with a failure; any other
                            // validator error is swallowed so that the next validator able to read
                            // the token is tried.
                            return AuthenticateResult.Fail(ex);
                        }
                        catch (OperationCanceledException ex)
                        {
                            return AuthenticateResult.Fail(ex);
                        }
                        catch
                        {
                            // Do nothing here
                        }
                    }
                }

                // Reached when no validator could read the token or every one that could threw.
                if (principal == null)
                {
                    return AuthenticateResult.Fail("Invalid token");
                }

                // Roles are added before caching so that cached tickets keep them.
                AddRoleClaim(principal);

                // Expiry defaults to one hour; an integer exp claim, read as seconds after the
                // Unix epoch, replaces it, so exp 3600 gives the epoch plus one hour.
                var expirationTime = DateTimeOffset.UtcNow.AddHours(1);
                if ((principal.Identity as ClaimsIdentity)!.HasClaim((cc) => cc.Type == "exp"))
                {
                    if (int.TryParse((principal.Identity as ClaimsIdentity)!.Claims.First((cc) => cc.Type == "exp").Value, out int exp))
                    {
                        expirationTime = new DateTimeOffset(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddSeconds(exp);
                    }
                }


                var authTicketObj = new AuthenticationTicket(principal, Scheme.Name);
                authTicketObj.Properties.ExpiresUtc = expirationTime;
                // The stored value is the ticket string returned by the validator, not necessarily
                // the raw request token that keys the cache.
                var token = new AuthenticationToken() { Name = TokenName(), Value = securityTicket };
                var tokenType = new AuthenticationToken() { Name = "token_type", Value = TokenName() };
                var tokens = new List<AuthenticationToken>() { token, tokenType };
                authTicketObj.Properties.StoreTokens(tokens);
                // The cache entry expires at the same instant as the ticket, so a token is not
                // served from the cache beyond its exp.
                this.authTicketCache.Set(securityToken, authTicketObj, authTicketObj.Properties.ExpiresUtc.Value);

                return AuthenticateResult.Success(authTicketObj);
            }
            catch (Exception ex)
            {
                this.Logger.LogError(ex, "Failure in BrimetoAccessTokenHandler.HandleAuthenticateAsync");
                return AuthenticateResult.Fail(ex);
            }
        }

        /// <summary>
        /// Headers win over the query string: X-SharedToken first, then Authorization, then a query
        /// parameter named by TokenName; only the first value of each is used.
        /// </summary>
        private string ReadSecurityToken()
        {
            var securityToken = string.Empty;

            if (!string.IsNullOrEmpty((string)Request.Headers["X-SharedToken"]))
            {
                securityToken = Request.Headers["X-SharedToken"][0]!;
            }
            else if (!string.IsNullOrEmpty((string)Request.Headers["Authorization"]))
            {
                securityToken = Request.Headers["Authorization"][0]!;
            }
            else if (!string.IsNullOrEmpty((string)Request.Query[TokenName()]))
            {
                securityToken = Request.Query[TokenName()][0]!;
            }

            // Every "Bearer " is removed, so "Bearer abc" gives "abc"; other schemes such as
            // "Basic xyz" pass through whole to the validators.
            return securityToken.Replace("Bearer ", string.Empty);
        }

        /// <summary>
        /// Roles come from the sub claim. A sub in SuperUsers gets "superuser", then "poweruser" if
        /// it is also in PowerUsers or else "user", so a superuser outside PowerUsers holds both
        /// "superuser" and "user". No sub means "guest".
        /// </summary>
        private void AddRoleClaim(ClaimsPrincipal principal)
        {
            var claimsIdentity = (principal.Identity as ClaimsIdentity)!;

            var userOid = claimsIdentity.Claims.SingleOrDefault((cc) => cc.Type == "sub");
            if (authenticationSettings.SuperUsers?.Any() == true && userOid != null && authenticationSettings.SuperUsers.Contains(userOid.Value))
            {
                claimsIdentity.AddClaim(new Claim(claimsIdentity.RoleClaimType!, "superuser"));
            }
            if (authenticationSettings.PowerUsers?.Any() == true && userOid != null && authenticationSettings.PowerUsers.Contains(userOid.Value))
            {
                claimsIdentity.AddClaim(new Claim(claimsIdentity.RoleClaimType!, "poweruser"));
            }
            else if (userOid != null)
            {
                claimsIdentity.AddClaim(new Claim(claimsIdentity.RoleClaimType!, "user"));
            }
            else
            {
                claimsIdentity.AddClaim(new Claim(claimsIdentity.RoleClaimType!, "guest"));
            }
        }


    }
}
