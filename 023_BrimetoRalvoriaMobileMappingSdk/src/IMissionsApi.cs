using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Missions;

namespace Brimeto.Ralvoria.MobileMapping.Sdk;

/// <summary>
/// Interface for Missions of Mobile Mapping
/// </summary>
public interface IMissionsApi
{
    /// <summary>
    /// List Missions
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<List<Mission>> ListMissionsAsync(string tenantTrn, CancellationToken cancellationToken = default);

    /// <summary>
    /// List Missions
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="pageIndex">The zero-based index of the desired page</param>
    /// <param name="pageSize">The number of items per page (min 1, max 1000, default 30)</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<PagedList<Mission>> ListMissionsAsync(string tenantTrn, int pageIndex, int pageSize, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get Mission
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="missionTrn">The Mission TRN to use for this request</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<Mission> GetMissionAsync(string tenantTrn, string missionTrn, CancellationToken cancellationToken = default);

    /// <summary>
    /// Create a Mission 
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="createMission">The new Mission</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<MissionWithUpload> CreateMissionAsync(string tenantTrn, CreateMission createMission, CancellationToken cancellationToken = default);

    /// <summary>
    /// Delete Mission
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="missionTrn">The Mission TRN to use for this request</param>
    /// <param name="permanent">Whether or not to permanently remove the mission and run data</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task DeleteMissionAsync(string tenantTrn, string missionTrn, bool permanent = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Update Mission Metadata, Site Transforms
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="missionTrn">The Mission TRN to use for this request</param>
    /// <param name="patchMission">The Company fields to set/reset</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<Mission> PatchMissionAsync(string tenantTrn, string missionTrn, MissionPatch patchMission, CancellationToken cancellationToken = default);

    /// <summary>
    /// Create a Mission Tree
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="createMissionTree">The Mission Tree to be created</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<MissionTree> CreateMissionTreeAsync(string tenantTrn, CreateMissionTree createMissionTree, CancellationToken cancellationToken = default);

    /// <summary>
    /// Move mission to "processed" state (removing it from mobile phones, available for download)
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="missionTrn">The Mission TRN to use for this request</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task CompleteMissionAsync(string tenantTrn, string missionTrn, CancellationToken cancellationToken = default);
}
