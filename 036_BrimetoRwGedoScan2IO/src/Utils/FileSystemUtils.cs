/*
 * File-system helpers: the drive that holds a path, and removal of a folder left empty.
 */
using System.IO;

namespace Brimeto.Rw.GedoScan2.IO.Utils
{
    public static class FileSystemUtils
    {
        /// <summary>
        /// The drive of the path's root; throws like DriveInfo for a path without one.
        /// </summary>
        public static DriveInfo GetDriveInfo(string path)
        {
            return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
        }

        /// <summary>
        /// Deletes the folder only when it holds no file and no sub folder.
        /// </summary>
        public static void DeleteDirectoryIfEmpty(this DirectoryInfo directory)
        {
            if (directory.Exists && !directory.EnumerateFileSystemInfos().Any())
            {
                directory.Delete();
            }
        }
    }
}
