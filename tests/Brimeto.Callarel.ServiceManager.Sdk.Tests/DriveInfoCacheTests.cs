/*
 * Checks that DriveInfoCache picks up a change of drive letters. A DispatchProxy implements
 * IFileSystemService from the Roots array. The detector stub reads the same Drives instance, so
 * changing Roots changes both the file system's view and the detector's view at once. Only
 * GetLogicalDrives and GetPathRoot are answered, and any other call throws NotSupportedException.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Brimeto.Callarel.ServiceManager.Sdk.Enumerations;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.ServiceManager.Sdk.Models;
using Brimeto.Callarel.ServiceManager.Sdk.Services;
using Xunit;

namespace Brimeto.Callarel.ServiceManager.Sdk.Tests
{
    public class DriveInfoCacheTests
    {
        /// <summary>
        /// A file system that shows the drive letters in Roots; the detector reads the same letters.
        /// </summary>
        public class Drives : DispatchProxy
        {
            /// <summary>
            /// This field is public and changeable, so the test can swap drives between two cache
            /// reads.
            /// </summary>
            public string[] Roots = { "C:\\", "D:\\" };

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                switch (targetMethod.Name)
                {
                    case nameof(IFileSystemService.GetLogicalDrives):
                        return Roots.Select(r => (ILogicalDriveInfo)new LogicalDrive(r)).ToList();
                    case nameof(IFileSystemService.GetPathRoot):
                        // The root is the first three characters, so a path such as "D:\\data"
                        // gives "D:\\". This works only for paths that start with a drive letter.
                        return ((string)args[0]).Substring(0, 3);
                    default:
                        throw new System.NotSupportedException(targetMethod.Name);
                }
            }
        }

        /// <summary>
        /// Every drive reports fixed sizes and 50 percent free space, so only the root name differs
        /// from one drive to another.
        /// </summary>
        record LogicalDrive(string RootDirectoryFullName) : ILogicalDriveInfo
        {
            public bool IsReady => true;
            public DriveType DriveType => DriveType.Fixed;
            public string DriveFormat => "NTFS";
            public long AvailableFreeSpace => 50;
            public long TotalSize => 100;
            public byte FreeSpaceAsPercentage => 50;
            public byte CalculateFreeSpacePercentage(long spaceToReserve) => 50;
        }

        /// <summary>
        /// GetAllDrivesAsync reads drives.Roots on every call, so it always reports the current
        /// letters.
        /// </summary>
        class Detector(Drives drives) : IDriveDetectorService
        {
            public Task<IReadOnlyList<CompleteDriveInfo>> GetAllDrivesAsync() =>
                Task.FromResult<IReadOnlyList<CompleteDriveInfo>>(drives.Roots
                    .Select(r => new CompleteDriveInfo(r, DriveType.Fixed, DriveConnectionType.Internal, 100, 50))
                    .ToList());
        }

        [Fact]
        public async Task A_drive_swapped_for_one_under_another_letter_is_listed()
        {
#pragma warning disable CA1416
            var fileSystem = DispatchProxy.Create<IFileSystemService, Drives>();
            // The proxy that DispatchProxy.Create returns is an instance of Drives. Casting
            // through object gives access to Roots on the same object the cache uses.
            var machine = (Drives)(object)fileSystem;
            var cache = new DriveInfoCache(new Detector(machine), fileSystem);
            // The first read fills the cache with drives C and D.
            await cache.GetDrivesAsync();

            // D is replaced by E and the number of drives stays at two. The second read therefore
            // has to notice a change of letter, not a change in count.
            machine.Roots = new[] { "C:\\", "E:\\" };
            var drives = await cache.GetDrivesAsync();
#pragma warning restore CA1416

            // The listed roots must match the new letters in order.
            Assert.Equal(machine.Roots, drives.Select(d => d.RootDirectoryFullName));
        }
    }
}
