/*
 * Asynchronous form of the progress task: runs the work, reports ProgressInfo and watches the
 * cancellation token.
 */
using System.Threading.Tasks;
using System.Threading;


namespace Brimeto.Rw.Wpf.Core.Windows.Progress
{
  /// <summary>
  /// Represents an asynchronous task.
  /// </summary>
  public interface IProgressAsyncTask
  {
    Task RunAsync(
      System.IProgress<ProgressInfo> progressCallback,
      CancellationToken ct);
  }
}
