/*
 * Finds the engine beside the application and starts its wrapper. IsInstalled and CreateInstance
 * both use the eCogEngine folder under the application base directory. InitializeAsync first
 * restarts the shared log file with a timestamp line, then builds the wrapper on a thread-pool
 * thread.
 */
using System.Linq;
using Brimeto.eCognition.Engine;

namespace Brimeto.Rw.eCognition;

public static class ECognition
{
    /// <summary>
    /// Determine location of eCog engine, test if it is indeed installed and returns true if so.
    /// </summary>
    public static bool IsInstalled()
    {
        DirectoryInfo eCogLocation = new(GetECogLocation());
        return eCogLocation.Exists && eCogLocation.EnumerateFiles("Engine.dll").Any();
    }

    /// <summary>
    /// Try to write a human-readable log file to %PROGRAMDATA%\Brimeto\Brimeto.Rw.eCognition.log
    /// then async instantiate the native wrapper to the eCog API.
    /// </summary>
    public static async Task<ECognitionApiWrapper> InitializeAsync()
    {
        try
        {
            // WriteAllText replaces any earlier contents. Failures such as a missing Brimeto
            // folder or denied access are swallowed, so logging never stops startup.
            await File.WriteAllTextAsync(LogFileLocation, DateTime.Now + Environment.NewLine).ConfigureAwait(false);
        }
        catch (Exception)
        {
            /* ignored */
        }

        return await Task.Run(CreateInstance).ConfigureAwait(false);
    }

    private static ECognitionApiWrapper CreateInstance() => new(GetECogLocation(), LogFileLocation, null);

    internal static string GetECogLocation()
    {
        string appDir = AppContext.BaseDirectory;
        return Path.Combine(appDir, "eCogEngine");
    }

    /// <summary>
    /// Internally settable, so the path used by the wrapper and by ClassificationJobBase can be
    /// changed before InitializeAsync runs.
    /// </summary>
    internal static string LogFileLocation { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Brimeto", "Brimeto.Rw.eCognition.log");
}
