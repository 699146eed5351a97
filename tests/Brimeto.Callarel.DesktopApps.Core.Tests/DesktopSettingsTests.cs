/*
 * Builds an in-memory configuration under the "SyncApp" section, with every path pointing into a
 * temporary root unique to the test. It then creates the desktop settings types from that
 * configuration. The tests cover how an override file is layered over the configuration and how
 * bad settings are refused. They also cover how API settings pick a free port and write
 * config.json, and how client settings read that file back. The rest check binding of the
 * authentication settings and the NLog file setup. Dispose shuts NLog down before deleting the
 * root, so the log file is no longer held open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using Brimeto.ID;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Brimeto.Callarel.DesktopApps.Core.Tests;

public class DesktopSettingsTests : IDisposable
{
    private const string App = "SyncApp";
    private readonly string _root = Path.Combine(Path.GetTempPath(), "desktop-apps-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        NLog.LogManager.Shutdown();
        if (Directory.Exists(_root))
        {
            Directory.Delete(_root, true);
        }
    }

    /// <summary>
    /// Extra entries go through the indexer, so they replace base values with the same key, such as
    /// a blank Name, as well as adding new ones.
    /// </summary>
    private IConfigurationRoot Configuration(Dictionary<string, string> extra = null)
    {
        var values = new Dictionary<string, string>
        {
            [App + ":Name"] = "Sync",
            [App + ":DisplayName"] = "Sync service",
            [App + ":Description"] = "Keeps files in step",
            [App + ":Environment"] = "Production",
            [App + ":ProgramDataPath"] = Path.Combine(_root, "ProgramData"),
            [App + ":DataPath"] = Path.Combine(_root, "Local", "Data")
        };
        foreach (var pair in extra ?? new Dictionary<string, string>())
        {
            values[pair.Key] = pair.Value;
        }
        return new ConfigurationBuilder().AddInMemoryCollection(values).Build();
    }

    [Fact]
    public void Create_LayersTheOverrideFileOverTheConfiguration()
    {
        Directory.CreateDirectory(Path.Combine(_root, "ProgramData"));
        // The override sets Environment, gives an empty Description and adds an unknown key. The
        // asserts show that the empty value does not replace the configured one. The unknown key
        // does not cause an error here, unlike an unknown key in the configuration itself.
        File.WriteAllText(Path.Combine(_root, "ProgramData", "settings-override.json"),
            "{ \"" + App + "\": { \"Environment\": \"Staging\", \"Description\": \"\", \"Unknown\": \"ignored\" } }");

        var settings = Configuration().CreateDesktopAppSettings<DesktopAppSettings>(App);

        Assert.Equal("Staging", settings.Environment);
        Assert.Equal("Keeps files in step", settings.Description);
        // The connection string points to "<Name>.db" in a Databases folder under ProgramDataPath.
        Assert.Equal("Data Source=" + Path.Combine(_root, "ProgramData", "Databases", "Sync.db"), settings.SqliteConnectionString);
    }

    [Fact]
    public void Create_RefusesAnUnknownOrEmptySetting()
    {
        // A misspelt key is rejected with InvalidOperationException. An empty Name only needs to
        // throw something.
        Assert.Throws<InvalidOperationException>(() => Configuration(new() { [App + ":Nmae"] = "x" }).CreateDesktopAppSettings<DesktopAppSettings>(App));
        Assert.ThrowsAny<Exception>(() => Configuration(new() { [App + ":Name"] = "" }).CreateDesktopAppSettings<DesktopAppSettings>(App));
    }

    [Fact]
    public async Task ApiSettings_InitializeWritesAFreePortToConfigJson_ThatTheClientReads()
    {
        // The preferred port is taken, so the next free one is written.
        using var taken = new TcpListener(IPAddress.Loopback, 0);
        taken.Start();
        var preferred = ((IPEndPoint)taken.LocalEndpoint).Port;
        var configuration = Configuration(new() { [App + ":PreferredPort"] = preferred.ToString(), [App + ":Version"] = "1.0" });
        var services = new ServiceCollection();
        var settings = services.AddDesktopAppSettings<DesktopApiSettings>(configuration, App);

        await settings.InitializeEnvironmentAsync();

        Assert.True(Directory.Exists(settings.LogPath) && Directory.Exists(settings.DatabasesPath) && Directory.Exists(settings.DataPath));
        var port = await settings.GetPortAsync();
        // Because the preferred port is busy, the chosen port must be a higher one.
        Assert.True(port > preferred);
        using (var probe = new TcpListener(IPAddress.Loopback, port))
        {
            // Start would throw if the port were in use, so this shows the chosen port was written
            // to the file but not bound by the settings.
            probe.Start();
        }
        // config.json is read as a flat map of strings. Its "url" entry holds the address that
        // clients will use.
        var json = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(settings.ProgramDataPath, "config.json")));
        Assert.Equal("http://localhost:" + port, json["url"]);
        Assert.Equal(new Uri("http://localhost:" + port + "/oauth2-redirect.html"), await settings.GetRedirectUrlAsync());

        // The client settings need only Name, Environment and ProgramDataPath, because they take
        // the URL from the config.json written above. IsInstalled depends on that file.
        var client = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            [App + ":Name"] = "Sync",
            [App + ":Environment"] = "Production",
            [App + ":ProgramDataPath"] = settings.ProgramDataPath
        }).Build().CreateDesktopApiClientSettings<DesktopApiClientSettings>(App);
        Assert.True(client.IsInstalled);
        Assert.Equal(await settings.GetUrlAsync(), await client.GetUrlAsync());

        // A second start keeps the address that is already written.
        taken.Stop();
        var again = Configuration(new() { [App + ":PreferredPort"] = preferred.ToString() }).CreateDesktopAppSettings<DesktopApiSettings>(App);
        await again.InitializeEnvironmentAsync();
        Assert.Equal(port, await again.GetPortAsync());
    }

    [Fact]
    public async Task ApiSettings_InitializeReplacesALongerUnreadableConfigJson()
    {
        var settings = Configuration(new() { [App + ":PreferredPort"] = "5000" }).CreateDesktopAppSettings<DesktopApiSettings>(App);
        Directory.CreateDirectory(settings.ProgramDataPath);
        // The old file has no "url" entry and is longer than what will be written. Getting a
        // readable localhost URL afterwards shows that the file was replaced in full.
        File.WriteAllText(Path.Combine(settings.ProgramDataPath, "config.json"), "{\"address\":\"http://localhost:5000/an/address/longer/than/the/new/one\"}");

        await settings.InitializeEnvironmentAsync();

        Assert.Equal("localhost", (await settings.GetUrlAsync()).Host);
    }

    [Fact]
    public async Task ApiClient_BeforeTheApiIsInitialized_IsNotInstalledAndHasNoUrl()
    {
        var client = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            [App + ":Name"] = "Sync",
            [App + ":Environment"] = "Production",
            [App + ":ProgramDataPath"] = Path.Combine(_root, "ProgramData")
        }).Build().CreateDesktopApiClientSettings<DesktopApiClientSettings>(App);

        // No config.json has been written under this ProgramData path, so the client is not
        // installed and asking for its URL throws.
        Assert.False(client.IsInstalled);
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.GetUrlAsync());
    }

    [Fact]
    public void BackgroundServiceSettings_BindTheAuthenticationSettings()
    {
        var settings = Configuration(new()
        {
            [App + ":AuthenticationSettings:ConsumerKey"] = DesktopEncryption.Encrypt("consumer", DesktopResourceEncryptionKeys.GetKey(), DesktopResourceEncryptionKeys.GetIV()),
            [App + ":AuthenticationSettings:ApplicationName"] = "Sync",
            [App + ":AuthenticationSettings:IsStaging"] = "true"
        }).CreateDesktopAppSettings<DesktopBackgroundServiceSettings>(App);

        Assert.Equal("consumer", settings.AuthenticationSettings.ConsumerKey);
        Assert.Equal("Sync", settings.AuthenticationSettings.ApplicationName);
        // IsStaging set to true selects the shared Staging endpoint provider instance, which is
        // why reference equality is checked.
        Assert.Same(OpenIdEndpointProvider.Staging, settings.AuthenticationSettings.EndpointProvider);
    }

    [Fact]
    public void LoggerSetup_WritesToTheAppsLogFile()
    {
        var settings = Configuration().CreateDesktopAppSettings<DesktopAppSettings>(App);

        // At Info level the Debug message below is filtered out, so it must not reach the file.
        LoggerConfiguration.Setup(settings, NLog.LogLevel.Info);
        NLog.LogManager.GetLogger("Sync").Info("started");
        NLog.LogManager.GetLogger("Sync").Debug("hidden");
        NLog.LogManager.Flush();

        // The file is opened with ReadWrite and Delete sharing because NLog may still hold it
        // open.
        using var reader = new StreamReader(new FileStream(settings.LogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
        var text = reader.ReadToEnd();
        Assert.Contains("|INFO|Sync|started", text);
        Assert.DoesNotContain("hidden", text);
    }
}
