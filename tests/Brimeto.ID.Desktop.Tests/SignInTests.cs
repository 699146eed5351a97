/*
 * Runs the desktop sign-in flow end to end against an OpenID provider that each test starts on a
 * free loopback port, with a scripted browser and in-memory token storage in place of the real
 * ones. Each test builds its authenticators through CreateAuthenticator, which starts a fresh
 * localhost listener and points discovery at the provider's well-known configuration. The scripted
 * browser records every URL it is asked to open and requests it in the background, so the
 * provider's redirect reaches the listener without a user. Sharing one MemoryStorage between two
 * authenticators is how the tests check cached sign-in and sign-out. Every provider and
 * authenticator created is tracked in the two lists so DisposeAsync can release them after the
 * test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Brimeto.ID;
using Brimeto.ID.Desktop;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Brimeto.ID.Desktop.Tests
{
    public class SignInTests : IAsyncLifetime
    {
        /// <summary>
        /// Must be accepted by the provider for sign-in to succeed; the denial test starts a
        /// provider configured with a different, random client id instead.
        /// </summary>
        private const string ClientId = "11111111-2222-3333-4444-555555555555";
        /// <summary>
        /// Filled by StartProvider and drained by DisposeAsync; xUnit makes a new instance per
        /// test, so these lists hold one test's objects only.
        /// </summary>
        private readonly List<WebApplication> _providers = new List<WebApplication>();
        private readonly List<LocalhostAuthenticator> _authenticators = new List<LocalhostAuthenticator>();

        [Fact]
        public async Task Login_ThroughTheBrowser_SignsInWithTokenAndUser()
        {
            var provider = await StartProvider();
            var browser = new FollowingBrowser();
            var authenticator = CreateAuthenticator(provider, browser, new MemoryStorage());

            Assert.True(await authenticator.Login());

            Assert.True(authenticator.IsLoggedIn);
            Assert.Single(browser.Launched);
            // Checks that the launched authorization URL asks for PKCE with the S256 method.
            Assert.Contains("code_challenge_method=S256", browser.Launched[0].Query);
            var user = await authenticator.GetUserInfo();
            Assert.Equal("user@example.com", user.Email);
            Assert.True(user.EmailVerified);
            Assert.Equal("Test", user.GivenName);
            // The bearer client sends the signed-in user's token, which the provider accepts.
            var clientProvider = new BearerTokenHttpClientProvider(authenticator.TokenProvider, provider);
            using (var client = await clientProvider.RetrieveClient())
            {
                Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("userinfo")).StatusCode);
            }
        }

        [Fact]
        public async Task LoadCachedLogin_WithStoredTokens_SignsInWithoutTheBrowser()
        {
            var provider = await StartProvider();
            var storage = new MemoryStorage();
            var first = CreateAuthenticator(provider, new FollowingBrowser(), storage);
            await first.Login();
            // The token from the browser sign-in, compared below with what the second
            // authenticator loads from the shared storage.
            var token = await first.TokenProvider.RetrieveToken();
            var browser = new FollowingBrowser();

            var second = CreateAuthenticator(provider, browser, storage);

            // The second authenticator reads the first one's stored tokens, so the browser is
            // never launched.
            Assert.True(await second.LoadCachedLogin());
            Assert.Equal(token, await second.TokenProvider.RetrieveToken());
            Assert.Empty(browser.Launched);
        }

        [Fact]
        public async Task RetrieveToken_AfterExpiry_RefreshesTheToken()
        {
            // The access token lifetime is set short enough that the 1500 ms wait below outlasts
            // it, so the second retrieval has to refresh.
            var provider = await StartProvider("--Provider:AccessTokenLifetime=1");
            var authenticator = CreateAuthenticator(provider, new FollowingBrowser(), new MemoryStorage());
            await authenticator.Login();
            var refreshed = 0;
            authenticator.OnTokenRefreshed += (sender, args) => refreshed++;
            var first = await authenticator.TokenProvider.RetrieveTokenAsync();

            await Task.Delay(1500);
            var second = await authenticator.TokenProvider.RetrieveTokenAsync();

            // Exactly one refresh event: the first retrieval still used the token from sign-in,
            // and only the second, after expiry, refreshed.
            Assert.Equal(1, refreshed);
            Assert.NotEqual(first.Token, second.Token);
            Assert.True(second.ExpiresOn > DateTimeOffset.UtcNow);
            Assert.True(authenticator.IsLoggedIn);
        }

        [Fact]
        public async Task Logout_RevokesTheRefreshTokenAndForgetsTheSession()
        {
            var provider = await StartProvider();
            var storage = new MemoryStorage();
            var authenticator = CreateAuthenticator(provider, new FollowingBrowser(), storage);
            await authenticator.Login();
            // Reads the refresh token straight from storage under the client-id-prefixed key, so
            // it can be replayed against the provider after logout.
            var refreshToken = storage.Items[ClientId + ".refresh_token"];

            Assert.True(await authenticator.Logout());

            Assert.False(authenticator.IsLoggedIn);
            // Logout has to remove every stored item, not just the tokens the test looks at.
            Assert.Empty(storage.Items);
            using (var client = new HttpClient())
            {
                var refresh = await client.PostAsync(new Uri(provider, "token"), new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["grant_type"] = "refresh_token", ["refresh_token"] = refreshToken, ["client_id"] = ClientId
                }));
                // Replaying the revoked refresh token at the token endpoint is refused with 400,
                // which shows the provider forgot it.
                Assert.Equal(HttpStatusCode.BadRequest, refresh.StatusCode);
            }
            Assert.False(await CreateAuthenticator(provider, new FollowingBrowser(), storage).LoadCachedLogin());
        }

        [Fact]
        public async Task Login_DeniedByTheProvider_LeavesTheUserSignedOut()
        {
            // A fresh GUID as the only allowed client id means the test's ClientId is rejected.
            var provider = await StartProvider("--Provider:ClientIds=" + Guid.NewGuid());
            var authenticator = CreateAuthenticator(provider, new FollowingBrowser(), new MemoryStorage());

            Assert.False(await authenticator.Login());

            Assert.False(authenticator.IsLoggedIn);
            // After a failed sign-in both the token provider and the user-info call raise
            // AuthenticationException instead of returning empty values.
            await Assert.ThrowsAsync<AuthenticationException>(async () => await authenticator.TokenProvider.RetrieveTokenAsync());
            await Assert.ThrowsAsync<AuthenticationException>(() => authenticator.GetUserInfo());
        }

        private async Task<Uri> StartProvider(params string[] settings)
        {
            // Port 0 makes the server bind any free port; app.Urls after StartAsync reports the
            // one actually chosen.
            var app = OpenIdProvider.OpenIdProviderServer.Build(new[] { "--urls=http://127.0.0.1:0" }.Concat(settings).ToArray());
            _providers.Add(app);
            await app.StartAsync();
            return new Uri(app.Urls.First() + "/");
        }

        private LocalhostAuthenticator CreateAuthenticator(Uri provider, IBrowser browser, IPersistantStorage storage)
        {
            var listener = new LocalhostListener();
            // Each authenticator gets its own listener, and the test fails at once if it cannot
            // start.
            Assert.True(listener.Start());
            var endpoints = new OpenIdEndpointProvider(new Uri(provider, ".well-known/openid-configuration"));
            var authenticator = new LocalhostAuthenticator(endpoints, ClientId, new[] { "SeuratAPI" }, listener, persistantStorage: storage, browser: browser);
            _authenticators.Add(authenticator);
            return authenticator;
        }

        public Task InitializeAsync() => Task.CompletedTask;

        public async Task DisposeAsync()
        {
            // Authenticators are disposed before the providers are stopped; the providers are
            // awaited one at a time.
            _authenticators.ForEach(a => a.Dispose());
            foreach (var app in _providers)
            {
                await app.DisposeAsync();
            }
        }

        /// <summary>
        /// Plays the user's browser: opens the URL and follows the provider's redirect back to
        /// the listener.
        /// </summary>
        private sealed class FollowingBrowser : IBrowser
        {
            public List<Uri> Launched { get; } = new List<Uri>();

            public void Launch(Uri url, BrowserPreferences preferences)
            {
                Launched.Add(url);
                // Fire-and-forget: Launch returns before the request finishes, and HttpClient
                // follows redirects by default, so the provider's redirect to the listener is
                // followed without waiting here.
                Task.Run(async () =>
                {
                    using (var client = new HttpClient())
                    {
                        await client.GetAsync(url);
                    }
                });
            }
        }

        private sealed class MemoryStorage : IPersistantStorage
        {
            public Dictionary<string, string> Items { get; } = new Dictionary<string, string>();

            public void SetItem(string key, string value) => Items[key] = value;

            /// <summary>
            /// A missing key yields null instead of throwing.
            /// </summary>
            public string GetItem(string key) => Items.TryGetValue(key, out var value) ? value : null;

            /// <summary>
            /// Dictionary.Remove on a missing key returns false and does not throw.
            /// </summary>
            public void RemoveItem(string key) => Items.Remove(key);
        }
    }
}
