/*
 * Shared free-space threshold. It is static readonly rather than const, so callers read the value
 * at run time.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Constants;

public static class DiskSpaceConstants
{
    // Minimum percentage of free space required after operations (e.g., file transfers)
    public static readonly byte DiskSpaceThresholdPercentage = 10;
}
