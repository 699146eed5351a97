/*
 * Calls the mission endpoints of the mobile mapping REST API for one tenant, and in
 * CreateMissionTreeAsync builds a mission, its runs and their cameras in one call. The simple
 * methods check their identifiers, build a path and pass it to the inherited HTTP helpers. The
 * tree method chains three kinds of request in order: it creates the mission, then creates all of
 * its runs in one bulk call through the injected runs API, then creates each run's cameras in one
 * bulk call through the injected cameras API. Each step needs an identifier returned by the step
 * before it.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Ralvoria.MobileMapping.Sdk.Internal;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Cameras;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Missions;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Runs;

namespace Brimeto.Ralvoria.MobileMapping.Sdk;

internal class MissionsApi : ApiBase, IMissionsApi
{
    private readonly IRunsApi _runsApi;
    private readonly ICamerasApi _camerasApi;

    /// <summary>
    /// A null logger is replaced by a NullLogger, so this constructor always gives the base class a
    /// logger.
    /// </summary>
    public MissionsApi(IMobileMappingApiClient mobileMappingApiClient, IRunsApi runsApi, ICamerasApi camerasApi, ILogger<MissionsApi>? logger = null) : base(mobileMappingApiClient, logger ?? new NullLogger<MissionsApi>())
    {
        _runsApi = runsApi;
        _camerasApi = camerasApi;
    }

    /// <inheritdoc />
    public async Task<List<Mission>> ListMissionsAsync(string tenantTrn, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);

        return await HandlePagedListAsync<Mission>(
            (pageIndex, pageSize, ct) => ListMissionsAsync(tenantTrn, pageIndex, pageSize, ct),
            cancellationToken
        );
    }

    /// <inheritdoc />
    public async Task<PagedList<Mission>> ListMissionsAsync(string tenantTrn, int pageIndex, int pageSize, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);

        var path = $"tenants/{tenantTrn}/missions?pageIndex={pageIndex}&pageSize={pageSize}";
        return await GetAsync<PagedList<Mission>>(path, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<Mission> GetMissionAsync(string tenantTrn, string missionTrn, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(missionTrn);

        var path = $"tenants/{tenantTrn}/missions/{missionTrn}";
        return await GetAsync<Mission>(path, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<MissionWithUpload> CreateMissionAsync(string tenantTrn, CreateMission createMission, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentNullException.ThrowIfNull(createMission);

        var path = $"tenants/{tenantTrn}/missions";
        return await PostAsync<MissionWithUpload>(path, createMission, cancellationToken);
    }

    /// <inheritdoc />
    public async Task DeleteMissionAsync(string tenantTrn, string missionTrn, bool permanent, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(missionTrn);

        // The flag is formatted by bool.ToString, so a permanent delete sends ?Permanent=True and
        // a soft one sends ?Permanent=False.
        var path = $"tenants/{tenantTrn}/missions/{missionTrn}?Permanent={permanent}";
        await DeleteAsync(path, cancellationToken);
    }


    /// <inheritdoc />
    public async Task<Mission> PatchMissionAsync(string tenantTrn, string missionTrn, MissionPatch patchMission, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(missionTrn);
        ArgumentNullException.ThrowIfNull(patchMission);

        var path = $"tenants/{tenantTrn}/missions/{missionTrn}";
        return await PatchAsync<Mission>(path, patchMission, cancellationToken);

    }

    /// <inheritdoc />
    public async Task CompleteMissionAsync(string tenantTrn, string missionTrn, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(missionTrn);

        var path = $"tenants/{tenantTrn}/missions/{missionTrn}/complete";
        // The complete action carries no data, so the body is an empty anonymous object, which
        // serializes to an empty JSON object.
        await PostAsync(path, new { }, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<MissionTree> CreateMissionTreeAsync(string tenantTrn, CreateMissionTree createMissionTree, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentNullException.ThrowIfNull(createMissionTree);

        // Only the name and the Base64 CSIB from the tree request go into the mission itself; runs
        // are created in later calls.
        var createMission = new CreateMission
        {
            Name = createMissionTree.Name,
            CsibBase64 = createMissionTree.CsibBase64
        };
        var createdMission = await CreateMissionAsync(tenantTrn, createMission, cancellationToken);

        var result = new MissionTree
        {
            Id = createdMission.Id,
            MissionTrn = createdMission.MissionTrn,
            Name = createdMission.Name,
            AlignmentUploadUrl = createdMission.AlignmentUploadUrl
        };
        // With no runs, the result holds only the mission fields and no further request is made.
        if (createMissionTree.Runs.Count > 0)
        {
            // Each run gets a Crs built from the mission's Base64 CSIB, so every run in the tree
            // shares the mission's coordinate system text.
            var createRuns = createMissionTree.Runs.Select(r => new CreateRun
            {
                Name = r.Name,
                Length = r.Length,
                StartAt = r.StartAt,
                EndAt = r.EndAt,
                StartStation = r.StartStation,
                EndStation = r.EndStation,
                Crs = new Crs { Format = "CsibBase64", Text = createMissionTree.CsibBase64 }
            })!.ToArray();
            var createdRuns = await _runsApi.CreateRunsAsync(tenantTrn, result.MissionTrn, createRuns, cancellationToken);
            // Created runs are matched to input runs by position. This relies on the bulk response
            // listing runs in request order and having no more entries than were sent.
            for (var i = 0; i < createdRuns.Length; i++)
            {
                var createdRun = createdRuns[i];
                var inputCreateRun = createMissionTree.Runs[i];
                // The node copies the server's values rather than the input's. Status must be set
                // on each created run, because reading Value of a null status throws
                // InvalidOperationException.
                var runResult = new MtRunNode
                {
                    Id = createdRun.Id,
                    MissionTrn = createdRun.MissionTrn,
                    PointCloudTrn = createdRun.PointCloudTrn,
                    Name = createdRun.Name,
                    Length = createdRun.Length,
                    StartAt = createdRun.StartAt,
                    EndAt = createdRun.EndAt,
                    StartStation = createdRun.StartStation,
                    EndStation = createdRun.EndStation,
                    Status = createdRun.Status!.Value,
                    Crs =  new Crs { Format = "CsibBase64", Text = createMissionTree.CsibBase64 }
                };

                // add cameras if any
                if (inputCreateRun.Cameras.Count > 0)
                {
                    var createCameras = inputCreateRun.Cameras.Select(c => new CreateCamera()
                    {
                        Name = c.Name,
                        IsPanorama = c.IsPanorama,
                        OffsetFromGround = c.OffsetFromGround,
                        CoordinateSystem = new CoordinateSystem { TglCRSID = createMissionTree.CsibBase64 },
                        OrientationSystem = c.OrientationSystem
                    }).ToArray();
                    // Cameras for a run are created after that run exists, using the run id the
                    // server returned. Runs are handled one at a time, and each is awaited before
                    // the next starts.
                    var createdCameras = await _camerasApi.CreateCamerasAsync(tenantTrn, result.MissionTrn, runResult.Id, createCameras, cancellationToken);
                    for (int cIndex=0; cIndex<createdCameras.Length; cIndex++)
                    {
                        var createdCamera = createdCameras[cIndex];
                        // As with runs, pairing is by index. OrientationSystem is taken from this
                        // input camera rather than from the creation response.
                        var inputCreateCamera = inputCreateRun.Cameras[cIndex];
                        runResult.Cameras.Add(new MtCameraNode
                        {
                            Id = createdCamera.Id,
                            DatasetTrn = createdCamera.DatasetTrn,
                            Name = createdCamera.Name,
                            IsPanorama = createdCamera.IsPanorama,
                            OffsetFromGround = createdCamera.OffsetFromGround,
                            CoordinateSystem = new CoordinateSystem { TglCRSID = createMissionTree.CsibBase64 },
                            OrientationSystem = inputCreateCamera.OrientationSystem
                        });
                    }
                }
                result.Runs.Add(runResult);
            }
        }
        // If any request above throws, the exception propagates and any mission, runs or cameras
        // already created are not removed here.
        return result;
    }
}
