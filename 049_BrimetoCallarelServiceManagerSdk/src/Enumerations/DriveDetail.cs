/*
 * Reasons a drive may be unsuitable for workspace storage, returned as a list by the eligibility
 * check. No member has an explicit value, so their order fixes them, and DriveNotReady is 0.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Enumerations;

public enum DriveDetail
{
    DriveNotReady,
    NotInternalConnection,
    NotFixedDrive,
    RemovableDrive,
    UsbConnection,
    ExternalDrive,
    OpticalDrive,
    NetworkDrive,
    VirtualDrive,
    UnknownConnectionType,
    ExternalMediaType,
    InsufficientSpace,
    NoWritePermission,
    FreeSpaceCalculationError,
    CurrentDrive,
    Undetermined
}
