/*
 * Checks that purging old logs deletes only the program's own log files older than fourteen days,
 * in the folder of the file log4net currently writes to.
 */
using System;
using System.IO;
using Brimeto.Rw.GedoScan2.Ui.Core;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using Xunit;

namespace Brimeto.Rw.GedoScan2.App.Tests
{
    public sealed class LoggingTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("logs").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Writes a small file and backdates its last write time by the given number of days.
        /// </summary>
        private string Touch(string name, double daysOld)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllText(path, "log");
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddDays(-daysOld));
            return path;
        }

        [Fact]
        public void Start_purges_program_logs_older_than_fourteen_days_beside_the_current_log()
        {
            var current = Path.Combine(_dir, "Brimeto.Rw.GedoScan2.App_current.log");
            var appender = new FileAppender { File = current, Layout = new SimpleLayout() };
            appender.ActivateOptions();
            BasicConfigurator.Configure(log4net.LogManager.GetRepository(), appender);
            // At 15.3 days the file is past the limit and is deleted, while 13.9 days stays.
            // Other.log stays at 30 days because its name lacks the program prefix.
            var old = Touch("Brimeto.Rw.GedoScan2.App_20200101.log", 15.3);
            var recent = Touch("Brimeto.Rw.GedoScan2.App_20200102.log", 13.9);
            var other = Touch("Other.log", 30);

            try
            {
                Logging.PurgeOldLogs();
            }
            finally
            {
                // Resetting in finally removes the temporary appender even if the purge throws, so
                // later tests do not log into this folder.
                log4net.LogManager.GetRepository().ResetConfiguration();
            }

            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));
            Assert.True(File.Exists(other));
            Assert.Equal(current, Appdata.LogFile.FullName);
        }
    }
}
