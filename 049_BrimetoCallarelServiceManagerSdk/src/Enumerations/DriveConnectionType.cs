/*
 * Classifies how a drive is attached; Unknown is 0, the enum's default value.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Enumerations;

public enum DriveConnectionType
{
    Unknown = 0,
    Internal = 1,
    USB = 2,
    External = 3,
    Network = 4,
    Virtual = 5
}
