/*
 * Tracks registered objects through weak references, so callers can list which ones are still
 * alive without keeping them from garbage collection. A background thread started in the
 * constructor wakes every cleanup period and prunes dead entries. It uses the same lock as
 * Register and ActiveReferences. Dispose only sets a flag: later Register calls throw, and the
 * thread stops at its next wake-up, up to one period later.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;

namespace Brimeto.Rw.Wpf.Core.Utils
{
    public sealed class WeakReferenceManager : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(nameof(WeakReferenceManager));
       
        private readonly List<WeakReference> _references;
        private readonly int _cleanupPeriodMs;
        private volatile bool _disposed;
        private readonly object _referencesLock = new object();
        
        public WeakReferenceManager(int cleanupPeriodMs = 10000)
        {
            // Example: the default gives a 10 s cleanup period, and any value below 1000 ms
            // throws.
            if (cleanupPeriodMs < 1000)
            {
                throw new ArgumentOutOfRangeException(nameof(cleanupPeriodMs), "cleanup period must be greater equal 1000ms");
            }
            
            _references = new List<WeakReference>();

            _cleanupPeriodMs = cleanupPeriodMs; // ms

            // start background process
            var bgWork = new Thread(PeriodicCleanupTask)
            {
                IsBackground = true,
                Name = "WeakReferenceManager-PeriodicCleanupEvery" + cleanupPeriodMs + "ms",
                Priority = ThreadPriority.BelowNormal
            };
            
            Logger.DebugFormat("Starting background thread {0} with priority {1}", bgWork.Name, bgWork.Priority);
            // As a background thread it does not keep the process alive at exit.
            bgWork.Start();
        }
        
        public void Register(object obj)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(WeakReferenceManager));
            }
            
            lock (_referencesLock)
            {
                _references.Add(new WeakReference(obj));
            }
        }

        public IEnumerable<object> ActiveReferences
        {
            get
            {
                List<object> safeReferences;
                var refCount = 0;
                lock (_referencesLock)
                {
                    // The live objects are copied into a new list under the lock, so callers can
                    // enumerate the result while other threads register or prune.
                    refCount = _references.Count;
                    safeReferences = new List<object>(refCount);
                    foreach (var reference in _references)
                    {
                        if (reference.IsAlive)
                        {
                            // Target is read into a local strong reference because the object can
                            // be collected between the IsAlive check and this read.
                            if (reference.Target is object obj)
                            {
                                safeReferences.Add(obj);
                            }
                        }
                    }
                }

                // Example: "3/5" means two entries are dead but not yet pruned.
                Logger.DebugFormat("{0}: returning {1}/{2} active references", 
                    nameof(WeakReferenceManager), safeReferences.Count, refCount);
                return safeReferences;
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            
            _disposed = true;
            Logger.Debug($"{nameof(WeakReferenceManager)}.Dispose()");
        }

        private void PeriodicCleanupTask()
        {
            while (true)
            {
                // The thread sleeps before its first check, so the first prune happens one full
                // period after construction.
                Thread.Sleep(_cleanupPeriodMs);
                if (_disposed)
                {
                    Logger.Debug($"{nameof(WeakReferenceManager)}.{nameof(PeriodicCleanupTask)} stop");
                    return;
                }
                
                Cleanup();
            }
        }

        private void Cleanup()
        {
            lock (_referencesLock)
            {
                var refsBefore = _references.Count;
                // Only the dead list entries are removed; the referenced objects themselves are
                // never touched.
                _references.RemoveAll(r => !r.IsAlive);
                var refsAfter = _references.Count;
                
                if (refsBefore != refsAfter)
                {
                    Logger.DebugFormat("{0}.{1}: {2} active references, {3} dead references removed",
                        nameof(WeakReferenceManager), nameof(Cleanup), refsAfter, refsBefore-refsAfter);
                }
            }
        }
    }
}
