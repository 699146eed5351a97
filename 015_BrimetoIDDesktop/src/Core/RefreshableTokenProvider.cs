/*
 * Identity core (Brimeto.ID): holds the access, refresh and ID tokens of one client, renews the
 * access token with the refresh token once it has expired, and revokes the refresh token. With
 * persistent storage the tokens are written there on every change and read from it on first use,
 * so a later run can resume the session. A refresh the provider refuses ends the session: the
 * tokens are dropped and an empty token is returned.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;

namespace Brimeto.ID
{
    public abstract class RefreshableTokenProvider<T> : ITokenProvider where T : RefreshableTokenProvider<T>
    {
        private const string AccessTokenKey = "access_token";
        private const string ExpiresOnKey = "expires_on";
        private const string RefreshTokenKey = "refresh_token";
        private const string IdTokenKey = "id_token";

        protected readonly IEndpointProvider EndpointProvider;
        protected readonly string ClientId;
        protected readonly string ClientSecret;
        private readonly HttpMessageHandler _httpMessageHandler;

        private IPersistantStorage _persistentStorage;
        private bool _isStorageRead;
        private string _accessToken;
        private DateTimeOffset _expiresOn;
        private string _refreshToken;
        private string _idToken;

        protected RefreshableTokenProvider(IEndpointProvider endpointProvider, string clientId, string clientSecret, HttpMessageHandler httpMessageHandler)
        {
            EndpointProvider = endpointProvider ?? throw new ArgumentNullException(nameof(endpointProvider));
            ClientId = clientId;
            ClientSecret = clientSecret;
            _httpMessageHandler = httpMessageHandler;
        }

        public event EventHandler<TokenRefreshedEventArgs> TokenRefreshed;

        /// <summary>
        /// Creates a PKCE code verifier: 32 random bytes, base64url-encoded (43 characters).
        /// </summary>
        public static string GenerateCodeVerifier()
        {
            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return Base64UrlEncoder.Encode(bytes);
        }

        public T WithPersistentStorage(IPersistantStorage persistentStorage)
        {
            _persistentStorage = persistentStorage;
            _isStorageRead = false;
            return (T)this;
        }

        public T WithRefreshToken(string refreshToken)
        {
            _refreshToken = refreshToken;
            return (T)this;
        }

        public T WithIdToken(string idToken)
        {
            _idToken = idToken;
            return (T)this;
        }

        public T WithAccessToken(string accessToken, DateTime expiresOn)
        {
            _accessToken = accessToken;
            _expiresOn = new DateTimeOffset(expiresOn.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(expiresOn, DateTimeKind.Utc) : expiresOn);
            return (T)this;
        }

        public async Task<string> RetrieveToken()
        {
            var token = await RetrieveTokenAsync().ConfigureAwait(false);
            return token.Token;
        }

        /// <summary>
        /// Returns the access token while it is valid, otherwise renews it with the refresh token.
        /// Without a token that is valid or renewable, the result holds an empty token.
        /// </summary>
        public async ValueTask<AccessToken> RetrieveTokenAsync(CancellationToken cancellationToken = default)
        {
            ReadStorage();

            if (!string.IsNullOrEmpty(_accessToken) && _expiresOn > DateTimeOffset.UtcNow)
            {
                return new AccessToken(_accessToken, _expiresOn);
            }

            if (!string.IsNullOrEmpty(_refreshToken) && await Refresh(cancellationToken).ConfigureAwait(false))
            {
                return new AccessToken(_accessToken, _expiresOn);
            }

            return new AccessToken(string.Empty, DateTimeOffset.MinValue);
        }

        /// <summary>
        /// Returns the ID token that belongs to the current (renewed where needed) access token.
        /// </summary>
        public async Task<string> RetrieveIdToken()
        {
            await RetrieveTokenAsync().ConfigureAwait(false);
            return _idToken;
        }

        /// <summary>
        /// Revokes the refresh token at the provider and forgets all tokens, also in storage.
        /// </summary>
        public async Task RevokeRefreshToken()
        {
            ReadStorage();
            try
            {
                if (!string.IsNullOrEmpty(_refreshToken))
                {
                    var form = ClientParameters();
                    form.Add(new KeyValuePair<string, string>("token", _refreshToken));
                    form.Add(new KeyValuePair<string, string>("token_type_hint", "refresh_token"));
                    var endpoint = await EndpointProvider.RetrieveTokenRevocationEndpoint().ConfigureAwait(false);
                    using (var client = CreateHttpClient())
                    using (var response = await client.PostAsync(endpoint, new FormUrlEncodedContent(form)).ConfigureAwait(false))
                    {
                    }
                }
            }
            finally
            {
                ClearTokens();
            }
        }

        /// <summary>
        /// Posts a grant to the token endpoint and takes over the tokens it returns. Returns false
        /// when the provider refuses the grant.
        /// </summary>
        protected async Task<bool> RequestTokens(List<KeyValuePair<string, string>> grant, CancellationToken cancellationToken = default)
        {
            var form = ClientParameters();
            form.AddRange(grant);
            var endpoint = await EndpointProvider.RetrieveTokenEndpoint().ConfigureAwait(false);
            using (var client = CreateHttpClient())
            using (var response = await client.PostAsync(endpoint, new FormUrlEncodedContent(form), cancellationToken).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }

                var tokens = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                _accessToken = (string)tokens["access_token"];
                _expiresOn = DateTimeOffset.UtcNow.AddSeconds((double?)tokens["expires_in"] ?? 0);
                // A provider that does not rotate refresh tokens leaves them out of a refresh
                // answer; the ID token likewise.
                _refreshToken = (string)tokens["refresh_token"] ?? _refreshToken;
                _idToken = (string)tokens["id_token"] ?? _idToken;
                WriteStorage();
                return !string.IsNullOrEmpty(_accessToken);
            }
        }

        protected HttpClient CreateHttpClient()
        {
            return _httpMessageHandler == null ? new HttpClient() : new HttpClient(_httpMessageHandler, false);
        }

        private async Task<bool> Refresh(CancellationToken cancellationToken)
        {
            var grant = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("grant_type", "refresh_token"),
                new KeyValuePair<string, string>("refresh_token", _refreshToken)
            };

            if (!await RequestTokens(grant, cancellationToken).ConfigureAwait(false))
            {
                ClearTokens();
                return false;
            }

            TokenRefreshed?.Invoke(this, new TokenRefreshedEventArgs());
            return true;
        }

        private List<KeyValuePair<string, string>> ClientParameters()
        {
            var form = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("client_id", ClientId)
            };
            if (!string.IsNullOrEmpty(ClientSecret))
            {
                form.Add(new KeyValuePair<string, string>("client_secret", ClientSecret));
            }
            return form;
        }

        private void ClearTokens()
        {
            _accessToken = null;
            _expiresOn = DateTimeOffset.MinValue;
            _refreshToken = null;
            _idToken = null;
            if (_persistentStorage != null)
            {
                _persistentStorage.RemoveItem(StorageKey(AccessTokenKey));
                _persistentStorage.RemoveItem(StorageKey(ExpiresOnKey));
                _persistentStorage.RemoveItem(StorageKey(RefreshTokenKey));
                _persistentStorage.RemoveItem(StorageKey(IdTokenKey));
            }
        }

        /// <summary>
        /// Reads the stored tokens once, unless this provider already holds tokens of its own.
        /// </summary>
        private void ReadStorage()
        {
            if (_persistentStorage == null || _isStorageRead)
            {
                return;
            }
            _isStorageRead = true;
            if (!string.IsNullOrEmpty(_accessToken) || !string.IsNullOrEmpty(_refreshToken))
            {
                return;
            }

            _accessToken = _persistentStorage.GetItem(StorageKey(AccessTokenKey));
            _refreshToken = _persistentStorage.GetItem(StorageKey(RefreshTokenKey));
            _idToken = _persistentStorage.GetItem(StorageKey(IdTokenKey));
            _expiresOn = long.TryParse(_persistentStorage.GetItem(StorageKey(ExpiresOnKey)), out var seconds)
                ? DateTimeOffset.FromUnixTimeSeconds(seconds)
                : DateTimeOffset.MinValue;
        }

        private void WriteStorage()
        {
            if (_persistentStorage == null)
            {
                return;
            }
            _persistentStorage.SetItem(StorageKey(AccessTokenKey), _accessToken);
            _persistentStorage.SetItem(StorageKey(ExpiresOnKey), _expiresOn.ToUnixTimeSeconds().ToString());
            _persistentStorage.SetItem(StorageKey(RefreshTokenKey), _refreshToken);
            _persistentStorage.SetItem(StorageKey(IdTokenKey), _idToken);
            _isStorageRead = true;
        }

        /// <summary>
        /// Tokens are kept per client id, so applications sharing one store do not mix them.
        /// </summary>
        private string StorageKey(string name) => $"{ClientId}.{name}";
    }
}
