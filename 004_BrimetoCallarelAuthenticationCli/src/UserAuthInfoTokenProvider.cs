/*
 * Adapts IGetUserAuthInfo to the Brimeto.ID token provider interface for a fixed user id and
 * Windows user key. It queries the source on every call and copies the token text and expiry into
 * an AccessToken.
 */
using System.Threading;
using System.Threading.Tasks;
using Brimeto.ID;
using Brimeto.Callarel.Authentication.Abstractions;

namespace Brimeto.Callarel.Authentication.Client;

public class UserAuthInfoTokenProvider : ITokenProvider
{
    readonly string _userId;
    readonly string _windowsUserKey;
    readonly IGetUserAuthInfo _getUserAuthInfo;

    /// <summary>
    /// Creates a <see cref="ITokenProvider"/> that retrieves the token from the <see cref="IUserAuthInfo"/>.
    /// </summary>
    /// <param name="userId">The user id</param>
    public UserAuthInfoTokenProvider(IGetUserAuthInfo getUserAuthInfo, string userId, string windowsUserKey)
    {
        // Null arguments fail at construction, so later calls can rely on all three values being
        // set.
        _getUserAuthInfo = getUserAuthInfo ?? throw new System.ArgumentNullException("getUserAuthInfo required");
        _userId = userId ?? throw new System.ArgumentNullException("userId required");   
        _windowsUserKey = windowsUserKey ?? throw new System.ArgumentNullException("windowsUserKey required");
    }
    public Task<string> RetrieveToken()
    {
        // The continuation runs even after a failed lookup; task.Result then rethrows the failure
        // wrapped in an AggregateException.
        return RetrieveTokenAsync().AsTask().ContinueWith(task => task.Result.Token);
    }

    /// <inheritdoc />
    public async ValueTask<AccessToken> RetrieveTokenAsync(CancellationToken cancellationToken = default)
    {
        IUserAuthInfo userAuthInfo = await _getUserAuthInfo.GetUserAuthInfoAsync(_userId, _windowsUserKey);
        if (userAuthInfo == null)
        {
            // A null lookup result becomes an empty token that is already expired.
            return new AccessToken(string.Empty, System.DateTimeOffset.UtcNow);
        }

        return new AccessToken(userAuthInfo.AccessToken.Token, userAuthInfo.AccessToken.ExpiresOn);
    }
}
