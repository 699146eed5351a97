/*
 * Optional data a track carries.
 */
using System;

namespace Brimeto.Rw.Core.Track
{
    /// <summary>
    /// Optional data a track carries
    /// </summary>
    [Flags]
    public enum BSplineTrackFeatures
    {
        None = 0,
        StationEquations = 1,
        Precamber = 2,
        GaugeExtension = 4,
        PantographHeights = 8,
        AlignmentFiles = 16,
        TrackHeightOffsets = 32,
        ParallelOffset = 64,
        TrackSpeed = 128,
        Annotations = 256,
        ExtensionDataV1 = 512,
    }
}
