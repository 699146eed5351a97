/*
 * Each construction takes a snapshot of the current process: runtime, CPU time, thread count,
 * working set and CPU load. The process handle, the time of the last snapshot and its CPU total
 * are static and shared by all instances. So each snapshot measures load over the interval since
 * the previous one, and the first measures it since process start.
 */
using System;
using System.Diagnostics;

namespace Brimeto.Rw.Core.IMU.Models.Diagnostics
{
    public class PerformanceInfo
    {
        public const float Kb = 1f / 1000;
        public const float Mb = 1f / 1000000;

        /// <summary>
        /// Null until the first construction; whether it is set decides which branch below runs.
        /// </summary>
        private static Process _currentProcess;
        private static DateTime _lastRequest;
        private static double _lastProcessorTimeMs;

        public PerformanceInfo()
        {
            var now = DateTime.Now;
            double delta_tm, delta_dt;

            if (_currentProcess == null)
            {
                _currentProcess = Process.GetCurrentProcess();
                delta_tm = _currentProcess.TotalProcessorTime.TotalMilliseconds;
                delta_dt = (now - _currentProcess.StartTime).TotalMilliseconds;
                _lastRequest = now;
                _lastProcessorTimeMs = delta_tm;
            }
            else
            {
                // Refresh discards process data cached by the previous call, so Threads and
                // WorkingSet64 below reflect the current state.
                _currentProcess.Refresh();
                var prev_tm = _lastProcessorTimeMs;
                var cur_tm = _currentProcess.TotalProcessorTime.TotalMilliseconds;
                delta_tm = cur_tm - prev_tm;
                delta_dt = (now - _lastRequest).TotalMilliseconds;
                _lastRequest = now;
                _lastProcessorTimeMs = cur_tm;
            }

            var process = _currentProcess;
            Runtime = now - process.StartTime;
            TotalProcessorTime = process.TotalProcessorTime;
            ProcessorCount = Environment.ProcessorCount;
            Threads = process.Threads.Count;
            // CPU milliseconds divided by wall milliseconds: 300 ms of CPU in a 1000 ms interval
            // gives 0.3. Several busy cores can push it above 1, and two snapshots with no time
            // between them give infinity or NaN.
            LoadSinceLastRequest = (float)(delta_tm / delta_dt);
            LoadTotal = (float)(_currentProcess.TotalProcessorTime.TotalMilliseconds / Runtime.TotalMilliseconds);
            // Mb is 1e-6, so this is decimal megabytes: 52,428,800 bytes gives 52.4288.
            WorkingSetMb = process.WorkingSet64 * Mb;
        }

        public TimeSpan Runtime { get; set; }

        public TimeSpan TotalProcessorTime { get; set; }

        public int ProcessorCount { get; set; }

        public int Threads { get; set; }

        public float LoadSinceLastRequest { get; set; }

        public float LoadTotal { get; set; }

        public float WorkingSetMb { get; set; }
    }
}
