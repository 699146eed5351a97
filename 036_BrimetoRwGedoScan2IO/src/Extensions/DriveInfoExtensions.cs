/*
 * Text for log lines about the free space of a drive.
 */
using System.Globalization;
using System.IO;

namespace Brimeto.Rw.GedoScan2.IO.Extensions
{
    public static class DriveInfoExtensions
    {
        /// <summary>
        /// Drive name with its free and total space in GB, e.g. "C:\ 12.3 GB free of 256.0 GB".
        /// </summary>
        public static string GetFreeSpaceString(this DriveInfo drive)
        {
            const double gb = 1024.0 * 1024.0 * 1024.0;
            return string.Format(CultureInfo.InvariantCulture, "{0} {1:0.0} GB free of {2:0.0} GB",
                drive.Name, drive.AvailableFreeSpace / gb, drive.TotalSize / gb);
        }
    }
}
