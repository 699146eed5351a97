/*
 * Named MSFT_Disk bus type codes for comparing IMsftDisk.BusType. Only some codes are named, and
 * values in between, such as 2 or 4 to 6, have no constant.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Constants;

/// <summary>
/// Holds MSFT_Disk BusType constant values.
/// Reference: https://learn.microsoft.com/en-us/windows-hardware/drivers/install/busfabrictype
/// </summary>
public static class BusTypes
{
    public const int Scsi = 1;
    public const int Ata = 3;
    /// <summary>
    /// USB disks report Usb (7). FileBackedVirtual (15) is the file-backed virtual disk code,
    /// which DriveDetectorService classifies as Virtual.
    /// </summary>
    public const int Usb = 7;
    public const int Sas = 10;
    public const int Sata = 11;
    public const int Virtual = 14;
    public const int FileBackedVirtual = 15;
    public const int NvMe = 17;
}
