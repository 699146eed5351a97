/*
 * Describes one 3D analysis node in the data tree: its header, point list, linked scans and
 * tracks, lines, clouds, image collections and optional primary track. Its methods add cloud and
 * inspection nodes and remove scans or clouds. Collection changes are raised through
 * NodesCollectionChanged, and SynchronizeMetadataAndSaveProject writes the state to the project.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Media;
using Brimeto.Rw.GedoScan2.IO.Project.Analysis;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

public interface IAnalysis3D
{
    string Header { get; }

    IRegisteredPointList RegisteredPointList { get; }

    IEnumerable<ILinkedScan> LinkedScans { get; }

    IEnumerable<ILinkedTrack> LinkedTracks { get; }

    IEnumerable<IOverheadLine> OverheadLines { get; }

    IEnumerable<IShapeTracingLine> ShapeTracingLines { get; }

    ILinkedTrack? PrimaryTrack { get; }

    IEnumerable<IAnalysis3DCloud> Clouds { get; }

    IEnumerable<IImageCollection> ImageCollections { get; }

    event EventHandler<NotifyCollectionChangedEventArgs> NodesCollectionChanged;

    void AddCloudNode(CloudId cloudId, string name, Analysis3DCloudSource source, Color color, string? trackName = null);

    /// <summary>
    /// Unlike the first overload, this one requires collision metadata and takes the track name
    /// without a default.
    /// </summary>
    void AddCloudNode(CloudId cloudId, string name, Analysis3DCloudSource source, string? trackName, Analysis3DCollisionMetadataEntry collisionMetadata, Color color);

    void AddInspectionNode(InspectionId inspectionId, string name, Analysis3DCloudSource source, string? trackName, Analysis3DCollisionMetadataEntry? collisionMetadata, Color color, bool useDynamicColorPalette);

    void RemoveScanNode(ILinkedScan scan);

    void RemoveCloudNode(IAnalysis3DCloud cloud);

    void SynchronizeMetadataAndSaveProject();
}
