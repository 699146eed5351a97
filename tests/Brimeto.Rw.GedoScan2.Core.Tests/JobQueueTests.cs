/*
 * Tests the static background job queues. While the queues run, each job's work is executed and
 * its outcome, a value or the exception it threw, reaches the job's completion callback.
 * Enqueueing throws while the queues are down. The first test brackets its work with Initialize
 * and Shutdown, so the queues are down again for the second.
 */
using System;
using System.Threading;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Core.Tests
{
    public class JobQueueTests
    {
        /// <summary>
        /// Runs the given delegate as its work and records the result passed to its completion
        /// callback, setting Completed so the test can wait for it.
        /// </summary>
        private sealed class Job : IBackgroundJob
        {
            private readonly Func<JobResult> _run;
            public readonly ManualResetEventSlim Completed = new ManualResetEventSlim();

            public Job(JobQueueType type, Func<JobResult> run)
            {
                Type = type;
                _run = run;
            }

            public JobQueueType Type { get; }
            public string Name => "test job";
            public JobResult Result { get; private set; }
            public JobResult RunInBackgroundThread() => _run();
            public void Cancel() { }

            public void JobCompletionCallback(JobResult result)
            {
                Result = result;
                Completed.Set();
            }
        }

        [Fact]
        public void QueuedJobsRunOnTheirQueueAndReportTheirResult()
        {
            JobQueues.Initialize();
            try
            {
                var sdeJob = new Job(JobQueueType.SynchronizeTrajectory, () => new JobResult(42));
                // Throws from the job's work; the queue is expected to report this as a failed
                // result that carries the exception.
                var diskJob = new Job(JobQueueType.Import, () => throw new InvalidOperationException("disk full"));
                JobQueues.Enqueue(sdeJob);
                JobQueues.Enqueue(diskJob);

                // Each wait is capped at ten seconds, so a job that never completes fails the test
                // instead of hanging it.
                Assert.True(sdeJob.Completed.Wait(TimeSpan.FromSeconds(10)));
                Assert.True(diskJob.Completed.Wait(TimeSpan.FromSeconds(10)));
                Assert.True(sdeJob.Result.IsSuccess);
                Assert.Equal(42, sdeJob.Result.Result);
                Assert.True(diskJob.Result.HasFailed);
                Assert.Equal("disk full", diskJob.Result.Exception.Message);
            }
            finally
            {
                // In finally so the queues stop even when an assert fails, leaving them down for
                // other tests.
                JobQueues.Shutdown();
            }
        }

        [Fact]
        public void AJobCannotBeQueuedWhileTheQueuesAreDown()
        {
            var job = new Job(JobQueueType.DiskIo, () => JobResult.Done);
            // No Initialize here, so the queues are down and Enqueue must refuse the job.
            Assert.Throws<InvalidOperationException>(() => JobQueues.Enqueue(job));
        }
    }
}
