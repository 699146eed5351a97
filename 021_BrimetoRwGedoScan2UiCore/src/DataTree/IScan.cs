/*
 * Describes one scan: name, device id, measurement metadata and name, scan GUID, point count and
 * 3D bounds.
 */
using System;
using Brimeto.Rw.GedoScan2.IO.Project.Measurement;
using Brimeto.Sde.Ext;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

public interface IScan
{
    string Name { get; }
    Int32 DeviceId { get; }
    MeasurementMetadata MeasurementMetadata { get; }
    string Measurement { get; }
    Guid ScanId { get; }
    long PointCount { get; }
    Rect3D Bounds { get; }
}
