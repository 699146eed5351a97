/*
 * A scan linked into a 3D analysis, exposing measurement metadata, device id, scan GUID, point
 * count and whether it is displayed.
 */
using System;
using Brimeto.Rw.GedoScan2.IO.Project.Measurement;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

public interface ILinkedScan
{
    string Analysis3DHeader { get; }

    IAnalysis3D Parent { get; }
    MeasurementMetadata MeasurementMetadata { get; }
    string Measurement { get; }
    string Name { get; }
    Int32 DeviceId { get; }

    bool IsDisplayed { get; }
    Guid ScanId { get; }
    long PointCount { get; }
}
