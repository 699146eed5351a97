/*
 * Judges a drive as workspace storage and returns a list of DriveDetail values. The free-space
 * floor defaults to 10 percent, which matches DiskSpaceConstants.
 */
using System.Collections.Generic;
using Brimeto.Callarel.ServiceManager.Sdk.Enumerations;

namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

public interface IDriveEligibilityService
{
    IReadOnlyList<DriveDetail> DetermineEligibility(ICompleteDriveInfo driveInfo, long requiredSpace = 0, float minimumFreeSpacePercentage = 10);
    bool HasWritePermission(string driveRootPath);
}
