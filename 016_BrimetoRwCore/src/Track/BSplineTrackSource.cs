/*
 * Where a track comes from.
 */
namespace Brimeto.Rw.Core.Track
{
    /// <summary>
    /// Where a track comes from
    /// </summary>
    public enum BSplineTrackSource
    {
        /// <summary>
        /// Unspecified is 0, so a default-initialized field reads as Unspecified.
        /// </summary>
        Unspecified = 0,
        Brimeto,
        Design,
        CustomChainage,
        IMUTrajectory,
        ImportedData,
        GedoDesignData,
        VerticalAlignment,
        LocalOdometers,
        Drawn,
        GedoReferenceTrack,
        LaserApplication,
        AutomaticRailDetection,
        Existing,
        MeasuredByBot,
        ImportedFromDesign,
        ParallelOffset,
        File,
        MotionPoints,
        Merged,
        /// <summary>
        /// DesignTrack and IMPORT share the values of Design and ImportedData, so comparisons and
        /// switches cannot tell the paired names apart.
        /// </summary>
        DesignTrack = Design,
        IMPORT = ImportedData,
    }
}
