/*
 * Describes a command that can be stopped, either just by signalling it or by awaiting its
 * completion within a timeout.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace Brimeto.Rw.Wpf.Core.Commands
{
  /// <summary>
  /// This interface describes a command that can be cancelled.
  /// </summary>
  public interface ICancellableCommand : ICommand
  {
    /// <summary>
    /// Only signals cancellation and does not wait for the command to finish.
    /// </summary>
    void Cancel();

    /// <summary>
    /// Cancels the command and waits for the command to complete.
    /// </summary>
    /// <param name="millisecondsTimeout">
    /// The maximum time in milliseconds to wait for the command to complete.
    /// Use -1 to wait indefinitely.
    /// </param>
    Task CancelAndWaitAsync(int millisecondsTimeout = 2000);
  }
}
