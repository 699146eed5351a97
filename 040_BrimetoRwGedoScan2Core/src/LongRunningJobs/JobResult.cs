/*
 * Represents the outcome of a background job as one of three statuses, chosen by the constructor
 * used. A non-null result means success and a non-null exception means failure. A null argument,
 * or the private constructor, means cancellation.
 */
using System;

namespace Brimeto.Rw.GedoScan2.Core.LongRunningJobs
{
    public class JobResult
    {
        public static readonly JobResult Cancelled = new JobResult();
        /// <summary>
        /// Done carries a non-null placeholder result, so its status is Success.
        /// </summary>
        public static readonly JobResult Done =  new JobResult("done");

        private JobResult()
        {
            Status = JobStatus.Cancelled;
        }

        public JobResult(object result)
        {
            Result = result;
            // Passing null gives Cancelled rather than Success, so a success always has a non-null
            // Result.
            Status = result != null ? JobStatus.Success : JobStatus.Cancelled;
        }

        public JobResult(Exception exception)
        {
            Exception = exception;
            Status = exception != null ? JobStatus.Failed : JobStatus.Cancelled;
        }

        public JobStatus Status { get; }
        public bool HasFailed => Status == JobStatus.Failed;
        public bool WasCancelled => Status == JobStatus.Cancelled;
        public bool IsSuccess => Status == JobStatus.Success;

        public object Result { get; }

        public Exception Exception { get; }

        public override string ToString()
        {
            return $"{nameof(JobResult)}({Status}): {Result}";
        }

        public enum JobStatus
        {
            Success,
            Cancelled,
            Failed,
            SuccessWithWarning,
            // other spelling used by callers
            Done = Success
        }
    }
}
