using System;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Constants;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Jobs
{
    /// <summary>
    /// Represents query options that can be specified when making a request for API Endpoints that allow listing Jobs.
    /// </summary>
    public class JobQueryOptions
    {
        /// <summary>
        /// Nullable property representing the type of job to filter job results by.
        /// </summary>
        public JobType? Type { get; set; }

        /// <summary>
        /// Nullable property representing the status of job to filter job results by.
        /// </summary>
        public JobStatus? Status { get; set; }
    }
}
