/*
 * Describes one measurement for the project file: its name, how it was sourced or synchronized,
 * sync points and chainage values taken from a synchronized track, an optional point selection,
 * the scan geometry and the surveyed point markers. All public constructors lead to one private
 * constructor that rejects blank names. The track-based constructor maps the synchronization mode
 * to a source, copies the track's reference data into sorted arrays, then adds the markers.
 * Optional members are null when not supplied.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using CorePoint = Brimeto.Rw.Core.VectorMath.Point3D;

namespace Brimeto.Rw.GedoScan2.IO.Project.Measurement;

[DataContract(Name = "Measurement", Namespace = "urn:Brimeto.Rw.GedoScan2")]
public class MeasurementMetadata
{
    [DataMember(Name = "Name", IsRequired = true, Order = 0)]
    public string Name { get; private set; }

    [DataMember(Name = "Source", IsRequired = true, Order = 1)]
    public MeasurementSource Source { get; private set; }

    [DataMember(Name = "SynchronizationPoints", IsRequired = false, Order = 3)]
    public MeasurementSynchronizationPoint[] SynchronizationPoints { get; private set; }

    [DataMember(Name = "SynchronizationChainageValues", IsRequired = false, Order = 4)]
    public MeasurementSynchronizationChainage[] SynchronizationChainageValues { get; private set; }

    [DataMember(Name = "PointSelection", IsRequired = false, Order = 5)]
    public PointSelectionMetaData PointSelection { get; set; }

    /// <summary>
    /// Temporary property for backwards compatibility.
    /// Serialized version of ScanGeometry.
    /// </summary>
    [DataMember(Name = "ScanGeo", IsRequired = false, Order = 6)]
    [Obsolete("Use GetScanGeometry()")]
    public ScanGeometry ScanGeo { get; private set; }

    [DataMember(Name = "PointMarker", IsRequired = false, Order = 7)]
    public MeasurementPointMarker[] PointMarkers { get; private set; }

    /// <summary>
    /// Reads the obsolete ScanGeo property in one place, so callers need not touch it directly.
    /// </summary>
    public ScanGeometry GetScanGeometry()
    {
        return ScanGeo;
    }

    public void UpdateScanGeometry(ScanGeometry scanGeo)
    {
        ScanGeo = scanGeo;
    }

    public MeasurementMetadata(string name) :
        this(name, MeasurementSource.Unknown)
    {
    }

    /// <summary>
    /// Copies everything from previous except PointMarkers, which stay null. Arrays and objects are
    /// shared by reference, not duplicated.
    /// </summary>
    public MeasurementMetadata(string name, MeasurementMetadata previous) :
        this(name, previous.Source, previous.GetScanGeometry(), previous.SynchronizationPoints, previous.SynchronizationChainageValues, previous.PointSelection)
    {
    }

    /// <summary>
    /// Metadata built from a source alone has no geometry, sync data or point selection.
    /// </summary>
    public MeasurementMetadata(string name, MeasurementSource source) :
        this(name, source, (ScanGeometry)null, null, null)
    {
    }


    public MeasurementMetadata(string name, SynchronizationMode mode, BSplineTrackWithSyncPoints track, ScanGeometry scanGeo)
        : this(name, mode, track, scanGeo, null)
    {
    }

    public MeasurementMetadata(string name, SynchronizationMode mode, BSplineTrackWithSyncPoints track, ScanGeometry scanGeo, PointSelectionMetaData pointSelection) :
        this(
            name,
            ModeToSource(mode),
            scanGeo,
            ExtractSyncPoints(track, mode),
            ExtractSyncChainage(track),

            pointSelection
        )
    {
        // Only Surveyed annotations become markers. A null track or a null PointMarker collection
        // leaves PointMarkers null.
        PointMarkers = track?.PointMarker?.Where(w => w.Type == Brimeto.Rw.Core.Track.Metadata.Generic.Annotations.TrackAnnotationType.Surveyed)
                            .Select(p => new MeasurementPointMarker(p.Name, p.Code, p.Coordinate))
                            .ToArray();
    }

    private MeasurementMetadata(
        string name,
        MeasurementSource source,
        ScanGeometry scanGeo,
        MeasurementSynchronizationPoint[] syncPoints1,
        MeasurementSynchronizationChainage[] syncPoints2,
        PointSelectionMetaData pointSelection = null
    )
    {
        // Null, empty and whitespace-only names are rejected.
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("name='" + name + "'");

        Name = name;
        Source = source;
        ScanGeo = scanGeo;
        SynchronizationPoints = syncPoints1;
        SynchronizationChainageValues = syncPoints2;
        PointSelection = pointSelection;
    }


    /// <summary>
    /// Every synchronization mode must have a case here. An unmapped mode throws, so each new mode
    /// needs a matching source.
    /// </summary>
    private static MeasurementSource ModeToSource(SynchronizationMode mode)
    {
        switch (mode)
        {
            case SynchronizationMode.SynchronizeLocal:
                return MeasurementSource.SynchronizedLocal;

            case SynchronizationMode.SynchronizeWithDesignData:
                return MeasurementSource.SynchronizedWithDesignData;

            case SynchronizationMode.SynchronizeAbsolute:
                return MeasurementSource.SynchronizedAbsolute;

            case SynchronizationMode.SynchronizeIMU:
                return MeasurementSource.SynchronizedIMU;

            case SynchronizationMode.SynchronizeAbsoluteByCentroid:
                return MeasurementSource.Pseudoabsolute;

            default:
                throw new ArgumentOutOfRangeException(mode.ToString());
        }
    }

    /// <summary>
    /// In IMU mode, each reference point uses its non-perpendicular coordinate when one exists for
    /// its key, and its original coordinate otherwise. That branch keeps dictionary order, while
    /// the other path sorts by PointNumber as strings. A null track gives null.
    /// </summary>
    private static MeasurementSynchronizationPoint[] ExtractSyncPoints(BSplineTrackWithSyncPoints track, SynchronizationMode mode)
    {
        if (mode == SynchronizationMode.SynchronizeIMU && track?.NonPerpendicularReferencePointCoordinates != null)
        {
            return track.SynchronizationReferencePoints.Select(s => track.NonPerpendicularReferencePointCoordinates.TryGetValue(s.Key, out var nps) ?
                new MeasurementSynchronizationPoint(s.Key, nps) : new MeasurementSynchronizationPoint(s.Key, s.Value)).ToArray();
        }

        return track?.SynchronizationReferencePoints.Select(s => new MeasurementSynchronizationPoint(s.Key, s.Value)).OrderBy(o => o.PointNumber).ToArray();
    }

    private static MeasurementSynchronizationChainage[] ExtractSyncChainage(BSplineTrackWithSyncPoints track)
    {
        // Sorted by ascending chainage. A null track gives null.
        return track?.SynchronizationChainageValues.Select(s => new MeasurementSynchronizationChainage(s.Key, s.Value)).OrderBy(o => o.Chainage).ToArray();
    }
}
