/*
 * Adapts a framework DriveInfo to the SDK's logical drive interface by wrapping it in a new
 * LogicalDriveInfo.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.ServiceManager.Sdk.Models;

namespace Brimeto.Callarel.ServiceManager.Sdk.Extensions;

public static class DriveInfoExtensions
{
    public static ILogicalDriveInfo ToDriveInfo(this DriveInfo systemDriveInfo)
    {
        return new LogicalDriveInfo(systemDriveInfo);
    }
}
