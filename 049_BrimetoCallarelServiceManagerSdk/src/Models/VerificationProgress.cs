/*
 * Sends throttled progress reports for one file verification run as DirectoryMoveProgress values
 * tagged with the verify stage. Callers mark each file as started and then completed. Each
 * completion raises a shared counter, and each update replaces the current message and may send a
 * report if the percentage moved by at least one point or more than 250 ms have passed since the
 * last report. All changes run under one lock, and every public method does nothing when no
 * progress sink was given.
 */
using System.Collections.Concurrent;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

/// <summary>
/// Thread-safe progress reporter specifically for file verification operations.
/// </summary>
internal class VerificationProgress
{
    /// <summary>
    /// Holds the latest status for each file path; reporting the same path again overwrites its
    /// earlier entry.
    /// </summary>
    private readonly ConcurrentDictionary<string, VerificationStatus> _fileStatus = new();
    private readonly IProgress<DirectoryMoveProgress>? _progress;
    private readonly int _totalFiles;
    private readonly object _lock = new();

    private int _processedCount;
    private int _lastReportedPercentage;
    private string _currentMessage = string.Empty;
    /// <summary>
    /// Starts at construction time, so the time rule cannot fire until 250 ms after the instance is
    /// created.
    /// </summary>
    private DateTime _lastReportTime = DateTime.UtcNow;
    private static readonly TimeSpan MinReportInterval = TimeSpan.FromMilliseconds(250);
    private const int MinimumPercentageChange = 1; // Report every 1% change

    public VerificationProgress(IProgress<DirectoryMoveProgress>? progress, int totalFiles)
    {
        _progress = progress;
        _totalFiles = totalFiles;
        _processedCount = 0;
        _lastReportedPercentage = 0;
    }

    public void ReportStarted(string filePath)
    {
        if (_progress == null) return;

        lock (_lock)
        {
            _fileStatus[filePath] = VerificationStatus.InProgress;

            _currentMessage = $"Verifying: {filePath}";

            // For verification operations, we update message but don't increment counter
            if (ShouldReportProgress())
            {
                // A start does not change the count, so this reports only if earlier completions
                // went unreported or the 250 ms interval has passed.
                ReportProgressInternal();
            }
        }
    }

    public void ReportCompleted(string filePath, bool succeeded, string? message = null)
    {
        if (_progress == null) return;

        lock (_lock)
        {
            _fileStatus[filePath] = succeeded ? VerificationStatus.Succeeded : VerificationStatus.Failed;
            // The atomic increment lets ProcessedCount read the counter without taking the lock.
            Interlocked.Increment(ref _processedCount);

            _currentMessage = message ?? $"{(succeeded ? "Verified" : "Failed")}: {filePath}";

            if (ShouldReportProgress())
            {
                ReportProgressInternal();
            }
        }
    }

    public void ReportStatus(string message)
    {
        if (_progress == null) return;

        lock (_lock)
        {
            _currentMessage = message;
            // Forced, so status messages always go out regardless of the throttle.
            ReportProgressInternal(forceUpdate: true);
        }
    }

    public void ReportCompleted(string message)
    {
        if (_progress == null) return;

        lock (_lock)
        {
            _currentMessage = message;

            // Reports total files as done even if fewer completions were counted, and skips the
            // throttle checks.
            _progress.Report(new DirectoryMoveProgress(
                new VerifyStage(),
                message,
                _totalFiles,
                _totalFiles));
            // Recording 100 makes later percentage checks compare against a finished run.
            _lastReportedPercentage = 100;
            _lastReportTime = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Example: with 200 files and 0 last reported, the second completion gives round(2/200*100) =
    /// 1, a change of 1, so a report is sent.
    /// </summary>
    private bool ShouldReportProgress(bool forceUpdate = false)
    {
        if (forceUpdate) return true;

        // Report if the percentage has changed enough
        if (Math.Abs(CompletionPercentage - _lastReportedPercentage) >= MinimumPercentageChange)
            return true;

        // Always report if minimum time interval has passed
        if (DateTime.UtcNow - _lastReportTime > MinReportInterval)
            return true;

        return false;
    }

    private void ReportProgressInternal(bool forceUpdate = false)
    {
        if (_progress == null) return;

        // Only report if we should (based on time or significant change)
        if (forceUpdate || ShouldReportProgress())
        {
            _progress.Report(new DirectoryMoveProgress(
                new VerifyStage(),
                _currentMessage,
                _processedCount,
                _totalFiles));
            _lastReportedPercentage = CompletionPercentage;
            _lastReportTime = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// CompareExchange with 0 and 0 reads the counter atomically and never changes it.
    /// </summary>
    public int ProcessedCount => Interlocked.CompareExchange(ref _processedCount, 0, 0);

    public string CurrentMessage
    {
        get
        {
            lock (_lock)
            {
                return _currentMessage;
            }
        }
    }

    /// <summary>
    /// Example: 3 of 7 gives 42.86, which rounds to 43, while 1 of 8 gives 12.5, which rounds to 12
    /// under banker's rounding. A zero or negative total gives 0, and extra completions are capped
    /// at 100.
    /// </summary>
    public int CompletionPercentage => _totalFiles <= 0
        ? 0
        : Math.Min(100, (int)Math.Round((double)ProcessedCount / _totalFiles * 100));
}
