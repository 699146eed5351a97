/*
 * Runs background jobs one at a time, in the order added, on a dedicated below-normal-priority
 * thread that checks the list every 100 ms. Enqueue and Remove change the list under a lock, and
 * the worker takes the first job and runs it. The job's completion callback always receives either
 * its result or a JobResult that wraps the exception. After each change the queue asks JobQueues
 * to publish the counts. Dispose stops new jobs, cancels the running one and lets the thread end
 * after its current job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;

namespace Brimeto.Rw.GedoScan2.Core.LongRunningJobs
{
    internal sealed class JobQueue : IDisposable
    {
        private readonly List<IBackgroundJob> _queue;
        private readonly ILog _logger;
        private readonly object _lock = new object();

        /// <summary>
        /// Set only on the worker thread; the setter logs "[running]" and "[paused]" only when the
        /// value changes between null and non-null.
        /// </summary>
        private IBackgroundJob _activeJob;
        private bool _isCancelled;

        internal JobQueue(JobQueueType type)
        {
            Type = type;

            string threadName = $"JobQueue-{type}";
            _logger = LogManager.GetLogger(threadName);

            _queue = new List<IBackgroundJob>();
            // A background thread does not keep the process alive, and no reference to it is
            // stored.
            new Thread(Run)
            {
                Name = threadName,
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal
            }.Start();
        }

        internal JobQueueType Type { get; }
        internal int PendingJobs => _queue.Count;
        internal bool IsProcessing => ActiveJob != null;
        private IBackgroundJob ActiveJob
        {
            get { return _activeJob; }
            set
            {
                if ((_activeJob == null) && (value != null))
                {
                    _logger.Info("[running]");
                }
                else if ((_activeJob != null) && (value == null))
                {
                    _logger.Info("[paused]");
                }

                _activeJob = value;
            }
        }

        internal void Enqueue(IBackgroundJob job)
        {
            // After disposal new jobs are dropped silently, with no event and no log entry.
            if (_isCancelled)
                return;

            ThreadsafeEnqueue(job);
            JobQueues.FireJobsChangedEvent();
            _logger.Info($"Added new Job {job.Name} ({_queue.Count} pending)");
        }

        /// <summary>
        /// Returns false for a job that has already been taken for running; the change event still
        /// fires.
        /// </summary>
        internal bool Remove(IBackgroundJob job)
        {
            var success = ThreadsaveRemove(job);
            JobQueues.FireJobsChangedEvent();
            _logger.Info($"Removed Job {job.Name} ({_queue.Count} pending)");
            return success;
        }

        private void Run()
        {
            _logger.Info("[started]");

            // The flag is checked only between jobs, so a running job finishes, or reacts to its
            // Cancel, before the thread stops.
            while (!_isCancelled)
            {
                var job = ThreadsafeDequeue();
                if (job != null)
                    SafeRunJob(job);
                else if (ActiveJob != null)
                {
                    ActiveJob = null;
                    JobQueues.FireJobsChangedEvent();
                }

                Thread.Sleep(100); // instead of busy waiting for new jobs
            }

            _logger.Info("[stopped]");
        }

        private void SafeRunJob(IBackgroundJob job)
        {
            // A job taken just after disposal is discarded without running and without its
            // callback.
            if (_isCancelled)
            {
                ActiveJob = null;
                return;
            }

            ActiveJob = job;
            JobQueues.FireJobsChangedEvent();

            try
            {
                _logger.Info($"Begin Job {job.Name} ({_queue.Count} pending)");
                var result = job.RunInBackgroundThread();
                job.JobCompletionCallback(result);
                _logger.Info($"End Job {job.Name} ({_queue.Count} pending)");
            }
            catch (Exception exc)
            {
                _logger.Error("Job " + job.Name + " failed!", exc);
                try
                {
                    // let the job know we failed
                    JobResult result = new JobResult(exc);
                    // A failure inside the callback itself is logged and stops there, so the
                    // worker thread keeps running.
                    job.JobCompletionCallback(result);
                }
                catch (Exception inner)
                {
                    _logger.Error("Job " + job.Name + " Exception Callback failed as well...", inner);
                }
            }
            finally
            {
                // The active job is cleared only when nothing is waiting, so IsProcessing stays
                // true between jobs run back to back.
                if (_queue.Count == 0)
                {
                    ActiveJob = null;
                    JobQueues.FireJobsChangedEvent();
                }
            }
        }

        private void ThreadsafeEnqueue(IBackgroundJob job)
        {
            lock (_lock)
            {
                _queue.Add(job);
            }
        }

        private IBackgroundJob ThreadsafeDequeue()
        {
            lock (_lock)
            {
                // Taking the first element keeps the queue first-in first-out.
                var job = _queue.FirstOrDefault();
                if (job != null)
                    _queue.Remove(job);

                return job;
            }
        }

        private bool ThreadsaveRemove(IBackgroundJob job)
        {
            lock (_lock)
            {
                return _queue.Remove(job);
            }
        }

        public void Dispose()
        {
            // Calling Dispose again has no effect; it does not wait for the worker thread to end.
            if (_isCancelled)
                return;

            _isCancelled = true;
            _logger.Debug("[disposing]");
            ActiveJob?.Cancel();
        }
    }
}
