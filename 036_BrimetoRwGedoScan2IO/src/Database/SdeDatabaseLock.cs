/*
 * Serializes database writes across the whole process with a single-slot semaphore. Callers take
 * the lock synchronously or asynchronously and release it by disposing the returned handle,
 * typically in a using block.
 */
using log4net;
using System;
using System.Threading;
using System.Threading.Tasks;


namespace Brimeto.Rw.GedoScan2.IO.Database
{
	public static class SdeDatabaseLock
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(SdeDatabaseLock).Name);
		private static readonly SemaphoreSlim WriteLock = new SemaphoreSlim(1);

		public static IDisposable AquireWriteLock()
		{
			// CurrentCount is read before waiting, so the logged busy or available state is only a
			// snapshot.
			Logger.InfoFormat("Enter Write Lock (currently {0})", WriteLock.CurrentCount == 0 ? "busy" : "available");
			WriteLock.Wait();

			return new DisposableWriteLock();
		}

		public static async Task<IDisposable> AquireWriteLockAsync()
		{
			Logger.InfoFormat("Enter Write Lock async (currently {0})", WriteLock.CurrentCount == 0 ? "busy" : "available");
			await WriteLock.WaitAsync();

			return new DisposableWriteLock();
		}

		private class DisposableWriteLock : IDisposable
		{
			/// <summary>
			/// Each handle must be disposed exactly once per acquisition, because every call
			/// releases one slot.
			/// </summary>
			public void Dispose()
			{
				Logger.Info("Exit Write Lock");
				WriteLock.Release();
			}
		}
	}
}
