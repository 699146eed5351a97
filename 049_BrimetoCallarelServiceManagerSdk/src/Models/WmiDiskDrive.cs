using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

/// <summary>
/// Implementation of <see cref="IWmiDiskDrive"/> interface.
/// </summary>
public class WmiDiskDrive : IWmiDiskDrive
{
    /// <summary>
    /// Gets or sets the index of the disk drive.
    /// </summary>
    public int Index { get; set; }

    /// <summary>
    /// Gets or sets the device ID of the disk drive.
    /// </summary>
    public string DeviceId { get; set; } = "";

    /// <summary>
    /// Gets or sets the media type of the disk drive.
    /// </summary>
    public string MediaType { get; set; } = "";

    /// <summary>
    /// Gets or sets the interface type of the disk drive.
    /// </summary>
    public string InterfaceType { get; set; } = "";

    /// <summary>
    /// Gets or sets the model of the disk drive.
    /// </summary>
    public string Model { get; set; } = "";

    /// <summary>
    /// Gets or sets the logical drives associated with this disk drive.
    /// </summary>
    public IEnumerable<string> LogicalDrives { get; set; } = new List<string>();
}
