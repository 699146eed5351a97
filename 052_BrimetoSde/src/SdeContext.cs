/*
 * Holds the process-wide engine setup and at most one open scan database. Initialize must run
 * first: it creates the logger, starts the engine with automatic saving off, records the newest
 * engine temp folder, subscribes an engine Log created with warning level to forward events into
 * the logger, and raises the cloud cache to at least 500,000,000 bytes. OpenOrCreate then opens an
 * existing database file or creates a new one and records the context as Instance. Dispose clears
 * Instance so another database can be opened. CleanupOnApplicationExit shuts the engine down and
 * detaches the log handler.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Brimeto.Sde.Exceptions;

namespace Brimeto.Sde;

public sealed class SdeContext : IDisposable
{
    private static ILogger? _logger;
    private static Log? _sdeLoggerRef;

    /// <summary>
    /// Initializes the logging and the SDE library
    /// </summary>
    /// <remarks>
    /// This method has to be called as early as possible.
    /// </remarks>
    /// <param name="factory"></param>
    public static void Initialize(ILoggerFactory factory)
    {
        ArgumentNullException.ThrowIfNull(factory);
        // A second Initialize call throws, because the logger field is already set.
        if (_logger != null)
        {
            throw new InvalidOperationException();
        }

        _logger = factory.CreateLogger("SDE");

        _logger.LogInformation("Initialize SDE {version}", SdeVersionInfo.GetVersion());

        try
        {
            Library.Init(null);

            Database.AutomaticSaving(false);
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "Failed to initialize Scan Data Engine (SDE)");
            // Engine start-up failures are logged as critical and rethrown as
            // SdeInitializationException, with the original as the inner exception.
            throw new SdeInitializationException(ex.Message, ex);
        }

        // Null when no matching temp folder exists. TempDirectory then stays null and SdeLogFiles
        // yields nothing.
        var tempDir = GetLatestTempDir()?.FullName;
        _logger.LogInformation("temp storage: {path}", tempDir);

        TempDirectory = tempDir;

        // Kept in a static field so the handler can be removed from the same Log instance at
        // shutdown.
        _sdeLoggerRef = new Log(SdeErrorLevel.Warning);
        _sdeLoggerRef.LogEvent += SdeLoggingCallback;

        // Only raises the cache size, so a larger value already set is kept.
        if (Library.CloudCacheSize < 500_000_000)
        {
            // 500 MB is the default value of RWE.
            Library.CloudCacheSize = 500_000_000;
        }
    }

    public static void CleanupOnApplicationExit()
    {
        // Throws when Initialize never reached its end, because the log reference is set only
        // there.
        if (_sdeLoggerRef is null) { throw new InvalidOperationException(); }

        _logger.LogInformation("Shutdown Scan Data Engine");

        Library.Uninit();

        _sdeLoggerRef.LogEvent -= SdeLoggingCallback;
        _sdeLoggerRef = null;
    }

    public static string? TempDirectory { get; private set; }
    public static IEnumerable<FileInfo> SdeLogFiles
    {
        get
        {
            var tempDir = TempDirectory;
            // Yields nothing when no temp folder was found or the folder is gone. Otherwise it
            // returns only .txt and .log files, lazily.
            if (tempDir is null) return [];
            var dirInfo = new DirectoryInfo(tempDir);
            if (dirInfo.Exists == false)
            {
                return [];
            }
            return dirInfo.EnumerateFiles().Where(w => w.Extension is ".txt" or ".log");
        }
    }
    public static SdeContext? Instance { get; private set; }

    public static SdeContext OpenOrCreate(string dbFile)
    {
        if (_logger is null)
        {
            throw new InvalidOperationException("Logging not initialized");
        }
        // Only one context may be open at a time. The previous context must be disposed first,
        // which clears Instance.
        if (Instance != null)
        {
            throw new InvalidOperationException("Existing SDE context was not disposed");
        }
        ArgumentException.ThrowIfNullOrEmpty(dbFile);

        Database db;
        // An existing file that fails to open is reported as a corrupted database carrying the
        // file name. A missing file is created instead.
        if (File.Exists(dbFile))
        {
            try
            {
                _logger.LogInformation("Open {file}", dbFile);
                db = Database.Open(dbFile);
            }
            catch (Exception ex)
            {
                throw new SdeDataBaseCorruptedException("Failed to open the SDE database (" + ex.Message + ")", ex)
                {
                    DbFileName = dbFile
                };
            }
        }
        else
        {
            _logger.LogInformation("Create {file}", dbFile);
            db = Database.Create(dbFile);
        }
        var result = new SdeContext(db);
        Instance = result;
        return result;
    }

    private SdeContext(Database database)
    {
        Database = database;
    }

    public Database Database { get; }

    private void Dispose(bool disposing)
    {
        // Instance is cleared even when called from the finalizer, but the database is disposed
        // only on an explicit Dispose.
        Instance = null;
        if (disposing)
        {
            _logger!.LogInformation("Dispose SDE DB");
            Database.Dispose();
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    ~SdeContext()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: false);
    }

    private static DirectoryInfo? GetLatestTempDir()
    {
        var tempDir = new DirectoryInfo(Path.GetTempPath());
        // Folders matching ~RWTMP* in the system temp path are ordered newest first by creation
        // time, and only the first is returned.
        var rwTempDirectories = tempDir.EnumerateDirectories("~RWTMP*").OrderByDescending(m => m.CreationTimeUtc).ToArray();

        if (rwTempDirectories.Length == 0) return null;

        return rwTempDirectories[0];
    }
    private static void SdeLoggingCallback(string message, SdeErrorLevel errorType)
    {
        // Info and Normal messages are dropped. Message maps to Trace and any unlisted level to
        // Critical.
        switch (errorType)
        {
            case SdeErrorLevel.Critical:
                _logger!.LogCritical(message);
                break;
            case SdeErrorLevel.Error:
                _logger!.LogError(message);
                break;
            case SdeErrorLevel.Info:
                break;
            case SdeErrorLevel.Normal:
                break;
            case SdeErrorLevel.Warning:
                _logger!.LogWarning(message);
                break;
            case SdeErrorLevel.Message:
                _logger!.LogTrace(message);
                break;
            case SdeErrorLevel.Debug:
                _logger!.LogDebug(message);
                break;
            default:
                _logger!.LogCritical(message);
                break;
        }
    }
}
