using System.Collections.Generic;
using System.Threading.Tasks;
using Brimeto.Callarel.ServiceManager.Sdk.Models;

namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

/// <summary>
/// Defines the contract for services that detect drives on the system.
/// </summary>
public interface IDriveDetectorService
{
    /// <summary>
    /// Asynchronously retrieves complete information about all available drives on the system.
    /// </summary>
    /// <returns>An IReadOnlyList of CompleteDriveInfo instances representing the detected drives.</returns>
    Task<IReadOnlyList<CompleteDriveInfo>> GetAllDrivesAsync();
}
