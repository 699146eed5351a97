/*
 * Combines progress from many items copied in parallel into one running byte total and reports it
 * through an IProgress sink. Each item is keyed and reports its own cumulative count. Update turns
 * that count into a delta against the count last stored for the key and adds the delta to the
 * total. A report goes out when the bytes since the last report reach a threshold, when the total
 * is reached, when the whole percentage rises, or when more than 250 ms have passed. The
 * progressFactory builds the object sent, and a lock serialises the update and the report
 * decision.
 */
using System.Collections.Concurrent;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

/// <summary>
/// Thread-safe progress tracker for parallel operations with better responsiveness and throttling
/// </summary>
/// <typeparam name="TKey">Type of key identifying each item</typeparam>
/// <typeparam name="TProgress">Type of progress object being reported</typeparam>
internal class ParallelOperationProgress<TKey, TProgress>
{
  private readonly IProgress<TProgress> _progress;
  private readonly Func<long, long, TProgress> _progressFactory;
  /// <summary>
  /// Holds the last cumulative count seen per key, so each update adds only its new bytes.
  /// </summary>
  private readonly ConcurrentDictionary<TKey, long> _itemProgress = new();
  private long _totalBytes;
  private long _processedBytes;
  private long _lastReportedBytes;
  private long _reportThreshold;
  private readonly static TimeSpan MinReportInterval = TimeSpan.FromMilliseconds(250); // Report at most every 250ms
  private readonly object _lock = new();
  /// <summary>
  /// Starts at construction time, so the 250 ms timer runs from creation until the first report.
  /// </summary>
  private DateTime _lastReportTime = DateTime.UtcNow;
  private int _lastReportedPercentage;

  /// <summary>
  /// Creates a new progress tracker
  /// </summary>
  /// <param name="progress">Progress reporter</param>
  /// <param name="totalBytes">Total bytes to process</param>
  /// <param name="progressFactory">Function to create progress object from current and total bytes</param>
  /// <param name="reportThresholdPercent">Percentage threshold for reporting (default 1%)</param>
  public ParallelOperationProgress(IProgress<TProgress> progress, long totalBytes,
                                  Func<long, long, TProgress> progressFactory,
                                  int reportThresholdPercent = 1)
  {
    _progress = progress;
    _totalBytes = totalBytes;
    _progressFactory = progressFactory;
    _lastReportedPercentage = 0;

    // Use percentage-based threshold (with minimum 1 byte)
    _reportThreshold = Math.Max(1, (totalBytes * reportThresholdPercent) / 100);
  }

  /// <summary>
  /// Updates progress for a specific item key with cumulative progress
  /// </summary>
  /// <param name="key">Item identifier</param>
  /// <param name="currentBytes">Current bytes processed for this item</param>
  /// <param name="maxBytes">Maximum bytes expected for this item</param>
  /// <returns>True if progress was reported, false if below threshold</returns>
  public bool Update(TKey key, long currentBytes, long maxBytes)
  {
    if (_progress == null)
      return false;

    // Ensure bytes don't exceed max
    currentBytes = Math.Min(currentBytes, maxBytes);

    // Check if this update is even valid before taking lock
    if (_itemProgress.TryGetValue(key, out var previousBytes))
    {
      if (currentBytes <= previousBytes)
        return false;
    }

    lock (_lock)
    {
      // Double-check inside lock
      if (_itemProgress.TryGetValue(key, out previousBytes))
      {
        if (currentBytes <= previousBytes)
          return false;
      }
      else
      {
        previousBytes = 0;
      }

      // Calculate bytes processed in this update
      var currentItemProgress = currentBytes - (previousBytes > 0 ? previousBytes : 0);

      // Update this item's progress
      _itemProgress[key] = currentBytes;

      // Update total processed
      _processedBytes += currentItemProgress;

      // Calculate aggregate progress
      var currentTotalProgress = _processedBytes;

      // Determine if we should report progress
      bool shouldReport = ShouldReportProgress(currentTotalProgress);

      if (shouldReport)
      {
        _lastReportedBytes = currentTotalProgress;
        // Read through ProgressPercentage, which uses _processedBytes as just updated.
        _lastReportedPercentage = ProgressPercentage;
        _lastReportTime = DateTime.UtcNow;

        // Create progress object using factory
        var progressObj = _progressFactory(currentTotalProgress, _totalBytes);

        // Enhance with file information if available
        if (progressObj is DirectoryMoveProgress directoryProgress && key is string fileKey)
        {
          progressObj = (TProgress)(object)new DirectoryMoveProgress(
            directoryProgress.MoveStage,
            fileKey, // Add the file key to the progress object
                      directoryProgress.UnitsProcessed,
            directoryProgress.UnitsTotal);
        }

        _progress.Report(progressObj);
        return true;
      }

      return false;
    }
  }

  /// <summary>
  /// Determines if progress should be reported based on thresholds and time
  /// </summary>
  private bool ShouldReportProgress(long currentBytes)
  {
    // Always report if we've hit byte threshold
    if (currentBytes - _lastReportedBytes >= _reportThreshold)
      return true;

    // Always report if completed
    if (currentBytes >= _totalBytes)
      return true;

    // Calculate current percentage
    int currentPercentage = _totalBytes > 0 ? (int)((currentBytes * 100) / _totalBytes) : 0;

    // Report if percentage changed significantly (at least 1%)
    if (currentPercentage > _lastReportedPercentage)
      return true;

    // If it's been a while since the last report and there was some progress
    if ((DateTime.UtcNow - _lastReportTime) > MinReportInterval)
      return true;

    return false;
  }

  /// <summary>
  /// Gets the current progress percentage
  /// </summary>
  public int ProgressPercentage => _totalBytes > 0 ? (int)((Interlocked.Read(ref _processedBytes) * 100) / _totalBytes) : 0;

  /// <summary>
  /// Gets the total bytes processed so far
  /// </summary>
  public long ProcessedBytes => Interlocked.Read(ref _processedBytes);

  /// <summary>
  /// Gets the total bytes to process
  /// </summary>
  public long TotalBytes => Interlocked.Read(ref _totalBytes);
}
