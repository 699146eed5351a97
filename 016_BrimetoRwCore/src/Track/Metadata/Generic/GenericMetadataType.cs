/*
 * Type tag of a generic metadata block (stored in the binary format).
 */
namespace Brimeto.Rw.Core.Track.Metadata.Generic
{
    /// <summary>
    /// Type tag of a generic metadata block (stored in the binary format)
    /// </summary>
    public enum GenericMetadataType
    {
        StringDictionary = 1,
        TrackHeightOffsetMetadata,
        ParallelOffsetTrack,
        TrackSpeed,
        BSplineTrackExtensionDataV1,
        AlignmentFilesMetadata,
        ChainageScalePoints,
        Annotations,
    }
}
