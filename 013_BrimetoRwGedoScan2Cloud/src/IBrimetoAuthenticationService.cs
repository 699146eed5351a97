/*
 * Sign-in contract: one-time initialization, login and logout, login-state change notifications,
 * user details, and token retrieval inherited from ITokenProvider.
 */
using Brimeto.ID;

namespace Brimeto.Rw.GedoScan2.Cloud;

public interface IBrimetoAuthenticationService : ITokenProvider
{
    Task EnsureInitializedAsync();

    bool IsLoggedIn { get; }

    event EventHandler<EventArgs> IsLoggedInChanged;

    event EventHandler<TokenRefreshedEventArgs> TokenRefreshed;

    Task<bool> LoginAsync(CancellationToken ct);

    Task<bool> LogoutAsync(CancellationToken ct);

    Task<UserInfo> GetUserInfoAsync();
}
