/*
 * Turns tenant-scoped dataset operations into relative request paths and passes them to the
 * inherited GetAsync, PostAsync and DeleteAsync helpers, which return typed results. Every public
 * method checks its arguments before it builds a path. Listing and querying each come in two
 * overloads. The paged overload fetches one page. The other passes a lambda to
 * HandlePagedListAsync and gets a plain List back; the lambda takes a page index, page size and
 * token and calls the paged overload. Listing puts paging in the query string of a GET, while
 * querying sends the filter and paging in a POST body.
 */
using Brimeto.Ralvoria.Imaging.Sdk.Internal;
using Brimeto.Ralvoria.Imaging.Sdk.Model;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Datasets;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Jobs;

namespace Brimeto.Ralvoria.Imaging.Sdk;

/// <summary>
/// Implementation of the Datasets API.
/// </summary>
internal class DatasetsApi(IDatasetsApiClient datasetsApiClient) : ApiBase(datasetsApiClient), IDatasetsApi
{
    /// <summary>
    /// List datasets in tenant.
    /// </summary>
    /// <param name="tenantTrn">TRN of CS tenant.</param>
    /// <param name="cancellationToken">Optional cancellation token.</param>
    /// <returns>List of datasets in the tenant.</returns>
    /// <exception cref="ArgumentException">If tenantTrn is null or empty.</exception>
    /// <exception cref="HttpRequestException">If an error occurs during the API request.</exception>
    /// <exception cref="OperationCanceledException">If the request is cancelled.</exception>
    public async Task<List<Dataset>> ListDatasetsAsync(string tenantTrn, CancellationToken cancellationToken)
    {
        // The tenant is checked once here, before HandlePagedListAsync starts. The paged overload
        // checks it again for each page it is asked for.
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);

        // The lambda captures tenantTrn and forwards the page index, size and token that
        // HandlePagedListAsync supplies. Every page therefore goes through the paged overload with
        // the same tenant.
        return await HandlePagedListAsync((pageIndex, pageSize, ct)
                => ListDatasetsAsync(tenantTrn, pageIndex, pageSize, ct),
            cancellationToken);
    }

    /// <summary>
    /// List datasets in tenant.
    /// </summary>
    /// <param name="tenantTrn">TRN of CS tenant.</param>
    /// <param name="pageIndex">Zero-based index of the page to retrieve.</param>
    /// <param name="pageSize">Number of items per page.</param>
    /// <param name="cancellationToken">Optional cancellation token.</param>
    /// <returns>List of datasets available in the tenant.</returns>
    /// <exception cref="ArgumentException">If tenantTrn is null or empty.</exception>
    /// <exception cref="HttpRequestException">If an error occurs during the API request.</exception>
    /// <exception cref="OperationCanceledException">If the request is cancelled.</exception>
    public async Task<PagedList<Dataset>> ListDatasetsAsync(string tenantTrn,
        int pageIndex,
        int pageSize,
        CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);

        // pageIndex and pageSize are not checked here and are sent as given. For example, tenant
        // "t1", page 0 and size 50 give "tenants/t1/datasets?pageIndex=0&pageSize=50".
        var path = $"tenants/{tenantTrn}/datasets?pageIndex={pageIndex}&pageSize={pageSize}";

        // The response body is read as a single page of datasets.
        return await GetAsync<PagedList<Dataset>>(path, cancellationToken);
    }

    /// <summary>
    /// Get Dataset by ID.
    /// </summary>
    /// <param name="tenantTrn">TRN of CS tenant.</param>
    /// <param name="datasetId">ID to identify the dataset.</param>
    /// <param name="cancellationToken">Optional cancellation token.</param>
    /// <returns>Requested dataset in the tenant.</returns>
    /// <exception cref="ArgumentException">If tenantTrn or datasetId is null or empty.</exception>
    /// <exception cref="HttpRequestException">If an error occurs during the API request.</exception>
    /// <exception cref="OperationCanceledException">If the request is cancelled.</exception>
    public async Task<Dataset> GetDatasetAsync(string tenantTrn, string datasetId, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        // datasetId becomes a path segment, so an empty value would change which resource the path
        // names. It is rejected before any path is built.
        ArgumentException.ThrowIfNullOrEmpty(datasetId);

        // For example, tenant "t1" and dataset "d7" give "tenants/t1/datasets/d7".
        // DeleteDatasetAsync builds the same path and uses a different verb.
        var path = $"tenants/{tenantTrn}/datasets/{datasetId}";

        return await GetAsync<Dataset>(path, cancellationToken);
    }

    /// <summary>
    /// Create a new dataset. A POST to this endpoint with the path of an existing dataset in the request body
    /// will instruct the Core Imaging backend storage to onboard an existing dataset.
    /// This is typically an existing tileset already in S3 for example or a set of image files to be found automatically in a folder.
    /// </summary>
    /// <param name="tenantTrn">TRN of CS tenant.</param>
    /// <param name="createDataset">CreateDataset request object.</param>
    /// <param name="cancellationToken">Optional cancellation token.</param>
    /// <returns>The dataset created.</returns>
    /// <exception cref="ArgumentException">If tenantTrn is null or empty.</exception>
    /// <exception cref="ArgumentNullException">If createDataset is null.</exception>
    /// <exception cref="HttpRequestException">If an error occurs during the API request.</exception>
    /// <exception cref="OperationCanceledException">If the request is cancelled.</exception>
    public async Task<Dataset> CreateDatasetAsync(string tenantTrn,
        CreateDataset createDataset,
        CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        // createDataset is sent as the request body, so it must be present before the call is
        // made.
        ArgumentNullException.ThrowIfNull(createDataset);

        var path = $"tenants/{tenantTrn}/datasets";

        // The POST goes to the collection path, and the response is read as the newly created
        // Dataset.
        return await PostAsync<Dataset>(path, createDataset, cancellationToken);
    }

    /// <summary>
    /// Delete a dataset.
    /// </summary>
    /// <param name="tenantTrn">TRN of CS tenant.</param>
    /// <param name="datasetId">ID to identify the dataset.</param>
    /// <param name="cancellationToken">Optional cancellation token.</param>
    /// <returns>A completed task upon success.</returns>
    /// <exception cref="ArgumentException">If tenantTrn or datasetId is null or empty.</exception>
    /// <exception cref="HttpRequestException">If an error occurs during the API request.</exception>
    /// <exception cref="OperationCanceledException">If the request is cancelled.</exception>
    public async Task DeleteDatasetAsync(string tenantTrn,
        string datasetId,
        CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(datasetId);

        // This is the same path GetDatasetAsync uses. Only the DELETE verb separates removal from
        // retrieval.
        var path = $"tenants/{tenantTrn}/datasets/{datasetId}";

        // No response body is read. The task completes when DeleteAsync completes and faults if it
        // throws.
        await DeleteAsync(path, cancellationToken);
    }

    /// <summary>
    /// Ingest dataset into KAZO database for spatial querying.
    /// </summary>
    /// <param name="tenantTrn">TRN of CS tenant.</param>
    /// <param name="datasetId">ID for dataset.</param>
    /// <param name="cancellationToken">Optional cancellation token.</param>
    /// <returns>Job responsible for dataset ingestion.</returns>
    /// <exception cref="ArgumentException">If tenantTrn or datasetId is null or empty.</exception>
    /// <exception cref="HttpRequestException">If an error occurs during the API request.</exception>
    /// <exception cref="OperationCanceledException">If the request is cancelled.</exception>
    public async Task<Job> IngestDatasetAsync(string tenantTrn,
        string datasetId,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
        ArgumentException.ThrowIfNullOrEmpty(datasetId);

        // For example, tenant "t1" and dataset "d7" give "tenants/t1/datasets/d7/ingest".
        var path = $"tenants/{tenantTrn}/datasets/{datasetId}/ingest";

        // The endpoint is identified by its path alone. An empty anonymous object is posted as the
        // body, and System.Text.Json serializes it as {}. The response is read as the Job that
        // performs the ingestion.
        return await PostAsync<Job>(path, new { }, cancellationToken);
    }

    /// <summary>
    /// Query datasets by attributes.
    /// </summary>
    /// <param name="tenantTrn">TRN of CS tenant.</param>
    /// <param name="query">The dataset query object.</param>
    /// <param name="cancellationToken">Optional cancellation token.</param>
    /// <returns>List of datasets in the tenant that match the provided query.</returns>
    /// <exception cref="ArgumentException">If tenantTrn is null or empty.</exception>
    /// <exception cref="HttpRequestException">If an error occurs during the API request.</exception>
    /// <exception cref="OperationCanceledException">If the request is cancelled.</exception>
    public async Task<List<Dataset>> QueryDatasetsAsync(string tenantTrn,
        DatasetQueryFilter? query = null,
        CancellationToken cancellationToken = default)
    {
        // Only the tenant is checked. A null query is allowed and is passed through unchanged to
        // every page request.
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);

        // The lambda captures both tenantTrn and query, so every page is fetched with the same
        // filter.
        return await HandlePagedListAsync((pageIndex, pageSize, ct)
            => QueryDatasetsAsync(tenantTrn, query, pageIndex, pageSize, ct), cancellationToken);
    }

    /// <summary>
    /// Query datasets by attributes.
    /// </summary>
    /// <param name="tenantTrn">TRN of CS tenant.</param>
    /// <param name="query">The dataset query object.</param>
    /// <param name="pageIndex">Zero-based index of the page to retrieve.</param>
    /// <param name="pageSize">Number of items per page.</param>
    /// <param name="cancellationToken">Optional cancellation token.</param>
    /// <returns>List of datasets in the tenant that match the provided query.</returns>
    /// <exception cref="ArgumentException">If tenantTrn is null or empty.</exception>
    /// <exception cref="HttpRequestException">If an error occurs during the API request.</exception>
    /// <exception cref="OperationCanceledException">If the request is cancelled.</exception>
    public async Task<PagedList<Dataset>> QueryDatasetsAsync(string tenantTrn,
        DatasetQueryFilter? query,
        int pageIndex,
        int pageSize,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(tenantTrn);

        // Unlike listing, this path has no query string. Paging travels in the request body
        // instead.
        var path = $"tenants/{tenantTrn}/datasets/query";

        // The filter and paging values are wrapped in one DatasetQuery body. When query is null,
        // the Query property is null and only the paging values carry data.
        var datasetQuery = new DatasetQuery
        {
            Query = query,
            PageIndex = pageIndex,
            PageSize = pageSize
        };

        // The request is a POST because it sends a body. The response is read as one page of
        // matching datasets, the same shape that listing returns.
        return await PostAsync<PagedList<Dataset>>(path, datasetQuery, cancellationToken);
    }
}
