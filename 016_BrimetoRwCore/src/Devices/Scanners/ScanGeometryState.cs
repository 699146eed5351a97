/*
 * Results of validating a scan geometry: Valid, or which trolley, tower, scanner or device
 * configuration is modified, inconsistent, undefined or missing.
 */
using Brimeto.Rw.Core.Devices.Scanners;

namespace Brimeto.Rw.Core.Devices.Scanners
{
    /// <summary>
    /// The scan geometry validation result.
    /// </summary>
    public enum ScanGeometryState
    {
        Valid,
        ModificationsDetected,
        InconsistentConfigurationSections,
        MissingTrolleyGeometry,
        UndefinedTowerPosition,
        UndefinedScannerType,
        MissingScanDevices,
        MissingScanDeviceGeometry
    }
}
