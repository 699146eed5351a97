using System;
using System.Collections.Generic;

namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

/// <summary>
/// Represents a physical disk drive retrieved from WMI (Win32_DiskDrive).
/// </summary>
#pragma warning disable CA1040
public interface IWmiDiskDrive
#pragma warning restore CA1040
{
    /// <summary>
    /// Gets the unique identifier for the disk drive.
    /// </summary>
    string? DeviceId { get; }

    /// <summary>
    /// Gets the index of the disk drive.
    /// </summary>
    int Index { get; }

    /// <summary>
    /// Gets the type of media in the disk drive (e.g. Fixed Hard Disk, Removable Media, etc.).
    /// </summary>
    string? MediaType { get; }

    /// <summary>
    /// Gets the interface type of the disk drive (e.g. SATA, IDE, USB, SCSI).
    /// </summary>
    string? InterfaceType { get; }

    /// <summary>
    /// Gets the drive model information.
    /// </summary>
    string? Model { get; }

    /// <summary>
    /// Gets a collection of logical drives, a drive letter like C: or D: that are extracted from WMI's partition-based Associators query.
    /// </summary>
    IEnumerable<string> LogicalDrives { get; }
}
