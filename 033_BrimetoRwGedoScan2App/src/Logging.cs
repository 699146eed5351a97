/*
 * Sets up log4net and routes the generic host's logging through it, then deletes old log files.
 * Initialize must run before PurgeOldLogs, because the purge finds the log directory from the
 * first configured log4net FileAppender. ConfigureGenericHostLogging is passed to the host
 * builder, so host logs go to the same log4net output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.Wpf.Core;
using log4net;
using log4net.Appender;

namespace Brimeto.Rw.GedoScan2.App
{
    internal static class Logging
    {
        internal static void Initialize()
        {
            // Reads the log4net configuration from the application configuration file, then logs a
            // start line with the bitness, from IntPtr.Size × 8 (8 gives 64), along with the
            // runtime, OS and UI culture.
            log4net.Config.XmlConfigurator.Configure();
            var logger = LogManager.GetLogger("App");
            logger.InfoFormat("Starting {0} {1} v{2} on {3}bit {4} and {5} ({6})", "Brimeto", "GedoScanOffice2", Utilities.GetPublishedVersion(),
                   IntPtr.Size * 8, RuntimeInformation.FrameworkDescription, RuntimeInformation.OSDescription, System.Globalization.CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Configure .NET Generic Host logging (built on Microsoft.Extensions.Logging) 
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="builder"></param>
        internal static void ConfigureGenericHostLogging(HostBuilderContext ctx, ILoggingBuilder builder)
        {
            // Removing the default providers leaves log4net as the only output.
            builder.ClearProviders();
            builder.AddLog4Net();

            // Setup logging
            builder.Services.Configure<LoggerFilterOptions>(options =>
            {
                options.MinLevel = LogLevel.Information;
                // Categories that start with "Microsoft" log only Warning and above; all others
                // log Information and above.
                options.Rules.Add(new LoggerFilterRule(null, "Microsoft", LogLevel.Warning, null));
            });
        }

        /// <summary>
        /// Cleanup old log files
        /// </summary>
        internal static void PurgeOldLogs()
        {
            var logger = LogManager.GetLogger("App");
            try
            {
                // Only the first FileAppender is used; its file also becomes Appdata.LogFile, and
                // its folder is the one that gets purged.
                var appender = LogManager.GetRepository().GetAppenders().OfType<FileAppender>().FirstOrDefault();
                if (appender == null)
                {
                    logger.Warn("Failed to purge logs, no FileAppender");
                    return;
                }

                var logfile = new FileInfo(appender.File);
                Appdata.LogFile = logfile;
                var logdir = logfile.Directory;
                if (logdir == null)
                {
                    logger.Warn("Failed to purge logs, logfile.Directory is null");
                    return;
                }

                var files = new List<FileInfo>(logdir.EnumerateFiles("Brimeto.Rw.GedoScan2.App*.log"));
                var now = DateTime.UtcNow;

                // Files are visited oldest first by last write time.
                var oldFiles = files.OrderBy(o => o.LastWriteTimeUtc);
                foreach (var file in oldFiles)
                {
                    // Permissions are relaxed on every matching file, including the ones that are
                    // kept.
                    if (!file.TryRelaxFilePermissions())
                    {
                        logger.WarnFormat("Cannot relax file permissions on '{0}'", file.Name);
                    }

                    var age = now - file.LastWriteTimeUtc;
                    // Files at most 14 days old are kept: a file 14.0 days old stays, and one 15.3
                    // days old is deleted.
                    if (age.TotalDays <= 14.0)
                    {
                        continue;
                    }

                    logger.InfoFormat("remove '{0}' ({1:F0} days old)", file.Name, age.TotalDays);
                    try
                    {
                        // Only an access error is caught here. Any other exception goes to the
                        // outer catch, which ends the loop.
                        file.Delete();
                    }
                    catch (UnauthorizedAccessException)
                    {
                        logger.Warn("Failed (insufficient file permission)");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is only logged, so a failed purge never stops application startup.
                logger.Error("Failed to purge old logs", ex);
            }
        }
    }
}
