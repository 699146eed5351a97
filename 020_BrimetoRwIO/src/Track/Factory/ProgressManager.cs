/*
 * Carries a percentage from 0 to 100 to listeners and turns index counters into such percentages,
 * notifying only when the whole-number percentage changes. Depending on which constructor built
 * the manager, either an event handler or a plain callback receives the value.
 */
using System;

namespace Brimeto.Rw.IO.Track.Factory
{
  public class ProgressChangedEventArgs : EventArgs
  {
    public ProgressChangedEventArgs(int progress)
    {
      // Values outside 0 to 100 are refused here, so callers raising the event must keep progress
      // within that range.
      if (progress < 0 || progress > 100)
      {
        var message = string.Format("progress {0} out of range [0, 100]",
          progress);
        throw new ArgumentOutOfRangeException("progress", message);
      }

      Progress = progress;
    }

    public int Progress { get; private set; }
  }

  public class ProgressManager
  {
    public ProgressManager(object sender, EventHandler<ProgressChangedEventArgs> eventHandler)
    {
      _sender = sender;
      _eventHandler = eventHandler;
      _lastProgress = -1;
    }

    public ProgressManager(object sender, Action<object, int> progressCallback)
    {
      _sender = sender;
      _progressCallback = progressCallback;
      _lastProgress = -1;
    }

    /// <summary>
    /// Converts the position to a truncated percentage: index 37 of maxIndex 200 gives 18.5, which
    /// is reported as 18.
    /// </summary>
    public void UpdateProgress(int index, int maxIndex)
    {
      int progress = (int)((100.0 * index) / maxIndex);
      Update(progress);
    }

    public void UpdateProgress(long index, long maxIndex)
    {
      int progress = (int)((100.0 * index) / maxIndex);
      Update(progress);
    }

    private void Update(int progress)
    {
      // Because the last value starts at -1, the first update always notifies; later repeats, such
      // as several indexes that all map to 18, are dropped.
      if (progress == _lastProgress)
      {
        return;
      }

      _lastProgress = progress;
      _eventHandler?.Invoke(_sender, new ProgressChangedEventArgs(progress));
      _progressCallback?.Invoke(_sender, progress);
    }

    private readonly object _sender;
    private readonly EventHandler<ProgressChangedEventArgs> _eventHandler;
    private readonly Action<object, int> _progressCallback;
    private int _lastProgress;
  }
}
