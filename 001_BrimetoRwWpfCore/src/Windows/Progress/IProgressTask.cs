using System;
using System.Threading;


namespace Brimeto.Rw.Wpf.Core.Windows.Progress
{
  /// <summary>
  /// Represents a task that is executed in a <see cref="ProgressWindow"/>.
  /// </summary>
  public interface IProgressTask
  {
    /// <summary>
    /// Runs the task of the <see cref="IProgressTask"/> to execute a long-running 
    /// operation. Within the run method any number of <see cref="IProgress{T}.Report(T)"/> 
    /// calls can be made.
    /// </summary>
    void Run(
      IProgress<ProgressInfo> progressCallback,
      CancellationToken ct);
  }
}
