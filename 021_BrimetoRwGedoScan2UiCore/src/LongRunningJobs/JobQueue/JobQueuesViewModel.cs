/*
 * Mirrors the two background job queues for the view. The constructor subscribes to the static
 * JobQueues.JobsChanged event, and each event replaces both queue states with new snapshots built
 * from its arguments. The setters then notify the view, including IsAnyQueueActive, which depends
 * on both queues.
 */
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Core.LongRunningJobs.JobQueue;

/// <summary>
///     JobsQueueViewModel
/// </summary>
public class JobQueuesViewModel : ViewModelBase
{
    private JobQueueState _sdeQueue = new(false, 0);
    private JobQueueState _diskIoQueue = new(false, 0);

    public JobQueuesViewModel()
    {
        JobQueues.JobsChanged += JobQueuesOnJobsChanged;
    }

    public JobQueueState SdeQueue
    {
        get => _sdeQueue;
        set
        {
            // JobQueueState does not override equality, so this is a reference check and every
            // fresh snapshot raises notifications even when nothing changed.
            if (_sdeQueue != value)
            {
                _sdeQueue = value;
                OnPropertyChanged(nameof(SdeQueue));
                OnPropertyChanged(nameof(IsAnyQueueActive));
            }
        }
    }

    public JobQueueState DiskIoQueue
    {
        get => _diskIoQueue;
        set
        {
            if (_diskIoQueue != value)
            {
                _diskIoQueue = value;
                OnPropertyChanged(nameof(DiskIoQueue));
                OnPropertyChanged(nameof(IsAnyQueueActive));
            }
        }
    }

    public bool IsAnyQueueActive => SdeQueue.IsActive || DiskIoQueue.IsActive;

    private void JobQueuesOnJobsChanged(object sender, JobsChangedEventArgs e)
    {
        if (e == null)
        {
            return;
        }

        SdeQueue = new JobQueueState(e.SdeQueueIsActive, e.SdeQueuePendingJobs);
        DiskIoQueue = new JobQueueState(e.DiskIoQueueIsActive, e.DiskIoPendingJobs);
    }
}
