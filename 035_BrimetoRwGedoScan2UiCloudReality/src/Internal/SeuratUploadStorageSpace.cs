/*
 * Creates one working directory per upload under a fixed folder in the temp path, and reports free
 * space on the drive that holds that folder.
 */
using System;
using System.IO;
using Brimeto.Rw.Core.Utils;

namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.Internal
{
    internal static class SeuratUploadStorageSpace
    {
        private const string SubDirectory = @".BrimetoRealityCaptureUploads";

        private static string RootUploadDirectory => Path.Combine(Path.GetTempPath(), SubDirectory);

        internal static string GetNewUploadDirectory()
        {
            // The name has one-second resolution. A second call within the same second finds the
            // directory already there and throws.
            var name = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            var path = Path.Combine(RootUploadDirectory, name);
            if (Directory.Exists(path))
            {
                throw new ApplicationException(path + " already exists");
            }

            // Also creates the root folder if it does not exist yet.
            Directory.CreateDirectory(path);
            return path;
        }

        internal static FileSize GetAvailableFreeDiskSpace()
        {
            // Measured at the upload root, which is the same location GetNewUploadDirectory writes
            // to.
            DriveInfo drive = new DriveInfo(RootUploadDirectory);
            return new FileSize(drive.AvailableFreeSpace);
        }
    }
}
