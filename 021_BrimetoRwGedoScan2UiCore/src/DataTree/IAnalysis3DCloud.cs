/*
 * Extends a cloud node with where it came from, its related track, collision metadata, display
 * state, colour choice and SDE type.
 */
using System;
using System.Windows.Media;
using Brimeto.Rw.GedoScan2.IO.Project.Analysis;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

public interface IAnalysis3DCloud : ICloud
{
    Analysis3DCloudSource Source { get; }

    /// <summary>
    /// If the cloud has source InspectionMeasurer, this is the track to which the cloud is related.
    /// Null otherwise.
    /// </summary>
    string RelatedTrackName { get; }

    /// <summary>
    /// Nullable, so clouds without collision metadata are allowed and readers must check before
    /// use.
    /// </summary>
    Analysis3DCollisionMetadataEntry? CollisionsMetadata { get; }

    bool IsDisplayed { get; }

    Color Color { get; }

    bool UseDynamicColorPalette { get; }

    SdeType SdeType { get; }

    /// <summary>
    /// Null if the cloud does not have SDE metadata.
    /// Empty array if the cloud has SDE metadata but no relevant scan ids.
    /// </summary>
    Guid[]? RelatedScanIds { get; }
}
