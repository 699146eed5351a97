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
        await PostAsync(path, new { }, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<MissionTree> CreateMissionTreeAsync(string tenantTrn, CreateMissionTree createMissionTree, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentNullException.ThrowIfNull(createMissionTree);

        var cmission = new CreateMission
        {
            Name = createMissionTree.Name,
            CsibBase64 = createMissionTree.CsibBase64
        };
        var cMissionResult = await CreateMissionAsync(tenantTrn, cmission, cancellationToken);

        var result = new MissionTree
        {
            Id = cMissionResult.Id,
            MissionTrn = cMissionResult.MissionTrn,
            Name = cMissionResult.Name,
            AlignmentUploadUrl = cMissionResult.AlignmentUploadUrl
        };
        if (createMissionTree.Runs.Count > 0)
        {
            var crunsHolder = createMissionTree.Runs.Select(r => new CreateRun
            {
                Name = r.Name,
                Length = r.Length,
                StartAt = r.StartAt,
                EndAt = r.EndAt,
                StartStation = r.StartStation,
                EndStation = r.EndStation,
                Crs = new Crs { Format = "CsibBase64", Text = createMissionTree.CsibBase64 }
            })!.ToArray();
            var cRunResults = await _runsApi.CreateRunsAsync(tenantTrn, result.MissionTrn, crunsHolder, cancellationToken);
            for (var i = 0; i < cRunResults.Length; i++)
            {
                var inputRun = cRunResults[i];
                var inputCreateRun = createMissionTree.Runs[i];
                var runResult = new MtRunNode
                {
                    Id = inputRun.Id,
                    MissionTrn = inputRun.MissionTrn,
                    PointCloudTrn = inputRun.PointCloudTrn,
                    Name = inputRun.Name,
                    Length = inputRun.Length,
                    StartAt = inputRun.StartAt,
                    EndAt = inputRun.EndAt,
                    StartStation = inputRun.StartStation,
                    EndStation = inputRun.EndStation,
                    Status = inputRun.Status!.Value,
                    Crs =  new Crs { Format = "CsibBase64", Text = createMissionTree.CsibBase64 }
                };

                // add cameras if any
                if (inputCreateRun.Cameras.Count > 0)
                {
                    var cCameras = inputCreateRun.Cameras.Select(c => new CreateCamera()
                    {
                        Name = c.Name,
                        IsPanorama = c.IsPanorama,
                        OffsetFromGround = c.OffsetFromGround,
                        CoordinateSystem = new CoordinateSystem { TglCRSID = createMissionTree.CsibBase64 },
                        OrientationSystem = c.OrientationSystem
                    }).ToArray();
                    var cCameraResults = await _camerasApi.CreateCamerasAsync(tenantTrn, result.MissionTrn, runResult.Id, cCameras, cancellationToken);
                    for (int cIndex=0; cIndex<cCameraResults.Length; cIndex++)
                    {
                        var inputCamera = cCameraResults[cIndex];
                        var inputCreateCamera = inputCreateRun.Cameras[cIndex];
                        runResult.Cameras.Add(new MtCameraNode
                        {
                            Id = inputCamera.Id,
                            DatasetTrn = inputCamera.DatasetTrn,
                            Name = inputCamera.Name,
                            IsPanorama = inputCamera.IsPanorama,
                            OffsetFromGround = inputCamera.OffsetFromGround,
                            CoordinateSystem = new CoordinateSystem { TglCRSID = createMissionTree.CsibBase64 },
                            OrientationSystem = inputCreateCamera.OrientationSystem
                        });
                    }
                }
                result.Runs.Add(runResult);
            }
        }
        return result;
    }
}
