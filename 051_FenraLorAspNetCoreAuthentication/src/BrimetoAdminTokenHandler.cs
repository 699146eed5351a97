/*
 * Extends the bearer handler so that, once the caller's own token succeeds, a second user's token
 * read from a configured header adds that user's sub value as an extra claim. The base handler
 * runs first and its ticket is copied. The header token is then looked up in the shared memory
 * cache or validated by the same validators, and the claim is added to the copy. Sign-out revokes
 * the main token through the base class and also drops the header token's cache entry.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Security.Claims;
using System.Text.Encodings.Web;
using Brimeto.ID;
using FenraLor.AspNetCore.Authentication.TokenValidators;

namespace FenraLor.AspNetCore.Authentication
{
    /// <summary>
    /// Listing the sign-out interface again makes calls through it reach the hiding SignOutAsync
    /// below rather than the base one.
    /// </summary>
    internal class BrimetoAdminTokenHandler : BrimetoTokenHandler, IAuthenticationSignOutHandler
    {
        private readonly AuthenticationSettings authenticationSettings;
        private readonly IMemoryCache authTicketCache;
        private readonly ITokenValidator[] validators;
        private readonly IEndpointProvider endpointProvider;

        public BrimetoAdminTokenHandler(
            IOptionsMonitor<BrimetoBearerAuthenticationHandlerOptions> options,
            AuthenticationSettings authenticationSettings,
            IEndpointProvider endpointProvider,
            ILoggerFactory logger,
            UrlEncoder encoder,
            IMemoryCache memoryCache,
            ConnectShareTokenValidator connectShareTokenValidator,
            TIDV4TokenValidator tIDV4TokenValidator)
            : base(options, authenticationSettings, endpointProvider, logger, encoder, memoryCache, connectShareTokenValidator, tIDV4TokenValidator)
        {
            this.authenticationSettings = authenticationSettings;
            this.endpointProvider = endpointProvider;
            this.validators = new ITokenValidator[] { tIDV4TokenValidator, connectShareTokenValidator };
            this.authTicketCache = memoryCache;
        }

        public async new Task SignOutAsync(AuthenticationProperties? properties)
        {
            await base.SignOutAsync(properties);

            if (TryGetHeaderToken(out var securityToken))
            {
                authTicketCache.Remove(securityToken);
            }
        }

        protected async override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            var authResult = await base.HandleAuthenticateAsync();
            try
            {
                if (TryGetHeaderToken(out var securityToken) && authResult.Succeeded)
                {
                    var ticketSerializer = new TicketSerializer();
                    // A serialize and deserialize round trip gives a deep copy, so the extra claim
                    // does not land on the ticket instance that the base handler keeps in the
                    // cache and returns on later requests.
                    var newAuthTicketObj = ticketSerializer.Deserialize(ticketSerializer.Serialize(authResult.Ticket));
                    await IncludeAdditionalClaimFromToken(securityToken, newAuthTicketObj.Principal);
                    return AuthenticateResult.Success(newAuthTicketObj);
                }
            }
            catch (Exception ex)
            {
                // Any failure with the extra token is logged, and the caller's own result is
                // returned unchanged.
                Logger.LogError(ex, "Failure in {handlerName}.HandleAuthenticateAsync", nameof(BrimetoAdminTokenHandler));
            }

            return authResult;
        }

        private bool TryGetHeaderToken(out string securityToken)
        {
            securityToken = null!;
            // With no header name configured, or with the header missing or empty, there is no
            // second token and the base result passes through.
            if (string.IsNullOrEmpty(Options.AdditionalUserTokenHeader))
            {
                return false;
            }

            securityToken = GetSecurityTokenFromHeader(Options.AdditionalUserTokenHeader);

            return !string.IsNullOrEmpty(securityToken);
        }

        private async Task IncludeAdditionalClaimFromToken(string securityToken, ClaimsPrincipal claimsPrincipal)
        {
            // A cache hit skips validation; entries are sub values kept for up to one hour per
            // header token, and never past that token's own expiry.
            if (!authTicketCache.TryGetValue(securityToken, out string? userTidUuid))
            {
                foreach (ITokenValidator validator in validators)
                {
                    if (validator.CanReadToken(securityToken))
                    {
                        try
                        {
                            var (validatedPrincipal, _) = await validator.ValidateTokenAsync(securityToken);


                            // Only tokens whose identity_type is "user" count; SingleOrDefault
                            // throws on duplicate claims, which the catch below logs before the
                            // next validator is tried.
                            string? tokenType = validatedPrincipal?.Claims?.SingleOrDefault((t) => t.Type == "identity_type")?.Value;

                            if (tokenType == "user")
                            {
                                string? tid = validatedPrincipal?.Claims?.SingleOrDefault((a) => a.Type == "sub")?.Value;
                                userTidUuid = tid;
                                // Only successful user lookups are cached, so non-user or failing
                                // tokens are validated again on every request.
                                DateTimeOffset cacheUntil = DateTimeOffset.UtcNow.AddHours(1);
                                string? exp = validatedPrincipal?.Claims?.FirstOrDefault((e) => e.Type == "exp")?.Value;
                                if (long.TryParse(exp, out long expSeconds))
                                {
                                    DateTimeOffset tokenExpiry = DateTimeOffset.FromUnixTimeSeconds(expSeconds);
                                    if (tokenExpiry < cacheUntil)
                                    {
                                        cacheUntil = tokenExpiry;
                                    }
                                }
                                authTicketCache.Set(securityToken, userTidUuid, cacheUntil);
                                break;
                            }
                            else
                            {
                                Logger.LogWarning("Received non-user token in TID user token");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(ex, "Error while validating with {validator}", nameof(validator));
                        }
                    }
                }
            }
            // A null or empty sub adds nothing.
            if (!string.IsNullOrEmpty(userTidUuid))
            {
                (claimsPrincipal?.Identity as ClaimsIdentity)!.AddClaim(new Claim("http://brimeto.com/claims/Additional-UserTidUuid-ClaimType", userTidUuid));
                Logger.LogTrace("{handler} Added additional user id claim for TID user {Tiduuid}", nameof(BrimetoAdminTokenHandler), userTidUuid);
            }

        }

        private string GetSecurityTokenFromHeader(string headerKey)
        {
            if (!Request.Headers.TryGetValue(headerKey, out var headerToken))
            {
                return null!;
            }

            // Only the first value of a repeated header is used.
            return headerToken.FirstOrDefault()!;
        }
    }
}
