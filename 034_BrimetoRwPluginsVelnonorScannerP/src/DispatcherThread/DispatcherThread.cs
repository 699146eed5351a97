/*
 * One worker thread that runs the calls handed to it one after another, so that every use of the
 * VELNONOR SDK objects happens on the thread that created them. DispatchAndWait blocks the caller
 * until the call has run and hands back its result or rethrows its exception; a call made on the
 * dispatcher thread itself runs at once.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Brimeto.Rw.Plugins.VelnonorScannerPlugin.DispatcherThread
{
    public sealed class DispatcherThread : IDisposable
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private Thread _thread;

        public string Name { get; set; }

        public ApartmentState ApartmentState { get; set; } = ApartmentState.MTA;

        public bool IsBackground { get; set; }

        public void Start()
        {
            if (_thread != null)
                throw new InvalidOperationException("The dispatcher thread has already been started.");
            var thread = new Thread(Run)
            {
                Name = Name,
                IsBackground = IsBackground,
            };
            // COM apartments exist on Windows only; elsewhere the thread keeps its default state.
            if (!thread.TrySetApartmentState(ApartmentState))
                Logger.Warning("DispatcherThread '{0}': apartment state {1} not available", Name, ApartmentState);
            _thread = thread;
            thread.Start();
        }

        private void Run()
        {
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                action();
            }
        }

        public void DispatchAndWait(Action action)
        {
            DispatchAndWait<object>(() =>
            {
                action();
                return null;
            });
        }

        public T DispatchAndWait<T>(Func<T> func)
        {
            if (func == null)
                throw new ArgumentNullException(nameof(func));
            if (_thread == null)
                throw new InvalidOperationException("The dispatcher thread has not been started.");
            if (Thread.CurrentThread == _thread)
                return func();

            T result = default(T);
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                _queue.Add(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception ex)
                    {
                        error = ExceptionDispatchInfo.Capture(ex);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        public void Dispose()
        {
            if (_queue.IsAddingCompleted)
                return;
            _queue.CompleteAdding();
            if (_thread != null && Thread.CurrentThread != _thread)
                _thread.Join();
        }
    }
}
