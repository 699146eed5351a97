/*
 * Tests the SDK client's project listing and quota loading against a local scan data server that
 * each test starts and seeds with three projects. InitializeAsync starts and seeds the server,
 * sets the client's service URL environment variable to the server's address, and only then builds
 * the client. DisposeAsync stops the server. Each quota test first lists the projects and then
 * loads quota from one of them. One test changes the server's store between those two calls.
 */
using Brimeto.ID;
using Brimeto.Rw.GedoScan2.Cloud.Auth;
using Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.ScanDataSdk;
using Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.ScanDataSdk.Exceptions;
using ScanDataService;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.Tests;

/// <summary>
/// The Connect projects and their quota through ScanDataSdkClient, against the scan data service
/// stand-in that the address setting points at.
/// </summary>
public class ScanDataSdkClientTests : IAsyncLifetime
{
    private ScanDataServer _server = null!;
    private ScanDataSdkClient _client = null!;

    public async Task InitializeAsync()
    {
        _server = await ScanDataServer.StartAsync();
        // Clearing the store first leaves exactly the three projects below, which the listing test
        // compares against in full.
        _server.Store.Projects.Clear();
        // Only p-us has a quota set. p-eu has none, so its loaded quota reads as invalid. p-denied
        // is flagged so that the server refuses its quota with an account-not-allowed error.
        _server.Store.AddProject(new ProjectEntry { Id = "p-us", Name = "Track north", ConnectRegion = "us", HasTenancy = true, Quota = 5000, QuotaUsedByAccount = 1000 });
        _server.Store.AddProject(new ProjectEntry { Id = "p-eu", Name = "Track south", ConnectRegion = "eu", HasTenancy = true });
        _server.Store.AddProject(new ProjectEntry { Id = "p-denied", Name = "Denied", ConnectRegion = "us", HasTenancy = true, AccountNotAllowed = true });
        Environment.SetEnvironmentVariable(ScanDataSdkClient.ServiceUrlVariable, _server.BaseUri.ToString());
        _client = new ScanDataSdkClient(new GedoScanOfficeApplicationInfo(new Version(1, 0)), new FixedTokenProvider("token"));
    }

    public async Task DisposeAsync() => await _server.DisposeAsync();

    /// <summary>
    /// Lists every project and picks the one with the given id; Single throws if that id is absent
    /// or listed twice.
    /// </summary>
    private async Task<BrimetoConnectProject> ProjectAsync(string id) =>
        (await _client.GetProjectsAsync()).Single(p => p.Id == id);

    [Fact]
    public async Task ListsTheProjectsOfAllRegionsAndReadsTheirQuota()
    {
        var projects = await _client.GetProjectsAsync();
        var quota = await projects.Single(p => p.Id == "p-us").LoadQuotaAsync();
        var noQuota = await projects.Single(p => p.Id == "p-eu").LoadQuotaAsync();

        Assert.Equal(new[] { "p-denied", "p-eu", "p-us" }, projects.Select(p => p.Id).OrderBy(i => i));
        Assert.Equal("eu", projects.Single(p => p.Id == "p-eu").ConnectRegion);
        Assert.True(quota.IsValid);
        Assert.Equal(5000, quota.Quota);
        Assert.Equal(1000, quota.QuotaUsedByAccount);
        Assert.False(noQuota.IsValid);
    }

    [Fact]
    public async Task AnAccountNotAllowedErrorGivesItsOwnException()
    {
        var project = await ProjectAsync("p-denied");

        // The exception message is expected to name the project and its id in the form "name
        // (id)".
        var e = await Assert.ThrowsAsync<RealityCaptureAccountNotAllowedException>(project.LoadQuotaAsync);

        Assert.Contains("Denied (p-denied)", e.Message);
    }

    [Fact]
    public async Task AnyOtherQuotaErrorGivesAQuotaRequestException()
    {
        var project = await ProjectAsync("p-us");
        // Emptying the store after the project was listed makes the quota request fail for a
        // reason other than account permission.
        _server.Store.Projects.Clear();

        await Assert.ThrowsAsync<RealityCaptureQuotaRequestException>(project.LoadQuotaAsync);
    }
}
