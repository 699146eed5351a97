using System;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Constants;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Jobs
{
    public class Job
    {
        /// <summary>
        /// The unique guid of the job.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The job type.
        /// </summary>
        public JobType Type { get; set; }

        /// <summary>
        /// GUID of the user who started the job.
        /// </summary>
        public string? CreatedBy { get; set; }

        /// <summary>
        /// When the job was started.
        /// </summary>
        public DateTimeOffset CreatedAt { get; set; }

        /// <summary>
        /// The job status.
        /// </summary>
        public JobStatus Status { get; set; }

        /// <summary>
        /// The current job message. If the job was successful, this will be left empty. If the job failed, the status report with the remaining failed tasks. Any failure reasons can be found in the individual tasks.
        /// </summary>
        public string Message { get; set; }
    }
}
