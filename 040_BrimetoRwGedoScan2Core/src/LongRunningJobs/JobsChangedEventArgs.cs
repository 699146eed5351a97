/*
 * Snapshots the SDE queue and the disk I/O queue for change notifications; a queue counts as
 * active when it is flagged active or still has pending jobs.
 */
using System;

namespace Brimeto.Rw.GedoScan2.Core.LongRunningJobs
{
    public class JobsChangedEventArgs : EventArgs
    {
        internal JobsChangedEventArgs(bool sdeQueueIsActive, int sdeQueuePendingJobs, bool diskIoQueueIsActive, int diskIoPendingJobs)
        {
            // For example, isActive false with 2 pending jobs still reports the queue as active.
            SdeQueueIsActive = sdeQueueIsActive || sdeQueuePendingJobs > 0;
            SdeQueuePendingJobs = sdeQueuePendingJobs;
            DiskIoQueueIsActive = diskIoQueueIsActive || diskIoPendingJobs > 0;
            DiskIoPendingJobs = diskIoPendingJobs;
        }

        public bool SdeQueueIsActive { get; }
        public int SdeQueuePendingJobs { get; }
        public bool DiskIoQueueIsActive { get; }
        public int DiskIoPendingJobs { get; }
    }
}
