/*
 * A cancellable job that names its queue, runs on a background thread to produce a JobResult, and
 * receives a result through its completion callback.
 */
namespace Brimeto.Rw.GedoScan2.Core.LongRunningJobs
{
    public interface IBackgroundJob
    {
        JobQueueType Type { get; }
        string Name { get; }
        JobResult RunInBackgroundThread();
        void Cancel();
        void JobCompletionCallback(JobResult result);
    }

    public enum JobQueueType
    {
        SDE = 0,
        DiskIo = 1
    }
}
