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
        DiskIo = 1,
        // the names the jobs use: work on the SDE database runs on the SDE queue, file work on the disk queue
        Background = SDE,
        LongRunning = SDE,
        SynchronizeTrajectory = SDE,
        Import = DiskIo,
        Ui = DiskIo
    }
}
