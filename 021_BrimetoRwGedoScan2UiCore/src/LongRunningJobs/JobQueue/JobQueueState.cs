/*
 * Immutable snapshot of one job queue for display; an inactive queue always reports zero pending
 * jobs, and Jobs adds the running job, so active with 3 pending gives 4.
 */
using System;

namespace Brimeto.Rw.GedoScan2.Ui.Core.LongRunningJobs.JobQueue;

/// <summary>
///     View representation of JobQueueStatus
/// </summary>
public class JobQueueState
{
    public JobQueueState(bool isActive, int pendingJobs)
    {
        if (pendingJobs < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(pendingJobs));
        }

        IsActive = isActive;
        PendingJobs = isActive ? pendingJobs : 0;
    }

    public bool IsActive { get; }

    public bool HasPendingJobs => PendingJobs > 0;

    public int PendingJobs { get; }

    public int Jobs => IsActive ? PendingJobs + 1 : 0;
}
