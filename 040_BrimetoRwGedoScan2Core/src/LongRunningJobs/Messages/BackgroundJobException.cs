/*
 * Pairs an exception raised by a background job with the job type, as a reportable message;
 * ExceptionType gives the exception's short class name.
 */
using System;

namespace Brimeto.Rw.GedoScan2.Core.LongRunningJobs.Messages
{
    public class BackgroundJobException : IBackgroundJobMessage
    {
        public BackgroundJobException(BackgroundJobType jobType, Exception exception)
        {
            JobType = jobType;
            Exception = exception;
        }

        public BackgroundJobType JobType { get; }

        public Exception Exception { get; }

        public string ExceptionType => Exception.GetType().Name;
    }
}
