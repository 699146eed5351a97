/*
 * Keeps one SDE job queue and one disk I/O queue behind static methods and sends routing of jobs
 * by job.Type to them. Initialize creates both queues once, and Shutdown disposes both, clears
 * them and reports all queues idle. JobsChanged is raised with a null sender, either on the
 * calling thread or on a queue's worker thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Brimeto.Rw.GedoScan2.Core.LongRunningJobs
{
	public static class JobQueues
	{
		public static event EventHandler<JobsChangedEventArgs> JobsChanged;

		public static bool HasActiveJobs
		{
			get
			{
				// The fields are copied to locals so that a concurrent Shutdown cannot null them
				// between the check and the use.
				var sdeQueue = _sdeQueue;
				var diskIoQueue = _diskIoQueue;
				if (sdeQueue == null || diskIoQueue == null)
					return false;

				return sdeQueue.IsProcessing || sdeQueue.PendingJobs > 0 || diskIoQueue.IsProcessing || diskIoQueue.PendingJobs > 0;
			}
		}

		private static readonly object Lock = new object();

		private static JobQueue _sdeQueue;
		private static JobQueue _diskIoQueue;

		public static void Initialize()
		{
			lock (Lock)
			{
				// Creating both queues only when both are null makes repeated calls harmless.
				if (_sdeQueue == null && _diskIoQueue == null)
				{
					_sdeQueue = new JobQueue(JobQueueType.SDE);
					_diskIoQueue = new JobQueue(JobQueueType.DiskIo);
				}
			}
		}

		public static void Shutdown()
		{
			lock (Lock)
			{
				if (_sdeQueue == null || _diskIoQueue == null)
					return;

				_sdeQueue.Dispose();
				_diskIoQueue.Dispose();

				_sdeQueue = null;
				_diskIoQueue = null;

				JobsChanged?.Invoke(null, new JobsChangedEventArgs(false, 0, false, 0));
			}
		}

		public static void Enqueue(IBackgroundJob job)
		{
			lock (Lock)
			{
				var queue = GetJobQueue(job.Type);
				// Before Initialize or after Shutdown, adding a job throws, whereas Remove in the
				// same state returns false.
				if (queue == null)
					throw new InvalidOperationException($"JobQueue {job.Type} is down, cannot add job {job.Name}");

				queue.Enqueue(job);
			}
		}

		public static bool Remove(IBackgroundJob job)
		{
			lock (Lock)
			{
				var queue = GetJobQueue(job.Type);
				if (queue == null)
					return false;

				return queue.Remove(job);
			}
		}

		internal static void FireJobsChangedEvent()
		{
			var sdeQueue = _sdeQueue;
			var diskIoQueue = _diskIoQueue;
			if (sdeQueue == null || diskIoQueue == null)
				return;

			// Nothing is raised while the queues are shut down, so the event after Shutdown is the
			// last one until Initialize.
			JobsChanged?.Invoke(null, new JobsChangedEventArgs(sdeQueue.IsProcessing, sdeQueue.PendingJobs, diskIoQueue.IsProcessing, diskIoQueue.PendingJobs));
		}

		private static JobQueue GetJobQueue(JobQueueType type)
		{
			var queue = type switch
			{
				JobQueueType.SDE => _sdeQueue,
				JobQueueType.DiskIo => _diskIoQueue,
				_ => throw new ArgumentOutOfRangeException(nameof(type), type, null),
			};
			return queue;
		}
	}
}
