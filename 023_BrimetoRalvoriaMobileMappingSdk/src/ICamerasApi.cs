using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Cameras;

namespace Brimeto.Ralvoria.MobileMapping.Sdk;

/// <summary>
/// Interface for Cameras of Mobile Mapping
/// </summary>
public interface ICamerasApi
{

    /// <summary>
    /// Get Camera
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="missionTrn">The Mission TRN to use for this request</param>
    /// <param name="runId">The Run ID to use for this request</param>
    /// <param name="cameraId">The Camera ID to use for this request</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<Camera> GetCameraAsync(string tenantTrn, string missionTrn, string runId, string cameraId, CancellationToken cancellationToken = default);

    /// <summary>
    /// List Cameras
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="missionTrn">The Mission TRN to use for this request</param>
    /// <param name="runId">The Run ID to use for this request</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<List<Camera>> ListCamerasAsync(string tenantTrn, string missionTrn, string runId, CancellationToken cancellationToken = default);

    /// <summary>
    /// List Cameras
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="missionTrn">The Mission TRN to use for this request</param>
    /// <param name="runId">The Run ID to use for this request</param>
    /// <param name="pageIndex">The zero-based index of the desired page</param>
    /// <param name="pageSize">The number of items per page (min 1, max 1000, default 30)</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<PagedList<Camera>> ListCamerasAsync(string tenantTrn, string missionTrn, string runId, int pageIndex, int pageSize, CancellationToken cancellationToken = default);

    /// <summary>
    /// Create a Camera
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="missionTrn">The Mission TRN to use for this request</param>
    /// <param name="runId">The Run ID to use for this request</param>
    /// <param name="createCamera">The new Camera</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<CameraCreated> CreateCameraAsync(string tenantTrn, string missionTrn, string runId, CreateCamera createCamera, CancellationToken cancellationToken = default);

    /// <summary>
    /// Create Multiple Cameras
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="missionTrn">The Mission TRN to use for this request</param>
    /// <param name="runId">The Run ID to use for this request</param>
    /// <param name="createCameras">An array of new Cameras (max 100)</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<CameraCreated[]> CreateCamerasAsync(string tenantTrn, string missionTrn, string runId, CreateCamera[] createCameras, CancellationToken cancellationToken = default);

    /// <summary>
    /// Delete Camera
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="missionTrn">The Mission TRN to use for this request</param>
    /// <param name="runId">The Run ID to use for this request</param>
    /// <param name="cameraId">The Camera ID to use for this request</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task DeleteCameraAsync(string tenantTrn, string missionTrn, string runId, string cameraId, CancellationToken cancellationToken = default);
}
