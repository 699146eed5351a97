/*
 * Outcomes of platform detection; None is zero, the default value, and means no issue.
 */
namespace Brimeto.Rw.GedoScan2.Core.PlatformDetection
{
    public enum PlatFormDetectorIssue
    {
        None,
        OK = None,
        NoRailGeometry,
        NoPlatformGeometry,
        InsufficientScanPoints,
        ConfidenceTooLow,
        NotConverged,
        Uncompatible,
        UnknownError,
        NoTrackProjectionError,
        PartialMeasurement,
        // other spellings used by callers
        NoErrors = None,
        NoPlatformGeometrySelected = NoPlatformGeometry,
        InvalidDetection = ConfidenceTooLow,
        LineIncompatible = Uncompatible
    }
}
