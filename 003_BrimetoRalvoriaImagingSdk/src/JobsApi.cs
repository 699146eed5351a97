using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Ralvoria.Imaging.Sdk.Internal;
using Brimeto.Ralvoria.Imaging.Sdk.Model;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Constants;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Jobs;

namespace Brimeto.Ralvoria.Imaging.Sdk
{
    /// <summary>
    /// Provides methods for managing asynchronous jobs in the Imaging API.
    /// </summary>
    /// <remarks>This class allows clients to list, retrieve, cancel, or wait for completion of jobs within a
    /// specified tenant and dataset. Jobs represent asynchronous operations initiated in the imaging service and can be
    /// monitored or controlled using the provided methods. Cancellation is supported via standard
    /// async patterns.</remarks>
    internal class JobsApi : ApiBase, IJobsApi
    {
        public JobsApi(IDatasetsApiClient datasetsApiClient) : base(datasetsApiClient)
        { }

        /// <summary>
        /// Retrieves all jobs for a specified tenant and dataset.
        /// </summary>
        /// <param name="tenantTrn">The TRN (Tenant Resource Name) of the tenant. Cannot be null or empty.</param>
        /// <param name="datasetId">The unique identifier of the dataset. Cannot be null or empty.</param>
        /// <param name="options">Optional query options for filtering jobs by type and/or status.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the operation. The default value is CancellationToken.None.</param>
        /// <returns>A list containing all jobs for the specified tenant and dataset. Returns an empty list if no jobs are found.</returns>
        /// <exception cref="ArgumentException">Thrown if tenantTrn or datasetId is null or empty.</exception>
        public async Task<List<Job>> ListJobsAsync(string tenantTrn, string datasetId, JobQueryOptions? options = null, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
            ArgumentException.ThrowIfNullOrEmpty(datasetId);

            return await HandlePagedListAsync<Job>((pageIndex, pageSize, ct) => ListJobsAsync(tenantTrn, datasetId, pageIndex, pageSize, options, ct), cancellationToken);
        }

        /// <summary>
        /// Retrieves a paginated list of jobs for the specified tenant and dataset.
        /// </summary>
        /// <param name="tenantTrn">The TRN (Tenant Resource Name) of the tenant. Cannot be null or empty.</param>
        /// <param name="datasetId">The unique identifier of the dataset. Cannot be null or empty.</param>
        /// <param name="pageIndex">The zero-based index of the page to retrieve.</param>
        /// <param name="pageSize">The maximum number of jobs to return per page.</param>
        /// <param name="options">Optional query options for filtering jobs by type and/or status.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the asynchronous operation.</param>
        /// <returns>A <see cref="PagedList{T}"/> containing the jobs for the specified tenant and dataset. The list represents one
        /// page of results.</returns>
        /// <exception cref="ArgumentException">Thrown if <paramref name="tenantTrn"/> or <paramref name="datasetId"/> is null or empty.</exception>
        public async Task<PagedList<Job>> ListJobsAsync(string tenantTrn, string datasetId, int pageIndex, int pageSize, JobQueryOptions? options = null, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
            ArgumentException.ThrowIfNullOrEmpty(datasetId);

            string _url = $"tenants/{tenantTrn}/datasets/{datasetId}/jobs?pageIndex={pageIndex}&pageSize={pageSize}";

            // Add optional query parameters
            _url += BuildQueryOptionsString(options);

            return await GetAsync<PagedList<Job>>(_url, cancellationToken);
        }

        /// <summary>
        /// Retrieves the details of a specific job by its unique identifier.
        /// </summary>
        /// <param name="tenantTrn">The TRN (Tenant Resource Name) of the tenant. Cannot be null or empty.</param>
        /// <param name="datasetId">The unique identifier of the dataset. Cannot be null or empty.</param>
        /// <param name="jobId">The unique identifier of the job to retrieve.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the asynchronous operation.</param>
        /// <returns>A <see cref="Job"/> object containing the details of the requested job.</returns>
        /// <exception cref="ArgumentException">Thrown if <paramref name="tenantTrn"/> or <paramref name="datasetId"/> is null or empty.</exception>
        /// <exception cref="System.Net.Http.HttpRequestException">Thrown if the request is not successful.</exception>
        public async Task<Job> GetJobAsync(string tenantTrn, string datasetId, Guid jobId, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
            ArgumentException.ThrowIfNullOrEmpty(datasetId);

            string _url = $"tenants/{tenantTrn}/datasets/{datasetId}/jobs/{jobId}";

            return await GetAsync<Job>(_url, cancellationToken);
        }

        /// <summary>
        /// Cancels a job by its JobId.
        /// </summary>
        /// <param name="tenantTrn">The TRN (Tenant Resource Name) of the tenant. Cannot be null or empty.</param>
        /// <param name="datasetId">The unique identifier of the dataset. Cannot be null or empty.</param>
        /// <param name="jobId">The unique identifier of the job to cancel.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the asynchronous operation.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        /// <exception cref="ArgumentException">Thrown when <paramref name="tenantTrn"/> or <paramref name="datasetId"/> is null or empty.</exception>
        public async Task CancelJobAsync(string tenantTrn, string datasetId, Guid jobId, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
            ArgumentException.ThrowIfNullOrEmpty(datasetId);

            string _url = $"tenants/{tenantTrn}/datasets/{datasetId}/jobs/{jobId}";

            await DeleteAsync(_url, cancellationToken);
        }

        /// <summary>
        /// Waits for a job to complete by polling its status until it reaches a terminal state (Completed, Failed, or Cancelled).
        /// </summary>
        /// <param name="tenantTrn">The TRN (Tenant Resource Name) of the tenant. Cannot be null or empty.</param>
        /// <param name="datasetId">The unique identifier of the dataset. Cannot be null or empty.</param>
        /// <param name="jobId">The unique identifier of the job to monitor.</param>
        /// <param name="pollingInterval">The time interval between status checks. Defaults to 5 seconds if not specified.</param>
        /// <param name="timeout">The maximum time to wait for job completion. Defaults to 5 minutes if not specified.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the polling operation.</param>
        /// <returns>The completed job with its final status and result.</returns>
        /// <exception cref="ArgumentException">Thrown if <paramref name="tenantTrn"/> or <paramref name="datasetId"/> is null or empty.</exception>
        /// <exception cref="TimeoutException">Thrown if the job does not complete within the specified timeout period.</exception>
        /// <exception cref="InvalidOperationException">Thrown if the job fails.</exception>
        /// <exception cref="OperationCanceledException">Thrown if the cancellation token is triggered.</exception>
        public async Task<Job> WaitForJobCompletionAsync(string tenantTrn, string datasetId, Guid jobId, TimeSpan? pollingInterval = null, TimeSpan? timeout = null, CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrEmpty(tenantTrn);
            ArgumentException.ThrowIfNullOrEmpty(datasetId);

            // Set default values
            pollingInterval ??= TimeSpan.FromSeconds(5);
            timeout ??= TimeSpan.FromMinutes(5);

            var startTime = DateTime.UtcNow;
            Job currentJob;

            do
            {
                // Check timeout
                if (DateTime.UtcNow - startTime > timeout)
                    throw new TimeoutException($"Job {jobId} did not complete within the timeout period of {timeout.Value.TotalSeconds} seconds.");

                // Get the current job status
                currentJob = await GetJobAsync(tenantTrn, datasetId, jobId, cancellationToken).ConfigureAwait(false);

                // Check if job has reached a terminal state
                if (currentJob.Status == JobStatus.Completed)
                    return currentJob;

                if (currentJob.Status == JobStatus.Failed)
                    throw new InvalidOperationException($"Job {jobId} failed: {currentJob.Message}");

                if (currentJob.Status == JobStatus.Cancelled)
                    return currentJob;

                // If job is still running, wait before next poll
                if (currentJob.Status == JobStatus.Queued || currentJob.Status == JobStatus.Running)
                    await Task.Delay(pollingInterval.Value, cancellationToken);

            } while (!cancellationToken.IsCancellationRequested);

            cancellationToken.ThrowIfCancellationRequested();
            return currentJob; // This should never be reached if cancellationToken is triggered
        }

        /// <summary>
        /// Builds the query options string to append to the API URL.
        /// </summary>
        private static string BuildQueryOptionsString(JobQueryOptions? options)
        {
            if (options == null)
                return string.Empty;

            var queryParts = new List<string>();

            if (options.Type.HasValue)
                queryParts.Add($"type={options.Type.Value}");

            if (options.Status.HasValue)
                queryParts.Add($"status={options.Status.Value}");

            return queryParts.Count > 0 ? "&" + string.Join("&", queryParts) : string.Empty;
        }
    }
}
