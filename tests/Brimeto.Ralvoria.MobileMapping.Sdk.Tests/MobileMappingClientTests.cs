/*
 * Exercises the mobile mapping SDK's mission, run, camera and settings APIs over HTTP against an
 * in-process MobileMappingServer on the loopback address. InitializeAsync starts a new server for
 * each test and a client that sends a fixed bearer token and acts for trn:user:surveyor, which
 * shows up as ModifiedBy on patched missions. NewMissionAsync, NewRun and NewCamera build the
 * common request bodies; most tests create a mission first and hang runs and cameras under it.
 * Not-found and conflict responses are checked as their typed SDK exceptions. The last two tests
 * build the APIs through dependency injection instead, once checking the base address and once
 * checking the configured HTTP timeout.
 */
using Brimeto.ID;
using Brimeto.Ralvoria.MobileMapping.Sdk.Exceptions;
using Brimeto.Ralvoria.MobileMapping.Sdk.Internal;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Cameras;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Constants;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Missions;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Runs;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Settings;
using Microsoft.Extensions.DependencyInjection;
using MobileMappingService;
using Xunit;

namespace Brimeto.Ralvoria.MobileMapping.Sdk.Tests;

/// <summary>
/// The SDK against the MobileMapping service stand-in on 127.0.0.1.
/// </summary>
public sealed class MobileMappingClientTests : IAsyncLifetime
{
    private const string Tenant = "trn:tenant:rail";

    private MobileMappingServer _server = null!;
    private MobileMappingClient _client = null!;

    public async Task InitializeAsync()
    {
        _server = await MobileMappingServer.StartAsync();
        _client = new MobileMappingClient(new BearerTokenHttpClientProvider(new FixedTokenProvider("token"), _server.BaseUri),
            onBehalfOfUserProvider: new ConfigurableOnBehalfOfUserProvider("trn:user:surveyor"));
    }

    public async Task DisposeAsync() => await _server.DisposeAsync();

    /// <summary>
    /// Returns only the new mission's TRN, which the run and camera calls take as their mission
    /// argument.
    /// </summary>
    private async Task<string> NewMissionAsync(string name = "Line 4711") =>
        (await _client.Missions.CreateMissionAsync(Tenant, new CreateMission { Name = name })).MissionTrn!;

    /// <summary>
    /// The stations are consistent with the length: 1210 − 10 = 1200.
    /// </summary>
    private static CreateRun NewRun(string name) =>
        new() { Name = name, Length = 1200, StartAt = new DateTime(2026, 5, 1, 8, 0, 0), EndAt = new DateTime(2026, 5, 1, 9, 0, 0), StartStation = 10, EndStation = 1210 };

    private static CreateCamera NewCamera(string name) => new()
    {
        Name = name,
        OffsetFromGround = 2.5,
        OrientationSystem = new OrientationSystem { UpAxis = Axis.Z, ForwardAxis = Axis.X, Handedness = AxisOrientation.RightHanded, RotationOrder = RotationOrder.R_P_Y }
    };

    [Fact]
    public async Task MissionsAreCreatedListedPatchedAndDeleted()
    {
        var created = await _client.Missions.CreateMissionAsync(Tenant, new CreateMission { Name = "Line 4711" });
        await NewMissionAsync("Line 12");

        var patched = await _client.Missions.PatchMissionAsync(Tenant, created.MissionTrn!, new MissionPatch { Name = "Line 4711 east" });
        var listed = await _client.Missions.ListMissionsAsync(Tenant);
        await _client.Missions.DeleteMissionAsync(Tenant, created.MissionTrn!);

        // The upload URL the service returns points at the same server the client called.
        Assert.StartsWith(_server.BaseUri.ToString(), created.AlignmentUploadUrl);
        Assert.Equal("Line 4711 east", patched.Name);
        Assert.Equal("trn:user:surveyor", patched.ModifiedBy);
        Assert.Equal(2, listed.Count);
        // Once deleted, the mission cannot be read and gives the SDK's not-found exception.
        await Assert.ThrowsAsync<MobileMappingNotFoundException>(() => _client.Missions.GetMissionAsync(Tenant, created.MissionTrn!));
    }

    [Fact]
    public async Task RunsAreCreatedPatchedAndCompletedWithTheirMission()
    {
        var mission = await NewMissionAsync();

        var one = await _client.Runs.CreateRunAsync(Tenant, mission, NewRun("Run 1"));
        // The batch returns its runs in request order, so more[1] is "Run 3", the run deleted
        // below.
        var more = await _client.Runs.CreateRunsAsync(Tenant, mission, [NewRun("Run 2"), NewRun("Run 3")]);
        var patched = await _client.Runs.PatchRunAsync(Tenant, mission, one.Id!, new RunPatch { Name = "Run 1a" });
        await _client.Runs.DeleteRunAsync(Tenant, mission, more[1].Id!);
        // Completing the mission moves each remaining run to Complete, as the last assertion
        // checks.
        await _client.Missions.CompleteMissionAsync(Tenant, mission);
        var runs = await _client.Runs.ListRunsAsync(Tenant, mission, CancellationToken.None);

        Assert.Equal(RunStatus.Created, one.Status);
        Assert.Equal(mission, one.MissionTrn);
        // A patch that sets only Name leaves Length at the 1200 it was created with.
        Assert.Equal(1200, patched.Length);
        Assert.Equal(new[] { "Run 1a", "Run 2" }, runs.Select(r => r.Name));
        Assert.All(runs, r => Assert.Equal(RunStatus.Complete, r.Status));
    }

    [Fact]
    public async Task CamerasAreCreatedListedReadAndDeleted()
    {
        var mission = await NewMissionAsync();
        var run = await _client.Runs.CreateRunAsync(Tenant, mission, NewRun("Run 1"));

        var front = await _client.Cameras.CreateCameraAsync(Tenant, mission, run.Id!, NewCamera("front"));
        // more[0] is "left", so after the delete the list holds "front" and "right" in creation
        // order.
        var more = await _client.Cameras.CreateCamerasAsync(Tenant, mission, run.Id!, [NewCamera("left"), NewCamera("right")]);
        await _client.Cameras.DeleteCameraAsync(Tenant, mission, run.Id!, more[0].Id!);
        var read = await _client.Cameras.GetCameraAsync(Tenant, mission, run.Id!, front.Id!);
        var cameras = await _client.Cameras.ListCamerasAsync(Tenant, mission, run.Id!);

        Assert.Equal("front", read.Name);
        Assert.Equal(2.5, read.OffsetFromGround);
        Assert.Equal(new[] { "front", "right" }, cameras.Select(c => c.Name));
    }

    [Fact]
    public async Task AMissionTreeIsCreatedWithItsRunsAndCameras()
    {
        var request = new CreateMissionTree
        {
            Name = "Line 9",
            CsibBase64 = "Q1JT",
            Runs =
            [
                new CreateMtRunNode { Name = "Run A", Cameras = [new CreateMtCameraNode { Name = "pano", IsPanorama = true, OrientationSystem = new OrientationSystem { UpAxis = Axis.Y } }] },
                new CreateMtRunNode { Name = "Run B" },
            ]
        };

        var tree = await _client.Missions.CreateMissionTreeAsync(Tenant, request);
        var runs = await _client.Runs.ListRunsAsync(Tenant, tree.MissionTrn!, CancellationToken.None);
        var cameras = await _client.Cameras.ListCamerasAsync(Tenant, tree.MissionTrn!, tree.Runs[0].Id!);

        Assert.Equal(new[] { "Run A", "Run B" }, runs.Select(r => r.Name));
        // The ids returned with the tree match the listed runs one for one and in the same order.
        Assert.Equal(tree.Runs.Select(r => r.Id), runs.Select(r => r.Id));
        Assert.Equal(tree.Runs[0].Cameras[0].Id, Assert.Single(cameras).Id);
        Assert.True(cameras[0].IsPanorama);
    }

    [Fact]
    public async Task AMissingRunGivesTheNotFoundException()
    {
        var mission = await NewMissionAsync();

        var e = await Assert.ThrowsAsync<MobileMappingNotFoundException>(() => _client.Runs.GetRunAsync(Tenant, mission, "nope"));

        // The not-found exception keeps the HTTP 404 status code.
        Assert.Equal(System.Net.HttpStatusCode.NotFound, e.StatusCode);
    }

    [Fact]
    public async Task UserSettingsAreKeptApartFromTenantSettings()
    {
        await _client.Settings.CreateUserSettingAsync(new SettingCreate { Key = "units", Value = "m" });
        // The user setting and the tenant's user setting share the key "units" and are stored
        // apart.
        await _client.Settings.CreateUserProjectSettingAsync(Tenant, new SettingCreate { Key = "units", Value = "ft" });

        // Updating the user setting to "km" leaves the tenant's "ft" untouched.
        var updated = await _client.Settings.UpdateUserSettingAsync("units", new SettingUpdate { Key = "units", Value = "km" });
        var tenantSetting = await _client.Settings.GetUserProjectSettingAsync(Tenant, "units");
        await _client.Settings.DeleteUserProjectSettingAsync(Tenant, "units");

        Assert.Equal("km", updated.Value);
        Assert.Equal("ft", tenantSetting.Value);
        Assert.Equal("km", Assert.Single(await _client.Settings.ListUserSettingsAsync(CancellationToken.None)).Value);
        Assert.Empty(await _client.Settings.ListUserProjectSettingsAsync(Tenant, CancellationToken.None));
        // Creating the user setting "units" again while it exists gives a conflict exception.
        await Assert.ThrowsAsync<MobileMappingConflictException>(() => _client.Settings.CreateUserSettingAsync(new SettingCreate { Key = "units", Value = "m" }));
    }

    [Fact]
    public async Task TheApisAreWiredWithTheCallersBaseAddress()
    {
        var services = new ServiceCollection();
        services.AddSingleton(new FixedTokenProvider("token"));
        // Here the base address is passed to AddMobileMappingApis directly, with its trailing
        // slash trimmed.
        services.AddMobileMappingApis<FixedTokenProvider>(new Uri(_server.BaseUri.ToString().TrimEnd('/')));
        using var provider = services.BuildServiceProvider();

        var created = await provider.GetRequiredService<IMissionsApi>().CreateMissionAsync(Tenant, new CreateMission { Name = "Wired" });

        Assert.Equal("Wired", (await _client.Missions.GetMissionAsync(Tenant, created.MissionTrn!)).Name);
    }

    [Fact]
    public void TheWiredClientTakesTheTimeoutOfTheConfiguration()
    {
        var services = new ServiceCollection();
        services.AddSingleton(new FixedTokenProvider("token"));
        services.AddMobileMappingApis<FixedTokenProvider>(_server.BaseUri, new MobileMappingClientConfig { HttpTimeout = TimeSpan.FromSeconds(30) });
        using var provider = services.BuildServiceProvider();

        // No request is sent; this only checks that the 30-second HttpTimeout from the config is
        // set on the resolved client's HttpClient.
        Assert.Equal(TimeSpan.FromSeconds(30), provider.GetRequiredService<IMobileMappingApiClient>().HttpClient.Timeout);
    }
}
