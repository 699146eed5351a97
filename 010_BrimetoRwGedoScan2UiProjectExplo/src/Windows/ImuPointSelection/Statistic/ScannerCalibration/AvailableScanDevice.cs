/*
 * Builds the selectable scan devices, each holding a device id and a display name. The collection
 * overload maps every device through the single-device overload. When there is more than one
 * device, it prepends an entry with id -1 whose name joins all device names. Equality and hashing
 * use only DeviceId, so two entries with the same id compare equal even when their names differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.ScannerCalibration;

public sealed class AvailableScanDevice : ViewModelBase, IEquatable<AvailableScanDevice>
{
    public static AvailableScanDevice[] Create(IEnumerable<ScanGeometryDevice> devices)
    {
        ArgumentNullException.ThrowIfNull(devices);

        var l = new List<AvailableScanDevice>(3);
        foreach (var d in devices)
        {
            l.Add(Create(d));
        }

        if (l.Count == 0)
        {
            // An empty sequence is rejected, and the exception message is the count "0".
            throw new ArgumentException(l.Count.ToString());
        }

        if (l.Count > 1)
        {
            var sName = string.Join(' ', l.Select(s => s.Name));
            // For devices named "A" and "B", the result is [(-1, "A B"), A, B].
            l.Insert(0, new AvailableScanDevice(-1, sName));
        }

        return l.ToArray();
    }

    public static AvailableScanDevice Create(ScanGeometryDevice device)
    {
        ArgumentNullException.ThrowIfNull(device);
        string name;
        if (!string.IsNullOrWhiteSpace(device.ConfigName))
        {
            name = Localizer.Get("ScanGeometryConfigName/" + device.ConfigName);
            // A lookup whose result starts with "Missing Key: " counts as untranslated, and the
            // raw ConfigName is shown instead.
            name = name.StartsWith("Missing Key: ") ? device.ConfigName : name;
        }
        else
        {
            // With no usable ConfigName, the scanner type's enum name becomes the label.
            name = device.ScannerType.ToString();
        }

        return new AvailableScanDevice(device.DeviceId, name);
    }

    private AvailableScanDevice(int deviceId, string name)
    {
        DeviceId = deviceId;
        Name = name;
    }

    public int DeviceId { get; }

    public string Name { get; }

    public bool Equals(AvailableScanDevice other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        return DeviceId == other.DeviceId;
    }

    public override bool Equals(object obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        return Equals(obj as AvailableScanDevice);
    }

    public override int GetHashCode()
    {
        return DeviceId;
    }

    /// <summary>
    /// The two-argument call resolves to the static object.Equals. It handles null on either side,
    /// then defers to the DeviceId comparison.
    /// </summary>
    public static bool operator ==(AvailableScanDevice left, AvailableScanDevice right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(AvailableScanDevice left, AvailableScanDevice right)
    {
        return !Equals(left, right);
    }
}
