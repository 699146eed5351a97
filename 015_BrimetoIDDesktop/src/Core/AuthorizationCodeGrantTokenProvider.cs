/*
 * Identity core (Brimeto.ID): the OAuth 2 authorization code grant with PKCE (S256). It builds the
 * authorize URL for a state and the verifier set before, redeems the code that comes back on the
 * redirect URI, and builds the end-session URL for a logout. The openid scope is always asked for,
 * so an ID token comes with the access token; offline_access is added on request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;

namespace Brimeto.ID
{
    public class AuthorizationCodeGrantTokenProvider : RefreshableTokenProvider<AuthorizationCodeGrantTokenProvider>
    {
        private readonly string _redirectUri;
        private string[] _scopes = new string[0];
        private string _logoutRedirectUri;
        private bool _offlineAccess;
        private string _codeVerifier;

        public AuthorizationCodeGrantTokenProvider(IEndpointProvider endpointProvider, string clientId, string redirectUri)
            : this(endpointProvider, clientId, null, redirectUri)
        {
        }

        public AuthorizationCodeGrantTokenProvider(IEndpointProvider endpointProvider, string clientId, string clientSecret, string redirectUri, HttpMessageHandler httpMessageHandler = null)
            : base(endpointProvider, clientId, clientSecret, httpMessageHandler)
        {
            _redirectUri = redirectUri;
        }

        public AuthorizationCodeGrantTokenProvider WithScopes(string[] scopes)
        {
            _scopes = scopes ?? new string[0];
            return this;
        }

        public AuthorizationCodeGrantTokenProvider WithLogoutRedirect(string logoutRedirectUri)
        {
            _logoutRedirectUri = logoutRedirectUri;
            return this;
        }

        public AuthorizationCodeGrantTokenProvider WithOfflineAccess()
        {
            _offlineAccess = true;
            return this;
        }

        public AuthorizationCodeGrantTokenProvider WithProofKeyForCodeExchange(string codeVerifier)
        {
            _codeVerifier = codeVerifier;
            return this;
        }

        /// <summary>
        /// Builds the authorize URL. A non-interactive request asks the provider not to show any
        /// page (prompt=none), so it only succeeds on an existing session.
        /// </summary>
        public async Task<string> GetOAuthRedirect(string state, bool interactive)
        {
            var scopes = new[] { "openid" }.Concat(_scopes).Concat(_offlineAccess ? new[] { "offline_access" } : new string[0]).Distinct();
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("response_type", "code"),
                new KeyValuePair<string, string>("client_id", ClientId),
                new KeyValuePair<string, string>("redirect_uri", _redirectUri),
                new KeyValuePair<string, string>("scope", string.Join(" ", scopes)),
                new KeyValuePair<string, string>("state", state)
            };
            if (_codeVerifier != null)
            {
                parameters.Add(new KeyValuePair<string, string>("code_challenge", CodeChallenge(_codeVerifier)));
                parameters.Add(new KeyValuePair<string, string>("code_challenge_method", "S256"));
            }
            if (!interactive)
            {
                parameters.Add(new KeyValuePair<string, string>("prompt", "none"));
            }

            var endpoint = await EndpointProvider.RetrieveAuthorizationEndpoint().ConfigureAwait(false);
            return AppendQuery(endpoint, parameters);
        }

        /// <summary>
        /// Redeems an authorization code. Returns false when the provider refuses it.
        /// </summary>
        public Task<bool> ValidateCode(string code)
        {
            var grant = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("grant_type", "authorization_code"),
                new KeyValuePair<string, string>("code", code),
                new KeyValuePair<string, string>("redirect_uri", _redirectUri)
            };
            if (_codeVerifier != null)
            {
                grant.Add(new KeyValuePair<string, string>("code_verifier", _codeVerifier));
            }
            return RequestTokens(grant);
        }

        /// <summary>
        /// Builds the end-session URL that returns to the logout redirect with the given state.
        /// </summary>
        public async Task<string> GetOAuthLogoutRedirect(string state)
        {
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("client_id", ClientId),
                new KeyValuePair<string, string>("post_logout_redirect_uri", _logoutRedirectUri ?? _redirectUri),
                new KeyValuePair<string, string>("state", state)
            };
            var endpoint = await EndpointProvider.RetrieveEndSessionEndpoint().ConfigureAwait(false);
            return AppendQuery(endpoint, parameters);
        }

        private static string CodeChallenge(string codeVerifier)
        {
            using (var sha256 = SHA256.Create())
            {
                return Base64UrlEncoder.Encode(sha256.ComputeHash(Encoding.ASCII.GetBytes(codeVerifier)));
            }
        }

        private static string AppendQuery(Uri endpoint, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            var query = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
            var url = endpoint.AbsoluteUri;
            return url + (string.IsNullOrEmpty(endpoint.Query) ? "?" : "&") + query;
        }
    }
}
