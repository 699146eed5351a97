/*
 * Folders and log files of the application: the per-user folder (settings, layout, licence enable
 * list, user figures and templates), the folder shared by all users, the map tile cache, and the
 * log files beside the current log file, which the logging set-up hands in through LogFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brimeto.Rw.GedoScan2.Ui.Core
{
    public static class Appdata
    {
        private const string VendorFolder = "Brimeto";
        private const string ApplicationFolder = "GedoScanOffice2";

        public static string ApplicationDisplayName => "GEDO Scan Office 2";

        /// <summary>
        /// Created when first asked for.
        /// </summary>
        public static string UserDirectory =>
            Create(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));

        public static string CommonDirectory =>
            Create(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));

        /// <summary>
        /// Not created here, so that the tiles of an older version can be moved in.
        /// </summary>
        public static string MapTilesDirectory => Path.Combine(UserDirectory, "MapTiles");

        /// <summary>
        /// The current log file; null until logging has been set up.
        /// </summary>
        public static FileInfo LogFile { get; set; }

        /// <summary>
        /// The log files in the folder of the current log file, newest first.
        /// </summary>
        /// <param name="onlyReadable">only files that can be opened now (not locked by another process)</param>
        /// <param name="excludeCurrent">leave the current log file out</param>
        public static IEnumerable<FileInfo> EnumerateLogFiles(bool onlyReadable, bool excludeCurrent)
        {
            var logFile = LogFile;
            var directory = logFile?.Directory;
            if (directory == null || !directory.Exists)
            {
                return Enumerable.Empty<FileInfo>();
            }

            return directory.EnumerateFiles("*.log*")
                .Where(f => !excludeCurrent || !string.Equals(f.FullName, logFile.FullName, StringComparison.OrdinalIgnoreCase))
                .Where(f => !onlyReadable || IsReadable(f))
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .ToArray();
        }

        private static bool IsReadable(FileInfo file)
        {
            try
            {
                using var stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static string Create(string root)
        {
            var directory = Path.Combine(root, VendorFolder, ApplicationFolder);
            Directory.CreateDirectory(directory);
            return directory;
        }
    }
}
