/*
 * Wraps one online project so a view can show its id, name, region, load status and storage quota.
 * The constructor starts loading the quota at once and wraps that task in an AsyncProperty. On the
 * first change of the task's Status, the view model raises change notifications for its own
 * Status, Quota and QuotaUsedByAccount. Those three properties read the task's state each time
 * they are asked, so before the load ends Status is Loading and both sizes are default.
 */
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.ScanDataSdk;
using Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.ScanDataSdk.Exceptions;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.StartUploadDialog.Controls;

public sealed class BrimetoConnectProjectViewModel : ViewModelBase
{
    private readonly BrimetoConnectProject _project;

    public BrimetoConnectProjectViewModel(BrimetoConnectProject project)
    {
        _project = project ?? throw new ArgumentNullException(nameof(project));

        QuotaTask = new AsyncProperty<BrimetoConnectProjectQuota>(project.LoadQuotaAsync());

        QuotaTask.PropertyChanged += QuotaTaskOnPropertyChanged;
    }

    public string ProjectId => _project.Id;

    public string Name => _project.Name;

    public string ConnectRegion => _project.ConnectRegion;

    public AsyncProperty<BrimetoConnectProjectQuota> QuotaTask { get; }

    private void QuotaTaskOnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(AsyncProperty<BrimetoConnectProjectQuota>.Status))
        {
            return;
        }

        // Unsubscribing on the first Status change means only that change is forwarded, and the
        // handler cannot fire again for this task.
        QuotaTask.PropertyChanged -= QuotaTaskOnPropertyChanged;

        // Notify other properties
        OnPropertyChanged(nameof(Status));
        OnPropertyChanged(nameof(Quota));
        OnPropertyChanged(nameof(QuotaUsedByAccount));
    }

    public BrimetoConnectProjectStatus Status
    {
        get
        {
            var task = QuotaTask;

            if (task.IsBusy)
            {
                return BrimetoConnectProjectStatus.Loading;
            }

            // Checks run in order: busy wins, then a finished load whose result is valid. A
            // finished but invalid result, or any fault other than the account-not-allowed
            // exception, ends as FailedToLoad.
            if (task is { IsSuccessfullyCompleted: true, Result.IsValid: true })
            {
                return BrimetoConnectProjectStatus.Valid;
            }

            if (task.IsFaulted)
            {
                if (task.Exception is RealityCaptureAccountNotAllowedException)
                {
                    return BrimetoConnectProjectStatus.AccountNotAllowed;
                }
            }

            return BrimetoConnectProjectStatus.FailedToLoad;
        }
    }

    public FileSize Quota
    {
        // A faulted or unfinished load yields the default size rather than throwing.
        get => QuotaTask is { IsSuccessfullyCompleted: true, Result: { } result } ? new FileSize(result.Quota) : default;
    }

    public FileSize QuotaUsedByAccount
    {
        get => QuotaTask is { IsSuccessfullyCompleted: true, Result: { } result } ? new FileSize(result.QuotaUsedByAccount) : default;
    }
}
