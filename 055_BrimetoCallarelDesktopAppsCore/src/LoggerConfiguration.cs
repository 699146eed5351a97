/*
 * Replaces NLog's process-wide configuration with a single file target at the application's log
 * file path. It logs all loggers from the chosen level upward and rolls the file into numbered
 * archives by size.
 */
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using System.Text;

namespace Brimeto.Callarel.DesktopApps.Core;

public class LoggerConfiguration
{
    public static void Setup(IDesktopAppSettings appSettings, NLog.LogLevel defaultLogLevel = null, int maxArchiveFiles = 5, int archiveSizeMB = 10)
    {
        var config = new LoggingConfiguration();

        // For Sync.log, the archives are Sync.{#}.log in the same folder, with at most
        // maxArchiveFiles kept. The default 10 MB limit is 10485760 bytes. archiveSizeMB must stay
        // below 2048, because the size is computed as an int.
        var target = new FileTarget("allfile")
        {
            FileName = appSettings.LogFilePath,
            Layout = new SimpleLayout("${longdate}|${event-properties:item=EventId:whenEmpty=0}|${level:uppercase=true}|${logger}|${message} ${exception:format=tostring}"),
            ArchiveFileName = Path.Combine(Path.GetDirectoryName(appSettings.LogFilePath), Path.GetFileNameWithoutExtension(appSettings.LogFilePath) + ".{#}.log"),
            ArchiveAboveSize = archiveSizeMB * 1024 * 1024,
            ArchiveNumbering = ArchiveNumberingMode.Rolling,
            MaxArchiveFiles = maxArchiveFiles,
            ConcurrentWrites = true,
            AutoFlush = false, // Enhances performance
            BufferSize = 16384, // Enhances performance
            KeepFileOpen = true, // Enhances performance
            OpenFileCacheTimeout = 30, // Enhances performance
            EnableFileDelete = true,
            CreateDirs = true,
            ReplaceFileContentsOnEachWrite = false,
            Encoding = Encoding.UTF8
        };

        config.AddTarget(target);

        // A null level means Trace, so every entry is written.
        var rule = new LoggingRule("*", defaultLogLevel == null ? NLog.LogLevel.Trace : defaultLogLevel, target);

        config.LoggingRules.Add(rule);

        NLog.LogManager.Configuration = config;

        // Applies the new configuration to loggers that were created before this call.
        NLog.LogManager.ReconfigExistingLoggers();
    }
}
