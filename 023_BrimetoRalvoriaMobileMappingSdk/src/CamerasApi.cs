/*
 * Calls the mobile mapping REST endpoints for cameras that belong to one run of one mission of one
 * tenant, building each request path from those identifiers and passing it to the inherited
 * GetAsync, PostAsync or DeleteAsync helpers. Every method checks its string identifiers first, so
 * a null or empty one throws before any request goes out. The list method without paging hands the
 * paged overload to HandlePagedListAsync as a delegate, so both overloads share one path format.
 * The class keeps no state of its own beyond what the base constructor takes.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Ralvoria.MobileMapping.Sdk.Internal;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Cameras;

namespace Brimeto.Ralvoria.MobileMapping.Sdk;

internal class CamerasApi : ApiBase, ICamerasApi
{
    /// <summary>
    /// The logger may be null and is passed to the base class unchanged.
    /// </summary>
    public CamerasApi(IMobileMappingApiClient mobileMappingApiClient, ILogger<CamerasApi>? logger = null) : base(mobileMappingApiClient, logger) { }

    /// <inheritdoc />
    public async Task<List<Camera>> ListCamerasAsync(string tenantTrn, string missionTrn, string runId, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(missionTrn);
        ArgumentException.ThrowIfNullOrEmpty(runId);


        // HandlePagedListAsync supplies the page index, page size and token to this lambda, which
        // calls the paged overload below, so the identifiers captured here are reused for every
        // page fetched.
        return await HandlePagedListAsync<Camera>(
            (pageIndex, pageSize, ct) => ListCamerasAsync(tenantTrn, missionTrn, runId, pageIndex, pageSize, ct),
            cancellationToken
        );
    }

    /// <inheritdoc />
    public async Task<PagedList<Camera>> ListCamerasAsync(string tenantTrn, string missionTrn, string runId, int pageIndex, int pageSize, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(missionTrn);
        ArgumentException.ThrowIfNullOrEmpty(runId);

        // Paging values go in the query string; for example, page index 2 with page size 50 yields
        // .../runs/{runId}/cameras?pageIndex=2&pageSize=50.
        var path = $"tenants/{tenantTrn}/missions/{missionTrn}/runs/{runId}/cameras?pageIndex={pageIndex}&pageSize={pageSize}";
        return await GetAsync<PagedList<Camera>>(path, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<Camera> GetCameraAsync(string tenantTrn, string missionTrn, string runId, string cameraId, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(cameraId);
        ArgumentException.ThrowIfNullOrEmpty(missionTrn);
        ArgumentException.ThrowIfNullOrEmpty(runId);

        var path = $"tenants/{tenantTrn}/missions/{missionTrn}/runs/{runId}/cameras/{cameraId}";
        return await GetAsync<Camera>(path, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<CameraCreated> CreateCameraAsync(string tenantTrn, string missionTrn, string runId, CreateCamera createCamera, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(missionTrn);
        ArgumentException.ThrowIfNullOrEmpty(runId);
        ArgumentNullException.ThrowIfNull(createCamera);

        var path = $"tenants/{tenantTrn}/missions/{missionTrn}/runs/{runId}/cameras";
        return await PostAsync<CameraCreated>(path, createCamera, cancellationToken);
    }
    
    /// <inheritdoc />
    public async Task<CameraCreated[]> CreateCamerasAsync(string tenantTrn, string missionTrn, string runId, CreateCamera[] createCameras, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(missionTrn);
        ArgumentException.ThrowIfNullOrEmpty(runId);
        ArgumentNullException.ThrowIfNull(createCameras);

        // The whole array is sent in one POST to the bulk endpoint, and the response is read as an
        // array of created cameras. An empty array is not rejected here.
        var path = $"tenants/{tenantTrn}/missions/{missionTrn}/runs/{runId}/cameras/bulk";
        return await PostAsync<CameraCreated[]>(path, createCameras, cancellationToken);
    }

    /// <inheritdoc />
    public async Task DeleteCameraAsync(string tenantTrn, string missionTrn, string runId, string cameraId, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(missionTrn);
        ArgumentException.ThrowIfNullOrEmpty(runId);
        ArgumentException.ThrowIfNullOrEmpty(cameraId);

        var path = $"tenants/{tenantTrn}/missions/{missionTrn}/runs/{runId}/cameras/{cameraId}";
        await DeleteAsync(path, cancellationToken);
    }
}
