/*
 * Gives the designer fixed sample states: the SDE queue is active with none pending, and the disk
 * I/O queue is active with three pending.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.LongRunningJobs.JobQueue;

/// <summary>
///     JobQueueView designer
/// </summary>
internal class DesignJobQueuesViewModel : JobQueuesViewModel
{
    public DesignJobQueuesViewModel()
    {
        SdeQueue = new JobQueueState(true, 0);
        DiskIoQueue = new JobQueueState(true, 3);
    }
}
