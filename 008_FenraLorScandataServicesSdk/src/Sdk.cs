/*
 * Declares the service-area interfaces that IClient exposes, and the UserValidity result of an
 * authorization check. Every operation is asynchronous and keyed by project id. The nested areas
 * (tilesets, ingestions, stations and image datasets) also take a point cloud id, while exports
 * are keyed by project alone. UserValidity is also carried by ProjectPermission.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Azure.Core.Serialization;
using Azure.Storage.DataMovement;
using Azure.Storage.DataMovement.Blobs;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Retry;
using FenraLor.ScandataServices.Sdk.Inner;
using FenraLor.ScandataServices.Sdk.Model;

namespace FenraLor.ScandataServices.Sdk
{
    /// <summary>
    /// Valid is the first member, so a default or unset UserValidity reads as Valid. The remaining
    /// members each name a distinct outcome other than Valid.
    /// </summary>
    public enum UserValidity
    {
        Valid,
        AdminRoleRequired,
        InsufficientRole,
        LicenseRequired,
        ValidationFailed,
        QuotaExceeded,
        NoAccess
    }

    public interface IProjectsAPI
    {
        Task<IEnumerable<Model.Project>> ListAsync(string? nameLike = null);
        /// <summary>
        /// Same as ListAsync, but limited to the given region.
        /// </summary>
        Task<IEnumerable<Model.Project>> ListByRegionAsync(string region, string? nameLike = null);
        Task<Model.Project> GetAsync(string projectId);
        Task<Model.Project> AddAsync(string projectId);
        Task<bool> RemoveAsync(string projectId);
        Task<Model.ProjectQuota> GetQuotaAsync(string projectId);
        /// <summary>
        /// Returns a UserValidity rather than a bool, so callers can tell which outcome applied.
        /// </summary>
        Task<UserValidity> IsUserAuthorizedAsync(string projectId);
    }

    public interface IRegionsAPI
    {
        Task<IEnumerable<Model.Region>> ListAsync();
    }

    public interface ITilesetsAPI
    {
        Task<IEnumerable<Model.Tileset>> ListAsync(string projectId, string pointcloudId);
        Task<Model.Tileset> GetAsync(string projectId, string pointcloudId, string tilesetId);
    }

    public interface IExportsAPI
    {
        Task<Model.Export> AddAsync(string projectId, Model.ExportCreationRequest creationRequest);
        Task<Model.Export> GetAsync(string projectId, string exportId);
    }

    public interface IIngestionsAPI 
    {
        Task<Model.Ingestion> AddAsync(string projectId, string pointcloudId, Model.IngestionCreationRequest creationRequest);
        Task<Model.Ingestion> GetAsync(string projectId, string pointcloudId, string ingestionId);
    }

    public interface IStationsAPI
    {
        /// <summary>
        /// Paged like the point cloud listings: page index 0 and page size 100 unless the caller
        /// gives other values.
        /// </summary>
        Task<Model.PageData<Model.Station>> ListStationsAsync(string projectId, string pointcloudId, int pageIndex = 0, int pageSize = 100);
        
        /// <summary>
        /// Marked obsolete in favour of AddStationsAsync, which takes and returns the same types.
        /// </summary>
        [Obsolete("Use AddStationsAsync instead.")]
        Task<IEnumerable<Model.Station>> UpdateStationsAsync(string projectId, string pointcloudId, IEnumerable<Model.StationCreateRequest> stationCreateRequest);
        
        Task<IEnumerable<Model.Station>> AddStationsAsync(string projectId, string pointcloudId, IEnumerable<Model.StationCreateRequest> stationCreateRequest);
    }

    public interface IImageDatasetsAPI
    {
        /// <summary>
        /// Creates several image datasets in one call and returns them. Removal instead works on
        /// one dataset id at a time and reports the outcome as a bool.
        /// </summary>
        Task<IEnumerable<Model.ImageDataset>> AddImageDatasetsAsync(string projectId, string pointcloudId, IEnumerable<ImageDatasetCreationRequest> creationRequests);
        Task<bool> RemoveImageDatasetAsync(string projectId, string pointcloudId, string imageDatasetId);
    }
}
