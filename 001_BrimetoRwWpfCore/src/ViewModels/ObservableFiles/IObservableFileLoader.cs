/*
 * Reports how far a file's content has loaded and hands out locks on that content. Callers hold
 * the returned IDisposable while they read the content and dispose it to release the lock.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles
{
  public interface IObservableFileLoader
  {
    FileContentStatus FileContentStatus { get; }

    IDisposable AquireContentLock();

    Task<IDisposable> AquireContentLockAsync();

    /// <summary>
    /// Aquires a lock on the file content.
    /// </summary>
    Task<IDisposable> AquireContentLockAsync(CancellationToken ct);

    /// <summary>
    /// Aquires a lock on the file content.
    /// </summary>
    Task<IDisposable> AquireContentLockAsync(int millisecondsTimeout, CancellationToken ct);
  }
}
