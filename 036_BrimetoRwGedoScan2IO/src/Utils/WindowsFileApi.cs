/*
 * Forces the operating system to write the cached data of a project's files to the disk.
 */
using System;
using System.IO;
using log4net;

namespace Brimeto.Rw.GedoScan2.IO.Utils
{
    public static class WindowsFileApi
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(WindowsFileApi));

        /// <summary>
        /// Flushes every file below the folder to the disk; false when a file could not be flushed.
        /// </summary>
        public static bool TryFlushPendingWritesToDisk(DirectoryInfo directory)
        {
            try
            {
                foreach (var file in directory.EnumerateFiles("*", SearchOption.AllDirectories))
                {
                    using var stream = new FileStream(file.FullName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                    stream.Flush(true);
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Warn("failed to flush pending writes in " + directory.FullName, e);
                return false;
            }
        }
    }
}
