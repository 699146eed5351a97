/*
 * Declares the dataset operations of a tenant, each addressed by a tenant TRN: listing and
 * querying, reading, creating, deleting and starting ingestion. Listing and querying come in
 * pairs: one overload returns a whole List, the other one PagedList page chosen by pageIndex and
 * pageSize.
 */
using Brimeto.Ralvoria.Imaging.Sdk.Model;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Datasets;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Jobs;

namespace Brimeto.Ralvoria.Imaging.Sdk;

/// <summary>
/// Datasets API.
/// </summary>
public interface IDatasetsApi
{
    Task<List<Dataset>> ListDatasetsAsync(string tenantTrn, CancellationToken cancellationToken);

    Task<PagedList<Dataset>> ListDatasetsAsync(string tenantTrn, int pageIndex, int pageSize, CancellationToken cancellationToken);

    Task<Dataset> GetDatasetAsync(string tenantTrn, string datasetId, CancellationToken cancellationToken);

    Task<Dataset> CreateDatasetAsync(string tenantTrn, CreateDataset createDataset, CancellationToken cancellationToken);

    Task DeleteDatasetAsync(string tenantTrn, string datasetId, CancellationToken cancellationToken);

    /// <summary>
    /// Ingestion runs as a job; the returned Job can be followed through IJobsApi.
    /// </summary>
    Task<Job> IngestDatasetAsync(string tenantTrn, string datasetId, CancellationToken cancellationToken = default);

    Task<List<Dataset>> QueryDatasetsAsync(string tenantTrn, DatasetQueryFilter? query = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// The filter, page index and page size here match the three fields of DatasetQuery.
    /// </summary>
    Task<PagedList<Dataset>> QueryDatasetsAsync(string tenantTrn, DatasetQueryFilter? query, int pageIndex, int pageSize, CancellationToken cancellationToken = default);
}
