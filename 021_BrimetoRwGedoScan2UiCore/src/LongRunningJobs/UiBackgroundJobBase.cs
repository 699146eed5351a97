/*
 * Base for jobs that run on a background thread while a view shows their progress and lets the
 * user cancel them. A derived job works in RunInBackgroundThread, reports through
 * ProgressCallback, watches CancellationToken and collects Warnings, and JobCompletionCallback
 * hands the result to OnCompleted on the UI dispatcher. A job counts as pending until its first
 * progress report marks it running.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using log4net;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs.Messages;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Core.LongRunningJobs;

public abstract class UiBackgroundJobBase : ViewModelBase, IGuiBackgroundJob, IBackgroundJob
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(UiBackgroundJobBase).Name);
    private readonly CancellationTokenSource _cancellationTokenSource;
    private bool _isRunning;
    /// <summary>
    /// -1 means nothing has been reported yet, so any first report of 0 or more is accepted.
    /// </summary>
    private int _progress = -1;

    protected UiBackgroundJobBase(JobQueueType type, string name)
    {
        Warnings = new List<BackgroundJobWarning>();
        _cancellationTokenSource = new CancellationTokenSource();
        Type = type;
        Name = name;

        // Progress<int> runs the callback on the synchronization context captured here, so
        // creating the job on the UI thread keeps the property notifications on that thread.
        ProgressCallback = new Progress<int>(i => { Progress = i; });
    }

    public JobQueueType Type { get; }
    public string Name { get; }

    public void Cancel()
    {
        Logger.InfoFormat("Cancel {0}", Name);

        // If the queue still held the job, it is completed here as cancelled; otherwise only the
        // token is signalled and the job's code must notice it.
        var wasRemoved = JobQueues.Remove(this);
        if (wasRemoved)
        {
            JobCompletionCallback(JobResult.Cancelled);
        }
        else
        {
            _cancellationTokenSource.Cancel();
        }
    }

    public void JobCompletionCallback(JobResult result)
    {
        switch (result.Status)
        {
            case JobResult.JobStatus.Success:
            case JobResult.JobStatus.SuccessWithWarning:
            case JobResult.JobStatus.Cancelled:
            case JobResult.JobStatus.Failed:
                Logger.InfoFormat("Completed {0}", Name);

                Action jobCompleted = () => { OnCompleted(result); };

                // BeginInvoke queues OnCompleted on the UI dispatcher and returns at once; a failed
                // job completes too, so OnCompleted can show its error.
                Application.Current.Dispatcher.BeginInvoke(jobCompleted);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    protected IProgress<int> ProgressCallback { get; }

    protected CancellationToken CancellationToken => _cancellationTokenSource.Token;

    public abstract JobResult RunInBackgroundThread();

    public abstract void OnCompleted(JobResult result);

    protected List<BackgroundJobWarning> Warnings { get; }

    public bool IsRunning
    {
        get => _isRunning;

        private set
        {
            if (_isRunning != value)
            {
                _isRunning = value;
                OnPropertyChanged(nameof(IsRunning));
                OnPropertyChanged(nameof(IsPending));
            }
        }
    }

    public bool IsPending => !_isRunning;

    public int Progress
    {
        get => _progress;

        private set
        {
            // Reports only rise: at 40, a late 35 is dropped, while another 40 is accepted and
            // raises the notifications again.
            if (value < _progress)
            {
                // ignore progress updates that are lower than the current one
                return;
            }

            _progress = value;

            OnPropertyChanged(nameof(Progress));

            // since Progress is our only way to measure 
            IsRunning = true;
        }
    }

    public ICommand CancelCommand =>
        new DelegateCommand(
                _ => { Cancel(); },
                "CancelCommand"
            )
            ;

    public override string ToString()
    {
        return Name;
    }

    /// <summary>
    /// After this, Cancel or reading CancellationToken throws ObjectDisposedException.
    /// </summary>
    public void Dispose()
    {
        _cancellationTokenSource.Dispose();
    }
}
