/*
 * Watches free space on the system drive and on the open project's drive, and opens a warning
 * dialog when either drops below the configured threshold. A project-loaded message records both
 * drives and starts a timer, and a project-closing message clears them and stops it. Each tick
 * runs on a thread-pool thread. It refreshes the bound free-space properties on the UI thread, and
 * if a warning applies it queues the dialog there too. The instance serves both as the timer owner
 * and as the dialog's view model, so it must be created on the UI thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using log4net;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.GedoScan2.IO.Utils;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Services.DiskSpaceMonitoring;

public sealed class DiskSpaceMonitoringService : ViewModelBase, IDisposable
{
    private static readonly ILog Logger =
        LogManager.GetLogger(nameof(DiskSpaceMonitoringService));

    /// <summary>
    /// The threshold is read from the settings once, when the instance is created; both drives are
    /// compared against this value.
    /// </summary>
    public FileSize DiskSpaceWarningThreshold { get; } =
        FileSize.FromMegaBytes(AppSettings.Default.DiskSpaceMonitoringThresholdMb);

    private static readonly TimeSpan DefaultInterval = TimeSpan.FromSeconds(60);

    private readonly Dispatcher _dispatcher;
    private readonly System.Threading.Timer _timer;

    private DriveInfo? _sysDrive;
    private DriveInfo? _prjDrive;
    private FileSize _sysFreeSpaceSys;
    private FileSize _prjFreeSpacePrj;
    private bool _isDialogShowing;

    public DiskSpaceMonitoringService()
    {
        // Captures the dispatcher of the constructing thread, which the timer callback later uses
        // to reach the UI.
        _dispatcher = Dispatcher.CurrentDispatcher;
        // Created stopped, with an infinite due time and period; it only runs between a project
        // load and the next close.
        _timer = new(TimerOnTick, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);

        MessageBus.ProjectLoaded += MessageBusOnProjectLoading;
        MessageBus.ProjectClosing += MessageBusOnProjectClosing;
    }

    private void MessageBusOnProjectLoading(object? sender, ProjectChangedEventArgs e)
    {
        var project = e.Project;
        if (project == null) return;

        var sysDirData = Environment.GetFolderPath(Environment.SpecialFolder.System);
        if (TryGetDriveInfo(sysDirData, out _sysDrive))
        {
            SysTotalSize = new FileSize(_sysDrive.TotalSize);
            SysDriveName = GetDriveName(_sysDrive);
        }

        if (TryGetDriveInfo(project.WorkingDirectory, out _prjDrive))
        {
            PrjTotalSize = new FileSize(_prjDrive.TotalSize);
            PrjDriveName = GetDriveName(_prjDrive);
        }

        // If both drive lookups failed, both names are null and the drives count as the same.
        IsProjectOnSeparateDrive = !Equals(SysDriveName, PrjDriveName);

        // The first check runs one second after loading, then every 60 seconds.
        _timer.Change(TimeSpan.FromSeconds(1), DefaultInterval);
    }

    private void MessageBusOnProjectClosing(object? sender, ProjectChangedEventArgs e)
    {
        _sysDrive = null;
        _prjDrive = null;

        _timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan); // Indefinite interval turns off the timer
    }

    public FileSize SysTotalSize { get; private set; }

    public FileSize PrjTotalSize { get; private set; }

    public string? SysDriveName { get; private set; }

    public string? PrjDriveName { get; private set; }

    public bool IsProjectOnSeparateDrive { get; private set; }

    /// <summary>
    /// The drives are copied to locals first, so a project closing during the tick cannot null them
    /// out between the check and their use.
    /// </summary>
    private void TimerOnTick(object? _)
    {
        var osDrive = _sysDrive;
        var prDrive = _prjDrive;

        if (osDrive == null || prDrive == null)
        {
            return;
        }

        try
        {
            // Invoke is synchronous, so the free-space properties and their change notifications
            // are updated on the UI thread before the warning result is used.
            if (!_dispatcher.Invoke(() => UpdateUi(osDrive, prDrive)))
            {
                return;
            }

            // Queued with BeginInvoke rather than Invoke, so that the modal ShowDialog never
            // blocks the timer thread.
            _dispatcher.BeginInvoke(ShowDialogIfNotAlreadyShowing);

            Logger.Debug("Timer.Tick end");
        }
        catch (Exception ex)
        {
            Logger.Error("Failed to update free space properties", ex);
        }
    }

    private bool UpdateUi(DriveInfo sysDrive, DriveInfo prjDrive)
    {
        Logger.Debug("UpdateUI()");

        SysFreeSpace = new FileSize(sysDrive.AvailableFreeSpace);
        PrjFreeSpace = new FileSize(prjDrive.AvailableFreeSpace);

        // Logs on every tick while a warning lasts; the dialog guard below only stops repeated
        // dialogs.
        if (SysDiskSpaceWarning || PrjDiskSpaceWarning)
        {
            Logger.FatalFormat("\n\n  !!!!!  Low disk space warning: project {0}, OS {1}  !!!!!\n\n", PrjFreeSpace, SysFreeSpace);
            return true;
        }

        return false;
    }

    /// <summary>
    /// The setter also raises notifications for the used space and the warning flag, because both
    /// are derived from the free space.
    /// </summary>
    public FileSize SysFreeSpace
    {
        get => _sysFreeSpaceSys;
        set
        {
            _sysFreeSpaceSys = value;
            OnPropertyChanged(nameof(SysFreeSpace));
            OnPropertyChanged(nameof(SysUsedSpace));
            OnPropertyChanged(nameof(SysDiskSpaceWarning));
        }
    }

    public FileSize PrjFreeSpace
    {
        get => _prjFreeSpacePrj;
        set
        {
            _prjFreeSpacePrj = value;
            OnPropertyChanged(nameof(PrjFreeSpace));
            OnPropertyChanged(nameof(PrjUsedSpace));
            OnPropertyChanged(nameof(PrjDiskSpaceWarning));
        }
    }

    /// <summary>
    /// Used space is the total from the last project load minus the latest free space. For example,
    /// a 500 GB total with 120 GB free gives 380 GB.
    /// </summary>
    public FileSize SysUsedSpace => new (SysTotalSize.Bytes - SysFreeSpace.Bytes);

    public FileSize PrjUsedSpace => new (PrjTotalSize.Bytes - PrjFreeSpace.Bytes);

    /// <summary>
    /// The system warning is suppressed when the project shares the system drive, since the project
    /// warning already covers that drive.
    /// </summary>
    public bool SysDiskSpaceWarning =>
        IsProjectOnSeparateDrive && (SysFreeSpace.Bytes < DiskSpaceWarningThreshold.Bytes);

    public bool PrjDiskSpaceWarning => PrjFreeSpace.Bytes < DiskSpaceWarningThreshold.Bytes;

    private void ShowDialogIfNotAlreadyShowing()
    {
        // While the modal dialog is open its message loop still runs queued calls, so later ticks
        // reach this method; the flag keeps them from stacking more dialogs. It is only touched on
        // the UI thread.
        if (_isDialogShowing)
        {
            Logger.Debug("Dialog already showing");
            return;
        }

        _isDialogShowing = true;

        try
        {
            Logger.Info("Dialog open...");
            var dialog = new DiskSpaceMonitoringDialog(this);
            dialog.ShowDialog();
            Logger.Info("Dialog closed");
        }
        catch (Exception e)
        {
            Logger.Error("Failed to show dialog", e);
        }
        finally
        {
            // Reset in finally, so a failed or closed dialog lets the next low-space tick show it
            // again.
            _isDialogShowing = false;
        }
    }

    public void Dispose()
    {
        Logger.Info("Disposing");
        MessageBus.ProjectLoaded -= MessageBusOnProjectLoading;
        MessageBus.ProjectClosing -= MessageBusOnProjectClosing;
        _timer.Dispose();
    }

    /// <summary>
    /// Returns false both when the lookup yields null and when it throws, and logs the path in
    /// either case.
    /// </summary>
    private static bool TryGetDriveInfo(string dir, out DriveInfo? driveInfo)
    {
        try
        {
            driveInfo = FileSystemUtils.GetDriveInfo(dir);

            if (driveInfo == null)
            {
                Logger.Error("failed to get drive info at " + dir);
                return false;
            }

            return true;
        }
        catch (Exception e)
        {
            Logger.Error("failed to get drive info at " + dir, e);
            driveInfo = null;
            return false;
        }
    }

    /// <summary>
    /// With no volume label, the drive's own name is used. Otherwise the name has its last
    /// directory separator removed and is shown in parentheses after the label.
    /// </summary>
    private static string? GetDriveName(DriveInfo? driveInfo)
    {
        if (driveInfo == null)
        {
            return null;
        }

        if (string.IsNullOrWhiteSpace(driveInfo.VolumeLabel))
        {
            return driveInfo.ToString();
        }

        var separator = Path.DirectorySeparatorChar.ToString();
        var name = driveInfo.Name.ReplaceLastOccurrence(separator, string.Empty, StringComparison.OrdinalIgnoreCase);

        return driveInfo.VolumeLabel + " (" + name + ")";
    }
}
