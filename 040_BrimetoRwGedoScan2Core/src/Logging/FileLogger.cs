/*
 * Sends each message both to log4net and to its own text file. File lines are stamped with the
 * time elapsed since the first message was written. All three public logging methods take one
 * shared lock, so lines from concurrent callers never interleave. Each write is flushed at once,
 * and warnings and errors are framed by blank lines. Dispose flushes and closes the file, after
 * which the instance cannot write.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using log4net;

namespace Brimeto.Rw.GedoScan2.Core.Logging
{
    public class FileLogger : IFileLogger, IDisposable
    {
        readonly ILog _logger;
        readonly StreamWriter _logFileWriter;
        readonly Stopwatch _stopwatch;
        private readonly object _lock = new object();
        private bool _disposed;

        public FileLogger(Type type, string filename)
        {
            if (type == null)
            {
                throw new ArgumentException("No type defined");
            }

            _logger = LogManager.GetLogger(type);
            // ReSharper disable once AssignNullToNotNullAttribute
            var logFileInfo = new FileInfo(filename);
            // Creates missing parent directories so that opening the writer on a new path does not
            // fail.
            if (logFileInfo.Directory?.Exists == false)
                logFileInfo.Directory.Create();
            // StreamWriter(string) overwrites any existing file at this path instead of appending.
            _logFileWriter = new StreamWriter(filename);
            _stopwatch = new Stopwatch();
        }

        public void Info(string message)
        {
            lock (_lock)
            {
                _logger.Info(message);
                WriteMessageToLogFile(null, message);
            }
        }
        
        public void Warning(string message)
        {
            lock (_lock)
            {
                _logger.Warn(message);
                WriteMessageToLogFile("WARNING!", message);
            }
        }

        public void Error(Exception exception)
        {
            lock (_lock)
            {
                // log4net gets the message with the exception attached, while the file gets the
                // full exception text, including the stack trace.
                _logger.Error(exception.Message, exception);
                WriteMessageToLogFile("ERROR!", exception.ToString());
            }
        }

        void WriteMessageToLogFile(string prefix, string message)
        {
            // The clock starts on the first message, so the first line reads 00:00.000.
            if (!_stopwatch.IsRunning)
                _stopwatch.Start();
            bool emptyPrefix = string.IsNullOrWhiteSpace(prefix);
            if (!emptyPrefix)
                _logFileWriter.WriteLine();
            // Format is minutes:seconds.milliseconds, so 75.5 s prints 01:15.500. Only the minutes
            // component is shown, so 61 minutes prints as 01.
            var dateTimeString = _stopwatch.Elapsed.ToString(@"mm\:ss\.fff");
            string line = emptyPrefix
                ? string.Format(CultureInfo.InvariantCulture, "{0} {1}", dateTimeString, message)
                : string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", dateTimeString, prefix, message);
            _logFileWriter.WriteLine(line);
            if (!emptyPrefix)
                _logFileWriter.WriteLine();
            _logFileWriter.Flush();
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            _stopwatch.Stop();
            _logFileWriter.Flush();
            _logFileWriter.Dispose();
        }
    }
}
