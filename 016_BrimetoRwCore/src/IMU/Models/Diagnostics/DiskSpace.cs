/*
 * Snapshot of one drive's capacity in bytes, under a name such as the system or data constant.
 * UsedBytes is derived once in the constructor as total minus free and is not recomputed if
 * TotalBytes or FreeBytes are set later.
 */
using System.Globalization;

namespace Brimeto.Rw.Core.IMU.Models.Diagnostics
{
    public class DiskSpace
    {
        public const string SystemDriveName = "system";
        public const string DataDriveName = "data";

        public DiskSpace(string driveName, long total, long free)
        {
            DriveName = driveName;
            TotalBytes = total;
            FreeBytes = free;
            UsedBytes = total - free;
        }

        public string DriveName { get; set; }

        public long TotalBytes { get; set; }

        public long FreeBytes { get; set; }

        public long UsedBytes { get; set; }

        public override string ToString()
        {
            // Bytes are shown as whole MiB, e.g. 3,145,728 free bytes print as 3MiB.
            return string.Format(NumberFormatInfo.InvariantInfo, "{0}: {1:F0}MiB free (total {2:F0}MiB)",
                DriveName, FreeBytes / 1024.0 / 1024, TotalBytes / 1024.0 / 1024);
        }
    }
}
