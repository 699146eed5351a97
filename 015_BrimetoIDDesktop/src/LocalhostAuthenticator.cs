/*
 * Signs a desktop user in with the authorization-code flow. A lazily started loopback listener
 * serves as the redirect URI of a lazily built token provider. Login sets a fresh PKCE verifier
 * and a random state on that provider, opens the browser at the authorize URL, and waits for the
 * listener's one-shot callback to check the state and redeem the code. With persistent storage, a
 * cached or renewable token can restore the session without the browser. Logout revokes the
 * refresh token and drops the provider. The With* settings must be applied before the first use of
 * the provider, because the listener and provider are each built only once from the values current
 * at that time.
 */
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using TCPAnalyticsSDK;
using TCPAnalyticsSDK.src.model;

namespace Brimeto.ID.Desktop
{
    /// <summary>
    /// Provides an authenticator for desktop applications using OAuth 2.0 Authorization Code
    /// Grant flow over HTTP with localhost using the system's default browser for login and
    /// listener to intercept the redirection.
    /// </summary>
    public class LocalhostAuthenticator : IAuthenticator, IDisposable
    {
        /// <summary>
        /// Shared by every analytics event this instance sends; it is filled once in the
        /// constructor.
        /// </summary>
        private readonly GAParameters _gaParameters = new GAParameters();
        private const string StateKey = "state";
        private readonly IEndpointProvider _endpointProvider;
        private readonly string _consumerKey;
        private readonly string[] _scopes;
        /// <summary>
        /// Created and started by the _tokenProvider getter unless the internal constructor
        /// supplies one. Once set, it is kept for the life of the instance, including across
        /// logout.
        /// </summary>
        private IListener _listener;
        private readonly IBrowser _browser;
        /// <summary>
        /// Zero (LocalhostListener.ANY_PORT) lets the listener pick the first free port in the
        /// dynamic range.
        /// </summary>
        private int _port;
        /// <summary>
        /// Kept across attempts until a login or logout callback completes. A login that timed out
        /// therefore reuses the same state on its next try.
        /// </summary>
        private string _state;
        private bool IsPersistentStorageAvailable => _persistentStorage != null;
        private bool _disposed;
        /// <summary>
        /// Backing field for _tokenProvider. Logout sets it to null so the next access builds a new
        /// provider on the existing listener.
        /// </summary>
        private AuthorizationCodeGrantTokenProvider __tokenProvider;
        /// <summary>
        /// Built alongside the token provider and used by GetUserInfo only when offline access is
        /// off.
        /// </summary>
        private IClaimsetProvider _claimsetProvider;
        private BrowserPreferences _browserPreferences;
        private IPersistantStorage _persistentStorage;
        /// <summary>
        /// Besides requesting offline access from the provider, this switches GetUserInfo to
        /// decoding the ID token payload itself.
        /// </summary>
        private bool allowOfflineAccess;
        private bool _isLoggedIn = false;
        private string _address = LocalhostListener.LOOPBACK_ADDRESS;

        /// <summary>
        /// Instantiate a desktop OAuth2 authorization code grant authenticator.
        /// </summary>
        /// <param name="endpointProvider">The endpoint descriptor including discovery URL and open ID issuer.</param>
        /// <param name="consumerKey">The consumer key.</param>
        /// <param name="scopes">The requested scopes.</param>
        /// <param name="productName">The name of the product.</param>
        public LocalhostAuthenticator(IEndpointProvider endpointProvider, string consumerKey, string[] scopes, string productName = null)
        {
            _endpointProvider = endpointProvider;
            _consumerKey = consumerKey;
            _scopes = scopes;
            // Must run after _consumerKey is assigned, because the analytics parameters copy it as
            // the application id.
            InitializeGAParameters(productName);
            _browser = new Browser();
        }

        /// <summary>
        /// Initializes the Google Analytics parameters.
        /// </summary>
        /// <param name="productName">The name of the product.</param>
        private void InitializeGAParameters(string productName)
        {
            _gaParameters.ProductName = productName;
            // Name and version come from the assembly that defines the runtime type of this
            // instance.
            _gaParameters.ClientName = GetType().Assembly.GetName().Name;
            _gaParameters.ClientVersion = GetType().Assembly.GetName().Version.ToString();
            _gaParameters.ApplicationId = _consumerKey;
            TCPAnalytics.SendInitEvent(GetType().Name, _gaParameters);
        }

        /// <summary>
        /// Sets the address the listener will use as loopback address for redirect.
        /// </summary>
        /// <param name="address">
        /// One of the interfaces supported by HttpListener. This can be an IP
        /// address, hostname or wildcard character.
        /// </param>
        /// <returns>
        /// The instance of <see cref="LocalhostAuthenticator"/> to support method chaining.
        /// </returns>
        public LocalhostAuthenticator WithLoopbackAddress(string address)
        {
            // Only read when the listener is created, so calls after the first login, token or
            // user-info request have no effect.
            _address = address;
            return this;
        }

        /// <summary>
        /// Sets the port the listener will use as loopback port for redirect.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <returns>
        /// The instance of <see cref="LocalhostAuthenticator"/> to support method chaining.
        /// </returns>
        public LocalhostAuthenticator WithFixedPort(int port)
        {
            // A fixed port that cannot be bound makes _tokenProvider null, and Login and
            // LoadCachedLogin then throw InvalidOperationException.
            _port = port;
            return this;
        }

        /// <summary>
        /// Sets the preferences for the browser launch.
        /// </summary>
        /// <param name="preferences">The preferences for the browser launch.</param>
        /// <returns>
        /// The instance of <see cref="LocalhostAuthenticator"/> to support method chaining.
        /// </returns>
        public LocalhostAuthenticator WithBrowserPreferences(BrowserPreferences preferences)
        {
            _browserPreferences = preferences;
            return this;
        }

        /// <summary>
        /// Sets the storage provider for token persistence. This is optional but enables caching
        /// of the token between when the application restarts and enables silent renewal of tokens.
        /// </summary>
        /// <param name="persistentStorage">The persistent storage provider.</param>
        /// <returns>The instance of <see cref="LocalhostAuthenticator"/> to support method chaining.</returns>
        public LocalhostAuthenticator WithPersistentStorage(IPersistantStorage persistentStorage)
        {
            // Applied to the token provider only when that provider is built.
            // IsPersistentStorageAvailable, however, sees the new value immediately.
            _persistentStorage = persistentStorage;
            return this;
        }

        /// <summary>
        /// Sets the flag to indicate that offline access is allowed in addition to the normal
        /// scopes. This will enable obtaining a refresh token that is able to refresh tokens
        /// for extended periods where the user is not actively involved in a session. Requires
        /// storage provider to be set to preserve the refresh token between application launches.
        /// </summary>
        /// <returns>The instance of <see cref="LocalhostAuthenticator"/> to support method chaining.</returns>
        public LocalhostAuthenticator WithOfflineAccess()
        {
            allowOfflineAccess = true;
            return this;
        }

        /// <summary>
        /// Restores a cached login for GetUserInfo and the token wrapper when the user is not yet
        /// marked as logged in and storage exists. Any failure is reported to analytics and treated
        /// as logged out instead of being thrown.
        /// </summary>
        private async Task EnsureLoginStateAsync()
        {
            if (_isLoggedIn || !IsPersistentStorageAvailable)
            {
                return;
            }

            try
            {
                // Reading _tokenProvider may start the listener. A null result means no port could
                // be bound.
                if (_tokenProvider != null)
                {
                    _isLoggedIn = await LoadCachedLogin();
                }
                else
                {
                    _isLoggedIn = false;
                }
            }
            catch (Exception ex)
            {
                var ep = new ExceptionParameters(_gaParameters)
                {
                    ExceptionMessage = ex.Message
                };
                TCPAnalytics.SendExceptionEvent(nameof(EnsureLoginStateAsync), ep);
                _isLoggedIn = false;
            }
        }

        /// <summary>
        /// Indicates whether the user is currently authenticated. To verify whether there is a
        /// cached login, set <see cref="ITokenProvider.RetrieveToken" />. This will attempt to 
        /// retrieve a cached valid (or renewable) token and automatically set the correct authentication state.
        /// </summary>
        /// <value><c>true</c> if this instance is logged in; otherwise, <c>false</c>.</value>
        public bool IsLoggedIn
        {
            get => _isLoggedIn;
            internal set => _isLoggedIn = value;
        }

        /// <summary>
        /// Loads a cached login where valid or renewable tokens are available in persistent storage.
        /// </summary>
        /// <returns>Returns <c>true</c> if there was a valid or renewable cached token. Otherwise, <c>false</c>.</returns>
        public async Task<bool> LoadCachedLogin()
        {
            TCPAnalytics.SendMethodEvent(nameof(LoadCachedLogin), _gaParameters);

            if (IsLoggedIn)
            {
                return true;
            }

            if (_tokenProvider == null)
            {
                throw new InvalidOperationException("Unable to start the listener");
            }

            // The provider reads the stored token and renews it if needed. Any non-empty token
            // counts as a logged-in session.
            var token = await ((RefreshableTokenProvider<AuthorizationCodeGrantTokenProvider>)_tokenProvider).RetrieveToken();

            _isLoggedIn = !string.IsNullOrEmpty(token);

            return IsLoggedIn;
        }

        /// <summary>
        /// Obtains or renews the login status of the user. This is used to authenticate a user with the identity service
        /// to authorize access to resources within the provided scopes.
        /// </summary>
        /// <param name="silent">Determines if interactive user login should be suppressed. If <c>false</c>, a new
        /// browser page will be opened to allow the use to login. However, if an active session exists, the user may not be
        /// able to interact with the login page and will be redirected again with the challenge. If <c>true</c>, the system
        /// will simply attempt to renew the login session based on an active session cookie, but render a timeout exception
        /// if the user may not login without interaction.</param>
        /// <param name="timeoutInMs">The maximum allowed time (in milliseconds) for user interaction to complete. The default is
        /// three minutes. If the timeout expires before user interaction is complete, an exception is thrown.</param>
        /// <param name="cancellationToken">The cancellation token. If the token is cancelled the browser URL will still launch, but it will not be intercepted by this control so it will appear that login failed.</param>
        /// <returns>Returns a <see cref="Task"/> that represents the asynchronous operation. The task result will be <c>true</c> if the login is successful. Otherwise, <c>false</c>.</returns>
        public async Task<bool> Login(bool silent = false, int timeoutInMs = 180000, CancellationToken cancellationToken = default)
        {
            TCPAnalytics.SendMethodEvent(nameof(Login), _gaParameters);
            if (IsLoggedIn)
            {
                return true;
            }

            // Null here means the listener failed to bind its port.
            if (_tokenProvider == null)
            {
                throw new InvalidOperationException("Unable to start the listener");
            }

            // The cached login is tried first. Its errors are only reported, and the flow falls
            // through to the interactive browser login.
            if (_persistentStorage != null)
            {
                try
                {
                    if (await LoadCachedLogin())
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    var ep = new ExceptionParameters(_gaParameters)
                    {
                        ExceptionMessage = ex.Message
                    };
                    TCPAnalytics.SendExceptionEvent(nameof(Login), ep);
                }

            }

            // A new verifier is generated for every attempt. It is set on the provider before the
            // authorize URL is built, so the code redeemed in ValidateCode pairs with the
            // challenge in that URL.
            var proofKeyForCodeExchange = RefreshableTokenProvider<AuthorizationCodeGrantTokenProvider>.GenerateCodeVerifier();

            _tokenProvider.WithProofKeyForCodeExchange(proofKeyForCodeExchange);

            if (_state == null)
            {
                _state = Guid.NewGuid().ToString();
            }

            var completionSource = new TaskCompletionSource<bool>();

            // Cancellation completes the source as canceled. Awaiting it below then throws
            // TaskCanceledException out of Login.
            cancellationToken.Register(() =>
            {
                completionSource.TrySetCanceled();
            }, true);

            // Passes !silent along with the state, so the provider builds the URL for either the
            // interactive or the silent mode.
            var authorizeUrl = new Uri(await _tokenProvider.GetOAuthRedirect(_state, !silent), UriKind.Absolute);

            // Replacing the listener's callback first invokes any previous one with (false, null).
            // Here that yields false through short-circuiting, because success is false before
            // queryString is read.
            await _listener.SetCallbackFunction(async (success, queryString) =>
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    if (silent)
                    {
                        // In silent mode, an error parameter from the identity service faults the
                        // wait with its error_description.
                        if (queryString != null && queryString.AllKeys.Contains("error"))
                        {
                            completionSource.SetException(new InvalidOperationException(queryString["error_description"]));
                            return;
                        }
                    }

                    // Succeeds only when all hold in order: the request succeeded, the state
                    // matches _state, a code is present, and ValidateCode redeems it. For example,
                    // ?code=abc&state=X with _state X goes on to the code exchange.
                    completionSource.SetResult(success && queryString.AllKeys.Contains(StateKey) && queryString[StateKey].Equals(_state) && queryString.AllKeys.Contains("code") && await _tokenProvider.ValidateCode(queryString["code"]));
                }
            });

            // The browser is launched only after the callback is registered, so a fast redirect is
            // not missed.
            _browser.Launch(authorizeUrl, _browserPreferences);

            // The delay is not canceled when the callback wins. On timeout, _state and the pending
            // callback stay in place until the next attempt replaces them.
            var result = await Task.WhenAny(completionSource.Task, Task.Delay(timeoutInMs));

            if (result == completionSource.Task)
            {
                // The state is cleared before awaiting, so it is reset even when the awaited task
                // throws.
                _state = null;
                _isLoggedIn = await completionSource.Task;
            }
            else
            {
                throw new TimeoutException("The operation has timed out.");
            }

            return IsLoggedIn;
        }

        /// <summary>
        /// Logs out the user.
        /// </summary>
        /// <param name="singleSignOut">Execute a single sign out to clear the session on the identity server. Otherwise, just log out on the client.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Returns a <see cref="Task"/> that represents the asynchronous operation. The task result will be <c>true</c> if the logout is successful. Otherwise, <c>false</c>.</returns>
        public async Task<bool> Logout(bool singleSignOut = false, CancellationToken cancellationToken = default)
        {
            TCPAnalytics.SendMethodEvent(nameof(Logout), _gaParameters);

            // Logging out when not logged in is a successful no-op and sends no revocation.
            if (!IsLoggedIn)
            {
                return true;
            }

            // Revocation and the logout URL both need the current provider, so they must happen
            // before it is dropped below.
            await ((RefreshableTokenProvider<AuthorizationCodeGrantTokenProvider>)_tokenProvider).RevokeRefreshToken();

            if (_state == null)
            {
                _state = Guid.NewGuid().ToString();
            }

            var logoutUrl = new Uri(await _tokenProvider.GetOAuthLogoutRedirect(_state), UriKind.Absolute);

            // Local logout happens here for both modes. The listener is kept, and the next access
            // builds a new token provider.
            _isLoggedIn = false;
            __tokenProvider = null;
            var isSuccessful = true;

            if (singleSignOut)
            {
                // The wait has no timeout. It ends when the logout redirect arrives, or when
                // cancellation throws TaskCanceledException.
                var logoutCompletionSource = new TaskCompletionSource<bool>();

                cancellationToken.Register(() =>
                {
                    logoutCompletionSource.TrySetCanceled();
                }, true);

                await _listener.SetCallbackFunction((success, queryString) =>
                {
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        // A logout redirect must carry the matching state and must not carry a
                        // code, which would mark a login redirect.
                        logoutCompletionSource.SetResult(success && queryString.AllKeys.Contains(StateKey) && queryString[StateKey].Equals(_state) && !queryString.AllKeys.Contains("code"));
                    }

                    // The state is cleared on every callback, including the (false, null) call
                    // made when the callback is replaced.
                    _state = null;
                    return Task.CompletedTask;
                });

                _browser.Launch(logoutUrl, _browserPreferences);

                isSuccessful = await logoutCompletionSource.Task;
            }

            return isSuccessful;
        }

        /// <summary>
        /// Gets the user information of the logged in user.
        /// </summary>
        /// <returns>Returns a <see cref="Task{UserInfo}"/> that represents the asynchronous operation. The task result will be the logged in <see cref="UserInfo"/>.</returns>
        public async Task<UserInfo> GetUserInfo()
        {
            TCPAnalytics.SendMethodEvent(nameof(GetUserInfo), _gaParameters);
            // A session stored from an earlier run can satisfy the login check without calling
            // Login.
            await EnsureLoginStateAsync();
            if (!IsLoggedIn)
            {
                throw new AuthenticationException("User authentication required: You must call Login() and authenticate successfully before retrieving user information.");
            }

            IDictionary<string, object> claimset = null;
            var idToken = await ((RefreshableTokenProvider<AuthorizationCodeGrantTokenProvider>)_tokenProvider).RetrieveIdToken();

            //If offline access is allowed we have no valid claimset, so we need to decode the id token
            if (!allowOfflineAccess)
            {
                claimset = await _claimsetProvider.RetrieveClaimset(idToken);
            }
            else
            {
                // A JWT such as "h.p.s" has exactly three dot-separated parts; the middle one is
                // base64url-encoded JSON.
                var jwtParts = idToken.Split('.');
                if (jwtParts.Length != 3)
                {
                    throw new ArgumentException("Invalid JWT token format.");
                }
                var payloadBytes = Base64UrlDecode(jwtParts[1]);
                claimset = JObject.Parse(Encoding.UTF8.GetString(payloadBytes, 0, payloadBytes.Length)).ToObject<Dictionary<string, object>>();
            }

            // Missing claims become null, and email_verified becomes false. The email_verified
            // claim must be a JSON boolean for the cast, and picture must be an absolute URI.
            var userInfo = new UserInfo
            {
                Id = claimset.TryGetValue("sub", out object sub) ? sub.ToString() : null,
                Email = claimset.TryGetValue("email", out object email) ? email.ToString() : null,
                EmailVerified = claimset.TryGetValue("email_verified", out object emailVerified) && (bool) emailVerified,
                GivenName = claimset.TryGetValue("given_name", out object givenName) ? givenName.ToString() : null,
                FamilyName = claimset.TryGetValue("family_name", out object familyName) ? familyName.ToString() : null,
                Picture = claimset.TryGetValue("picture", out object picture) ? new Uri(picture.ToString(), UriKind.Absolute) : null
            };

            return userInfo;
        }

        /// <summary>
        /// Gets the token provider for the authenticator.
        /// </summary>
        /// <value>The token provider for the authenticator.</value>
        public ITokenProvider TokenProvider => new TokenProviderWrapper(this, _tokenProvider);

        /// <summary>
        /// Exposes the internal provider directly. Reading it can start the listener just as
        /// _tokenProvider does.
        /// </summary>
        [Obsolete("Provided for backward compatibility")]
        public AuthorizationCodeGrantTokenProvider LegacyTokenProvider => _tokenProvider;

        /// <summary>
        /// Handlers attach to the provider instance current at subscription time. Logout replaces
        /// that instance.
        /// </summary>
        public event EventHandler<TokenRefreshedEventArgs> OnTokenRefreshed
        {
            add => _tokenProvider.TokenRefreshed += value;
            remove => _tokenProvider.TokenRefreshed -= value;
        }

        private AuthorizationCodeGrantTokenProvider _tokenProvider
        {
            get
            {
                if (_listener == null)
                {
                    _listener = new LocalhostListener(_address);
                    if (!_listener.Start(_port))
                    {
                        _listener = null;
                        return null;
                    }
                }
                if (__tokenProvider == null)
                {
                    __tokenProvider = new AuthorizationCodeGrantTokenProvider(_endpointProvider, _consumerKey, $"http://{_listener.Address}:{_listener.Port}/")
                        .WithScopes(_scopes)
                        .WithLogoutRedirect($"http://{_listener.Address}:{_listener.Port}/");
                    // Storage and offline access are fixed into the provider here, so later With*
                    // calls do not reach an existing provider.
                    if (_persistentStorage != null)
                    {
                        __tokenProvider = __tokenProvider.WithPersistentStorage(_persistentStorage);
                    }
                    if (allowOfflineAccess)
                    {
                        __tokenProvider = __tokenProvider.WithOfflineAccess();
                    }
                    var openIdKeySetProvider = new OpenIdKeySetProvider(_endpointProvider);
                    _claimsetProvider = new ValidatedClaimsetProvider(openIdKeySetProvider);
                }
                return __tokenProvider;
            }
        }

        private static byte[] Base64UrlDecode(string input)
        {
            return Base64UrlEncoder.DecodeBytes(input);
        }

        /// <summary>
        /// Only the listener is released. This stops the HTTP listener and drops any pending
        /// callback without invoking it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _listener?.Dispose();
            }

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gives callers an ITokenProvider that checks and updates the authenticator's login state.
        /// It holds the provider instance that was current when TokenProvider was read.
        /// </summary>
        private sealed class TokenProviderWrapper : ITokenProvider
        {
            private readonly LocalhostAuthenticator _authenticator;
            private readonly AuthorizationCodeGrantTokenProvider _tokenProvider;

            public TokenProviderWrapper(LocalhostAuthenticator authenticator, AuthorizationCodeGrantTokenProvider tokenProvider)
            {
                _authenticator = authenticator;
                _tokenProvider = tokenProvider;
            }
            public async Task<string> RetrieveToken()
            {
                var token = await RetrieveTokenAsync();
                return token.Token;
            }

            /// <summary>
            /// Ensures a cached or current login, then retrieves (and where needed renews) the
            /// access token. The authenticator is marked logged out if the result is empty. Errors
            /// are reported to analytics and rethrown unchanged.
            /// </summary>
            public async ValueTask<AccessToken> RetrieveTokenAsync(CancellationToken cancellationToken = default)
            {
                try
                {
                    await _authenticator.EnsureLoginStateAsync();
                    if (!_authenticator.IsLoggedIn)
                    {
                        throw new AuthenticationException("User authentication required: You must call Login() and authenticate successfully before retrieving auth token.");
                    }

                    var token = await ((RefreshableTokenProvider<AuthorizationCodeGrantTokenProvider>)_tokenProvider).RetrieveTokenAsync(cancellationToken);

                    _authenticator._isLoggedIn = !string.IsNullOrEmpty(token.Token);

                    return token;
                }
                catch (Exception ex)
                {
                    var ep = new ExceptionParameters(_authenticator._gaParameters)
                    {
                        ExceptionMessage = ex.Message
                    };
                    TCPAnalytics.SendExceptionEvent(nameof(RetrieveTokenAsync), ep);
                    throw;
                }
            }
        }

        /// <summary>
        /// Chains the public constructor, which sends the init event and creates the default
        /// browser. It then replaces the listener, browser, state and claimset provider with the
        /// supplied ones.
        /// </summary>
        internal LocalhostAuthenticator(IEndpointProvider endpointProvider, string clientId, string[] scopes, IListener listener, HttpMessageHandler httpMessageHandler = null, IPersistantStorage persistantStorage = null, IBrowser browser = null, string state = null, IClaimsetProvider claimsetProvider = null, DateTime tokenExpiry = default(DateTime)) : this(endpointProvider, clientId, scopes)
        {
            WithPersistentStorage(persistantStorage);
            _listener = listener;

            if (httpMessageHandler != null)
            {
                // With a message handler, a provider preloaded with tokens and the given expiry is
                // built up front, so the lazy getter never rebuilds it or overwrites the supplied
                // claimset provider.
                __tokenProvider = (AuthorizationCodeGrantTokenProvider) new AuthorizationCodeGrantTokenProvider(endpointProvider, clientId, "", $"http://{_listener.Address}:{_listener.Port}/", httpMessageHandler)
                    .WithScopes(scopes)
                    .WithLogoutRedirect($"http://{_listener.Address}:{_listener.Port}/")
                    .WithRefreshToken("refresh_token")
                    .WithIdToken("id_token")
                    .WithAccessToken("access_token", tokenExpiry);
            }
            _browser = browser;
            _state = state;
            _claimsetProvider = claimsetProvider;
        }
    }
}
