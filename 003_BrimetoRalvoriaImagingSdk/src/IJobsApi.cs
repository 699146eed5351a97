/*
 * Declares the job operations of a dataset, each addressed by tenant TRN and dataset id: listing
 * jobs as a whole list or one page, reading one job, cancelling it and waiting for it to finish.
 */
using Brimeto.Ralvoria.Imaging.Sdk.Model;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Jobs;

namespace Brimeto.Ralvoria.Imaging.Sdk;

/// <summary>
/// Jobs API: the asynchronous operations of a dataset.
/// </summary>
public interface IJobsApi
{
    Task<List<Job>> ListJobsAsync(string tenantTrn, string datasetId, JobQueryOptions? options = null, CancellationToken cancellationToken = default);

    Task<PagedList<Job>> ListJobsAsync(string tenantTrn, string datasetId, int pageIndex, int pageSize, JobQueryOptions? options = null, CancellationToken cancellationToken = default);

    Task<Job> GetJobAsync(string tenantTrn, string datasetId, Guid jobId, CancellationToken cancellationToken = default);

    Task CancelJobAsync(string tenantTrn, string datasetId, Guid jobId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The polling interval and the timeout are both optional and default to null.
    /// </summary>
    Task<Job> WaitForJobCompletionAsync(string tenantTrn, string datasetId, Guid jobId, TimeSpan? pollingInterval = null, TimeSpan? timeout = null, CancellationToken cancellationToken = default);
}
