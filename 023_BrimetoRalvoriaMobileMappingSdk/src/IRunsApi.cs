using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Runs;

namespace Brimeto.Ralvoria.MobileMapping.Sdk;

/// <summary>
/// Interface for Runs of Mobile Mapping
/// </summary>
public interface IRunsApi
{

    /// <summary>
    /// List Runs
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="missionTrn">The Mission TRN to use for this request</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<List<Run>> ListRunsAsync(string tenantTrn, string missionTrn, CancellationToken cancellationToken = default);


    /// <summary>
    /// List Runs
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="missionTrn">The Mission TRN to use for this request</param>
    /// <param name="pageIndex">The zero-based index of the desired page</param>
    /// <param name="pageSize">The number of items per page (min 1, max 1000, default 30)</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<PagedList<Run>> ListRunsAsync(string tenantTrn, string missionTrn, int pageIndex = 0, int pageSize = 100, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get Run
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="missionTrn">The Mission TRN to use for this request</param>
    /// <param name="runId">The Run ID to use for this request</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<Run> GetRunAsync(string tenantTrn, string missionTrn, string runId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Create a Run
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="missionTrn">The Mission TRN to use for this request</param>
    /// <param name="createRun">The new Run</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<RunCreated> CreateRunAsync(string tenantTrn, string missionTrn, CreateRun createRun, CancellationToken cancellationToken = default);

    /// <summary>
    /// Create multiple Runs
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="missionTrn">The Mission TRN to use for this request</param>
    /// <param name="createRuns">An array of new Runs (max 100)</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<RunCreated[]> CreateRunsAsync(string tenantTrn, string missionTrn, CreateRun[] createRuns, CancellationToken cancellationToken = default);

    /// <summary>
    /// Delete Run
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="missionTrn">The Mission TRN to use for this request</param>
    /// <param name="runId">The Run ID to use for this request</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task DeleteRunAsync(string tenantTrn, string missionTrn, string runId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Update Run Metadata, Frame Set Metadata, Point Cloud Features, Status & Joining Key.
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="missionTrn">The Mission TRN to use for this request</param>
    /// <param name="runId">The Run ID to use for this request</param>
    /// <param name="patchRun">The Company fields to set/reset</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<Run> PatchRunAsync(string tenantTrn, string missionTrn, string runId, RunPatch patchRun, CancellationToken cancellationToken = default);
}
