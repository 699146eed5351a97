/*
 * Wraps an already-acquired SemaphoreSlim as an IDisposable so that a using block releases it. The
 * constructor rejects a semaphore that still has free slots. Every Dispose call releases once, so
 * each instance should be disposed exactly once.
 */
using System;
using System.Threading;

namespace Brimeto.Rw.Wpf.Core.Utils
{
    public sealed class DisposableSemaphoreLock : IDisposable
    {
        private readonly SemaphoreSlim _semaphore;

        public DisposableSemaphoreLock(SemaphoreSlim semaphore)
        {
            if (semaphore.CurrentCount > 0)
            {
                throw new ArgumentException($"semaphore.{nameof(semaphore.CurrentCount)} is {semaphore.CurrentCount} (resource is not locked)", nameof(semaphore));   
            }
            
            _semaphore = semaphore;
        }
        
        public void Dispose()
        {
            _semaphore.Release();
        }
    }
}
