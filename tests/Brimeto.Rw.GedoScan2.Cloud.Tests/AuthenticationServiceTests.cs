/*
 * Runs the full sign-in and sign-out of the authentication service against a local OpenID
 * provider, started per test on a free port. Each provider is built from one setting that decides
 * which client ids it accepts. LoginAsync is started first and awaited only after PlayBrowser has
 * requested the URL the script received. Without that request the login would have nothing to
 * complete it. The temporary directory and the PATH change are set up in InitializeAsync, before
 * any test runs.
 */
using Brimeto.ID.Desktop;
using Brimeto.Rw.GedoScan2.Cloud.Auth;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Cloud.Tests;

/// <summary>
/// Signs in through the service as the program does. The system browser is played by an
/// xdg-open put first on PATH that hands the URL to the test, which follows the provider's
/// redirect back to the service's listener.
/// </summary>
public sealed class AuthenticationServiceTests : IAsyncLifetime
{
    /// <summary>
    /// Created when the test class is constructed, so each test gets its own directory, which
    /// DisposeAsync deletes.
    /// </summary>
    private readonly string _browserDirectory = Directory.CreateTempSubdirectory().FullName;
    private WebApplication _provider;

    [Fact]
    public async Task LoginAsync_ThenLogoutAsync_SignsTheUserInAndOut()
    {
        using var service = await CreateService("--Provider:ClientIds=" + Settings.ClientId);
        var changes = 0;
        // Counts sign-in state changes; a login followed by a logout is expected to raise exactly
        // two.
        service.IsLoggedInChanged += (sender, args) => changes++;

        // Not awaited yet: the browser step must be played by PlayBrowser before this login can
        // finish.
        var login = service.LoginAsync(CancellationToken.None);
        await PlayBrowser();

        Assert.True(await login);
        Assert.True(service.IsLoggedIn);
        Assert.Equal("user@example.com", (await service.GetUserInfoAsync()).Email);
        Assert.False(string.IsNullOrEmpty((await service.RetrieveTokenAsync(CancellationToken.None)).Token));

        Assert.True(await service.LogoutAsync(CancellationToken.None));
        Assert.False(service.IsLoggedIn);
        Assert.Equal(2, changes);
        await Assert.ThrowsAsync<AuthenticationException>(async () => await service.RetrieveTokenAsync(CancellationToken.None));
    }

    [Fact]
    public async Task LoginAsync_ForAClientTheProviderRefuses_StaysSignedOut()
    {
        // A random client id that the provider's ClientIds setting does not list, so the provider
        // refuses this sign-in.
        using var service = await CreateService("--Provider:ClientIds=" + Guid.NewGuid());

        var login = service.LoginAsync(CancellationToken.None);
        await PlayBrowser();

        Assert.False(await login);
        Assert.False(service.IsLoggedIn);
        await Assert.ThrowsAsync<AuthenticationException>(() => service.GetUserInfoAsync());
    }

    private async Task<BrimetoAuthenticationService> CreateService(string providerSetting)
    {
        // Port 0 lets the system pick a free port; the address actually bound is read back from
        // Urls after start.
        _provider = OpenIdProvider.OpenIdProviderServer.Build(["--urls=http://127.0.0.1:0", providerSetting]);
        await _provider.StartAsync();
        var discovery = new Uri(_provider.Urls.First() + "/.well-known/openid-configuration");
        return new BrimetoAuthenticationService(new Settings(discovery), NullLogger<BrimetoAuthenticationService>.Instance);
    }

    private async Task PlayBrowser()
    {
        var urlFile = Path.Combine(_browserDirectory, "url");
        // Polls up to 100 times at 100 ms, about ten seconds. If the file never appears,
        // ReadAllText throws and the test fails.
        for (var i = 0; i < 100 && !File.Exists(urlFile); i++)
        {
            await Task.Delay(100);
        }
        var url = File.ReadAllText(urlFile).Trim();
        using var client = new HttpClient();
        // HttpClient follows redirects by default, so this request carries the provider's answer
        // on to the service's listener.
        await client.GetAsync(url);
    }

    public Task InitializeAsync()
    {
        var script = Path.Combine(_browserDirectory, "xdg-open");
        // The script writes to a temporary name and then renames it, so PlayBrowser never reads a
        // half-written url file.
        File.WriteAllText(script, $"#!/bin/sh\nprintf '%s' \"$1\" > '{_browserDirectory}/url.tmp' && mv '{_browserDirectory}/url.tmp' '{_browserDirectory}/url'\n");
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // Puts the script directory first on PATH for this process, so a lookup of xdg-open finds
        // the script before any system one.
        Environment.SetEnvironmentVariable("PATH", _browserDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        return Task.CompletedTask;
    }

    public async Task DisposeAsync()
    {
        if (_provider != null)
        {
            await _provider.DisposeAsync();
        }
        Directory.Delete(_browserDirectory, true);
    }

    private sealed class Settings(Uri authEndpoint) : IBrimetoAuthenticationServiceSettings
    {
        /// <summary>
        /// The first test starts the provider with this same id, which is what lets that provider
        /// accept the sign-in.
        /// </summary>
        public const string ClientId = "11111111-2222-3333-4444-555555555555";

        public Uri AuthEndpoint { get; } = authEndpoint;
        public Guid AuthClientId { get; } = new Guid(ClientId);
        public string[] AuthScopes { get; } = ["SeuratAPI"];
    }
}
