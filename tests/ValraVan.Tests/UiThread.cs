using System;
using System.Collections.Concurrent;
using System.Threading;

namespace ValraVan.Tests
{
    /// <summary>
    /// One STA thread for all Windows Forms work of the test run: Mono's Windows Forms binds its
    /// message delivery (BeginInvoke, BackgroundWorker completion) to the first thread that used
    /// it, so every test runs its controls on that same thread. Run waits for the action (two
    /// minutes at most) and rethrows what it threw.
    /// </summary>
    internal static class UiThread
    {
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        private static readonly Lazy<Thread> Worker = new Lazy<Thread>(Start);

        public static void Run(Action action)
        {
            Display.Ensure();
            _ = Worker.Value;
            Exception failure = null;
            using (var done = new ManualResetEventSlim())
            {
                Queue.Add(() =>
                {
                    try { action(); }
                    catch (Exception ex) { failure = ex; }
                    finally { done.Set(); }
                });
                if (!done.Wait(TimeSpan.FromMinutes(2)))
                {
                    throw new TimeoutException("the UI thread did not finish the test's work");
                }
            }

            if (failure != null) throw new Exception(failure.Message, failure);
        }

        private static Thread Start()
        {
            var thread = new Thread(() =>
            {
                foreach (var action in Queue.GetConsumingEnumerable()) action();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return thread;
        }
    }
}
