/*
 * Runs a NamedPipeAuthenticatorServer on its own pipe before each test and disposes it afterwards,
 * using the IAsyncLifetime hooks. The client manager fetches the user's profile and token over
 * that pipe. The server's RequestCount shows how many requests actually reached it, so the tests
 * can check caching, retries, fallback to a cached token, sign-out, missing pipes, cancellation,
 * the token provider and the connectivity probe.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Brimeto.Callarel.Authentication.Abstractions;
using Brimeto.Callarel.Authentication.Client;
using NamedPipeAuthenticator;
using Xunit;

namespace Brimeto.Callarel.Authentication.Client.Tests;

public class AuthenticatorClientTests : IAsyncLifetime
{
    // Machine-scope DPAPI is Windows-only, so both ends share this reversible protector here.
    private sealed class Base64Protector : IProtectData
    {
        /// <summary>
        /// Base64 encoding can be reversed, so a value protected by one end can be read by the
        /// other without any machine key.
        /// </summary>
        public string Protect(string data) => Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
        public string Unprotect(string data) => Encoding.UTF8.GetString(Convert.FromBase64String(data));
    }

    private const string UserId = "user-1";
    private const string WindowsUserKey = "windows-key";
    /// <summary>
    /// A GUID in the pipe name keeps test instances that run at the same time from connecting to
    /// each other's server.
    /// </summary>
    private readonly string _pipeName = "auth-test-" + Guid.NewGuid().ToString("N");
    private readonly IProtectData _protector = new Base64Protector();
    private NamedPipeAuthenticatorServer _server;

    public Task InitializeAsync()
    {
        _server = new NamedPipeAuthenticatorServer(_pipeName, _protector);
        // The token is valid for one hour, so it is still unexpired when the fallback test reuses
        // it from the cache.
        _server.SignIn(UserId, "ada@example.com", "Ada", "Lovelace", "token-1", DateTimeOffset.UtcNow.AddHours(1));
        _server.Start();
        return Task.CompletedTask;
    }

    public async Task DisposeAsync() => await _server.DisposeAsync();

    private NamedPipeAuthenticatorClientManager Manager(int refreshTokenAfterMinutes) =>
        new("App", false, "client", refreshTokenAfterMinutes, _protector, null, key => key == WindowsUserKey ? _pipeName : "none", timeoutMs: 2000);

    [Fact]
    public async Task Manager_FetchesProfileAndTokenOverThePipe_ThenServesTheCache()
    {
        using var manager = Manager(30);

        var info = await manager.GetUserAuthInfoAsync(UserId, WindowsUserKey);
        var again = await manager.GetUserAuthInfoAsync(UserId, WindowsUserKey);

        Assert.Equal(UserId, info.Id);
        Assert.Equal("ada@example.com", info.EmailAddress);
        Assert.Equal("token-1", info.AccessToken.Token);
        // The second call returns the same cached object, and a RequestCount of 1 shows that it
        // did not go to the pipe.
        Assert.Same(info, again);
        Assert.Equal(1, _server.RequestCount);
    }

    [Fact]
    public async Task Manager_FallsBackToTheUnexpiredCachedToken_WhenTheRefreshFails()
    {
        // A refresh interval of 0 minutes makes every later call contact the server again.
        using var manager = Manager(0);
        await manager.GetUserAuthInfoAsync(UserId, WindowsUserKey);
        _server.Forget(UserId);

        var info = await manager.GetUserAuthInfoAsync(UserId, WindowsUserKey);

        Assert.Equal("token-1", info.AccessToken.Token);
        // Four requests means one for the first call and three for the failed refresh, the same
        // three that a failure without a cache produces below. The cached token is then returned
        // instead of an error.
        Assert.Equal(4, _server.RequestCount);
    }

    [Fact]
    public async Task Manager_WithoutACachedToken_RethrowsTheAuthenticatorsFailure()
    {
        using var manager = Manager(30);
        _server.Forget(UserId);

        await Assert.ThrowsAsync<UnknownNamedPipeAuthenticatorException>(() => manager.GetUserAuthInfoAsync(UserId, WindowsUserKey));
        // A failed fetch reaches the server three times before the exception is passed on.
        Assert.Equal(3, _server.RequestCount);
    }

    [Fact]
    public async Task Manager_SignedOutUser_ThrowsAtOnceAndDropsTheCache()
    {
        using var manager = Manager(0);
        await manager.GetUserAuthInfoAsync(UserId, WindowsUserKey);
        _server.SignOut(UserId);

        await Assert.ThrowsAsync<UserIsLoggedOutException>(() => manager.GetUserAuthInfoAsync(UserId, WindowsUserKey));
        _server.Forget(UserId);
        // With refresh set to 0 and the user unknown, a cached token would have been returned, as
        // in the fallback test. Getting an error instead shows that the sign-out cleared the
        // cache.
        await Assert.ThrowsAsync<UnknownNamedPipeAuthenticatorException>(() => manager.GetUserAuthInfoAsync(UserId, WindowsUserKey));
    }

    [Fact]
    public async Task Manager_PipeNotThere_ThrowsNamedPipeNotAvailable()
    {
        // The resolver points at a pipe that does not exist, and the 300 ms timeout keeps the
        // failing connection attempt short.
        using var manager = new NamedPipeAuthenticatorClientManager("App", false, "client", 30, _protector, null, _ => "missing-" + _pipeName, timeoutMs: 300);

        await Assert.ThrowsAsync<NamedPipeNotAvailableException>(() => manager.GetUserAuthInfoAsync(UserId, WindowsUserKey));
    }

    [Fact]
    public async Task Client_CancelledByItsCaller_StopsWaitingForThePipe()
    {
        var client = new NamedPipeAuthenticatorClient("missing-" + _pipeName, "App", false, "client", UserId, _protector, timeoutMs: 10000);
        // The 200 ms cancellation fires long before the client's 10 s timeout.
        using var cancel = new System.Threading.CancellationTokenSource(200);

        var watch = System.Diagnostics.Stopwatch.StartNew();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => client.GetUserAuthInfoAsync(cancel.Token));
        // Finishing in under 5 s shows that the caller's cancellation ended the wait, not the
        // client's own timeout. ThrowsAnyAsync also accepts TaskCanceledException, which derives
        // from OperationCanceledException.
        Assert.True(watch.ElapsedMilliseconds < 5000);
    }

    [Fact]
    public async Task TokenProvider_HandsOutTheAuthenticatorsToken()
    {
        using var manager = Manager(30);
        var provider = new UserAuthInfoTokenProvider(manager, UserId, WindowsUserKey);

        var token = await provider.RetrieveTokenAsync();

        Assert.Equal("token-1", token.Token);
        // RetrieveToken returns only the token string, which must be the same as the Token of the
        // object returned by RetrieveTokenAsync.
        Assert.Equal("token-1", await provider.RetrieveToken());
    }

    [Fact]
    public async Task ConnectivityCheck_TellsWhetherThePipeIsThere()
    {
        // The argument is a timeout in milliseconds. The missing pipe gets a short one, so the
        // false result arrives quickly.
        Assert.True(await new NamedPipeConnectivityCheck(_pipeName).IsAvailableAsync(2000));
        Assert.False(await new NamedPipeConnectivityCheck("missing-" + _pipeName).IsAvailableAsync(300));
    }
}
