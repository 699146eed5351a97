/*
 * Keeps drive-detection results so that repeated lookups can reuse them. GetDrivesAsync serves
 * cached data while it is fresh, RefreshAsync re-detects on demand, and IsCacheStaleAsync compares
 * the data's age with a timeout.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Brimeto.Callarel.ServiceManager.Sdk.Models;

namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

public interface IDriveInfoCache
{
    /// <summary>
    /// Returns the complete list of local drives (using cached data if it’s fresh).
    /// </summary>
    Task<IReadOnlyList<CompleteDriveInfo>> GetDrivesAsync();

    /// <summary>
    /// Forces a cache refresh by re‐detecting the drives.
    /// </summary>
    Task RefreshAsync();

    /// <summary>
    /// Determines whether the cached data is older than the configured timeout.
    /// </summary>
    Task<bool> IsCacheStaleAsync();
}
