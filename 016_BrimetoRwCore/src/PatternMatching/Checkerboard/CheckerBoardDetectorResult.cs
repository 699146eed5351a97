/*
 * State and outcome of a checkerboard detection.
 */
namespace Brimeto.Rw.Core.PatternMatching.Checkerboard
{
    /// <summary>
    /// State and outcome of a checkerboard detection
    /// </summary>
    public enum CheckerBoardDetectorResult
    {
        DetectionNotStarted = 0,
        Processing,
        Matching,
        Ok,
        LowCorrespondence,
        NotEnoughPoints,
        NotPlanar,
        BadReflection,
        NotACheckerboard,
        NoPointsFound,
        ScannerDataRetrievalFailed,
        TooManyOutliers,
        Uninitialized = DetectionNotStarted,
        Success = Ok,
        checkerboard = Ok,
        low_correspondence = LowCorrespondence,
        not_enough_points = NotEnoughPoints,
        not_planar = NotPlanar,
        bad_reflection = BadReflection,
        not_a_checkerboard = NotACheckerboard,
    }
}
