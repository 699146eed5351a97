/*
 * Builds the REST path under tenants/{tenant}/missions/{mission}/runs for each run operation and
 * hands it to the ApiBase helpers, which log the call, throw MobileMappingException on error
 * statuses and parse JSON into the model types. Every method first checks its string identifiers
 * for null or empty and its body for null, so bad arguments throw before any HTTP call.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Brimeto.Ralvoria.MobileMapping.Sdk.Internal;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Runs;

namespace Brimeto.Ralvoria.MobileMapping.Sdk;

/// <summary>
/// Implementation of the Mobile Mapping Runs API client.
/// </summary>
internal class RunsApi : ApiBase, IRunsApi
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RunsApi" /> class.
	/// </summary>
	/// <param name="mobileMappingApiClient">The Mobile Mapping API client</param>
	/// <param name="logger">The logger instance</param>
	public RunsApi(IMobileMappingApiClient mobileMappingApiClient, ILogger<RunsApi>? logger = null)
		: base(mobileMappingApiClient, logger) { }
	
	/// <summary>
	/// Gathers all runs by letting HandlePagedListAsync call the paged overload with page 0, 1, 2
	/// and so on at size 100; 250 runs take three requests returning 100, 100 and 50 items.
	/// </summary>
	public async Task<List<Run>> ListRunsAsync(string tenantTrn, string missionTrn, CancellationToken cancellationToken)
	{
		ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
		ArgumentException.ThrowIfNullOrEmpty(missionTrn);

		return await HandlePagedListAsync<Run>((pageIndex, pageSize, ct) => ListRunsAsync(tenantTrn, missionTrn, pageIndex, pageSize, ct), cancellationToken);
	}

	/// <summary>
	/// Fetches one page; pageIndex and pageSize go into the query string as given, so the server
	/// decides what an out-of-range value yields.
	/// </summary>
	public async Task<PagedList<Run>> ListRunsAsync(string tenantTrn, string missionTrn, int pageIndex, int pageSize, CancellationToken cancellationToken)
	{
		ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
		ArgumentException.ThrowIfNullOrEmpty(missionTrn);
		
		var requestUri = $"tenants/{tenantTrn}/missions/{missionTrn}/runs?pageIndex={pageIndex}&pageSize={pageSize}";
		return await GetAsync<PagedList<Run>>(requestUri, cancellationToken);
	}

	public async Task<Run> GetRunAsync(string tenantTrn, string missionTrn, string runId, CancellationToken cancellationToken)
	{
		ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
		ArgumentException.ThrowIfNullOrEmpty(missionTrn);
		ArgumentException.ThrowIfNullOrEmpty(runId);

		var requestUri = $"tenants/{tenantTrn}/missions/{missionTrn}/runs/{runId}";
		return await GetAsync<Run>(requestUri, cancellationToken);
	}

	/// <summary>
	/// Posts the CreateRun, including its Crs, and parses the server's RunCreated reply with its Id
	/// and status.
	/// </summary>
	public async Task<RunCreated> CreateRunAsync(string tenantTrn, string missionTrn, CreateRun createRun, CancellationToken cancellationToken)
	{
		ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
		ArgumentException.ThrowIfNullOrEmpty(missionTrn);
		ArgumentNullException.ThrowIfNull(createRun);
		
		var requestUri = $"tenants/{tenantTrn}/missions/{missionTrn}/runs";
		return await PostAsync<RunCreated>(requestUri, createRun, cancellationToken);
	}
	
	/// <summary>
	/// Sends the whole array as one JSON body to the bulk path and parses an array of created runs
	/// from the reply.
	/// </summary>
	public async Task<RunCreated[]> CreateRunsAsync(string tenantTrn, string missionTrn, CreateRun[] createRuns, CancellationToken cancellationToken)
	{
		ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
		ArgumentException.ThrowIfNullOrEmpty(missionTrn);
		ArgumentNullException.ThrowIfNull(createRuns);
		
		var requestUri = $"tenants/{tenantTrn}/missions/{missionTrn}/runs/bulk";
		return await PostAsync<RunCreated[]>(requestUri, createRuns, cancellationToken);
	}

	/// <summary>
	/// Returns nothing; any non-success status surfaces as the exception from DeleteAsync.
	/// </summary>
	public async Task DeleteRunAsync(string tenantTrn, string missionTrn, string runId, CancellationToken cancellationToken)
	{
		ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
		ArgumentException.ThrowIfNullOrEmpty(missionTrn);
		ArgumentException.ThrowIfNullOrEmpty(runId);
		
		var requestUri = $"tenants/{tenantTrn}/missions/{missionTrn}/runs/{runId}";
		await DeleteAsync(requestUri, cancellationToken);
	}

	/// <summary>
	/// Sends only RunPatch's fields as a PATCH and returns the run as the server reports it
	/// afterwards.
	/// </summary>
	public async Task<Run> PatchRunAsync(string tenantTrn, string missionTrn, string runId, RunPatch patchRun, CancellationToken cancellationToken)
	{
		ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
		ArgumentException.ThrowIfNullOrEmpty(missionTrn);
		ArgumentException.ThrowIfNullOrEmpty(runId);
		ArgumentNullException.ThrowIfNull(patchRun);
		
		var requestUri = $"tenants/{tenantTrn}/missions/{missionTrn}/runs/{runId}";
		return await PatchAsync<Run>(requestUri, patchRun, cancellationToken);
	}
}
