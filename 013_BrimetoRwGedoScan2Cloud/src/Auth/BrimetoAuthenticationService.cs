/*
 * Wraps one LocalhostAuthenticator, built from the settings, that signs in through the browser and
 * persists tokens in CustomStorage. EnsureInitializedAsync restores any cached login once; a
 * semaphore makes concurrent first callers wait until that single attempt finishes.
 * Initialization, login and logout raise IsLoggedInChanged, and the authenticator's own token
 * refreshes are re-raised as TokenRefreshed. IsLoggedIn, user info and tokens all come straight
 * from the authenticator.
 */
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;
using Brimeto.ID;
using Brimeto.ID.Desktop;

namespace Brimeto.Rw.GedoScan2.Cloud.Auth;

[SupportedOSPlatform("windows")]
public sealed class BrimetoAuthenticationService : IBrimetoAuthenticationService, IDisposable
{
    private readonly ILogger<BrimetoAuthenticationService> _logger;

    private bool _isInitialized = false;
    private LocalhostAuthenticator Authenticator { get; }
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    public BrimetoAuthenticationService(
        IBrimetoAuthenticationServiceSettings settings,
        ILogger<BrimetoAuthenticationService> logger
        )
    {
        ArgumentNullException.ThrowIfNull(settings);
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        Authenticator = CreateAuthenticator(settings);
        // The authenticator is passed on as sender, so TokenRefreshed handlers receive the
        // authenticator rather than this service.
        Authenticator.OnTokenRefreshed += (sender, args) => TokenRefreshed?.Invoke(sender, args);
    }

    public async Task EnsureInitializedAsync()
    {
        // Only one caller runs the body at a time, so later callers wait and then see the flag
        // already set.
        await _semaphore.WaitAsync();
        try
        {
            if (_isInitialized)
            {
                // Already initialized
                return;
            }

            // The flag is set before loading, so a load that throws is never retried by later
            // calls.
            _isInitialized = true;
            _logger.LogInformation("Initializing...");

            var auth = Authenticator;

            // The state is compared before and after loading, so the event fires only when
            // restoring the cache changed it.
            var wasLoggedIn = auth.IsLoggedIn;
            await auth.LoadCachedLogin();

            if (wasLoggedIn != auth.IsLoggedIn)
            {
				IsLoggedInChanged?.Invoke(this, EventArgs.Empty);
			}
        }
        catch (Exception ex)
        {
            // Failures are only logged and the task completes normally, leaving IsLoggedIn as the
            // authenticator reports it.
            _logger.LogWarning("{message}", ex.Message);
        }
        finally
        {
            _semaphore.Release();
        }
    }

    public bool IsLoggedIn => Authenticator.IsLoggedIn;
    public event EventHandler<EventArgs>? IsLoggedInChanged;
    public event EventHandler<TokenRefreshedEventArgs>? TokenRefreshed;

    public async Task<bool> LoginAsync(CancellationToken ct)
    {
        // The browser round trip may take up to 180000 ms, which is three minutes.
        var result = await Authenticator.Login(
            silent: false, timeoutInMs: 180000, cancellationToken: ct)
            .ConfigureAwait(false);

        // Raised whether or not login succeeded. It is not raised if Login throws, for example on
        // cancellation.
        IsLoggedInChanged?.Invoke(this, EventArgs.Empty);

        return result;
    }

    public async Task<bool> LogoutAsync(CancellationToken ct)
    {
        var result = await Authenticator.Logout(false, ct)
                         .ConfigureAwait(false);

        // As with login, raised on any result unless Logout throws.
        IsLoggedInChanged?.Invoke(this, EventArgs.Empty);
        
        return result;

    }

    public Task<UserInfo> GetUserInfoAsync() => Authenticator.GetUserInfo();

    public ValueTask<AccessToken> RetrieveTokenAsync(CancellationToken ct) =>
        Authenticator.TokenProvider.RetrieveTokenAsync(ct);

    [Obsolete]
    Task<string> ITokenProvider.RetrieveToken() => Authenticator.TokenProvider.RetrieveToken();

    private static LocalhostAuthenticator CreateAuthenticator(IBrimetoAuthenticationServiceSettings settings)
    {
        var endpointProvider = new OpenIdEndpointProvider(settings.AuthEndpoint, null);
        var clientId = settings.AuthClientId.ToString();
        var scopes = settings.AuthScopes;
        // The browser redirect returns to a loopback listener on "localhost", and tokens go to the
        // encrypted file store.
        var authenticator = new LocalhostAuthenticator(endpointProvider, clientId, scopes, null)
            .WithLoopbackAddress("localhost")
            .WithPersistentStorage(new Internal.CustomStorage());

        return authenticator;
    }

    /// <summary>
    /// After Dispose, EnsureInitializedAsync throws ObjectDisposedException from the semaphore
    /// wait, which sits outside its try block.
    /// </summary>
    public void Dispose()
    {
        _semaphore?.Dispose();
        Authenticator?.Dispose();
    }
}
