/*
 * Throttles byte-count progress for a single transfer: callers pass the running total to Update,
 * and only some calls reach the IProgress sink. A report fires when enough new bytes have built up
 * since the last one, when the total is reached, or on every rise for transfers under 1 MB. Counts
 * that do not grow are dropped. A lock guards the compare-and-update so concurrent callers cannot
 * report out of order.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

/// <summary>
/// Tracks progress for file transfer operations with configurable reporting thresholds
/// </summary>
internal class FileTransferProgress
{
  private readonly IProgress<long> _progress;
  private readonly long _totalSize;
  private long _bytesProcessed;
  private long _lastReportedBytes;
  private readonly object _lock = new object();
  private readonly long _reportThreshold;

  /// <summary>
  /// Creates a new progress tracker
  /// </summary>
  /// <param name="progress">Progress reporter</param>
  /// <param name="totalSize">Total bytes to process</param>
  /// <param name="reportThresholdBytes">Bytes threshold for reporting (default 4MB)</param>
  public FileTransferProgress(IProgress<long> progress, long totalSize, long reportThresholdBytes = 4 * 1024 * 1024)
  {
    _progress = progress;
    _totalSize = totalSize;

    // Adjust report threshold for small files
    if (totalSize < 10 * 1024 * 1024) // Under 10MB
    {
      // For small files, use smaller threshold (1% of file size or 512 bytes, whichever is larger)
      _reportThreshold = Math.Min(reportThresholdBytes, Math.Max(512, totalSize / 100));
    }
    else
    {
      _reportThreshold = reportThresholdBytes;
    }

    _bytesProcessed = 0;
    _lastReportedBytes = 0;
  }

  /// <summary>
  /// Updates progress tracking with thread safety and reports if threshold is reached
  /// </summary>
  /// <param name="bytesProcessed">Bytes processed so far</param>
  /// <returns>True if progress was reported, false if below threshold</returns>
  public bool Update(long bytesProcessed)
  {
    // With no sink nothing is tracked, so BytesProcessed stays 0.
    if (_progress == null)
    {
      return false;
    }

    // Fast-fail with no lock for common cases
    if (bytesProcessed <= _bytesProcessed)
    {
      return false;
    }

    lock (_lock)
    {
      // Double-check inside lock for thread safety
      if (bytesProcessed <= _bytesProcessed)
      {
        return false;
      }

      _bytesProcessed = bytesProcessed;

      // Report progress if:
      // 1. We've hit the threshold since last report
      // 2. We've reached the total size (completion)
      // 3. Special case: Small operations (under 1MB) - report every update
      bool shouldReport =
          (bytesProcessed - _lastReportedBytes >= _reportThreshold) ||
          bytesProcessed == _totalSize ||
          (_totalSize < 1024 * 1024 && (bytesProcessed - _lastReportedBytes) > 0);

      if (shouldReport)
      {
        // Recording the reported count before reporting means the next threshold is measured from
        // this point.
        _lastReportedBytes = bytesProcessed;
        _progress.Report(bytesProcessed);
        return true;
      }

      return false;
    }
  }

  /// <summary>
  /// Gets the current bytes processed count
  /// </summary>
  public long BytesProcessed => Interlocked.Read(ref _bytesProcessed);
}
